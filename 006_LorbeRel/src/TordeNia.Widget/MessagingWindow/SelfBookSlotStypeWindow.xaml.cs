/*
 * A WPF dialog for picking a slot type, an appointment type and a set of clinicians, all bound to
 * a view model that starts loading in the background from the constructor. Two popup dropdowns get
 * their StaysOpen flag switched by mouse, move and focus handlers, so that clicks and window moves
 * do not close them and losing focus does. Clicking OK copies the view model's selections into
 * public properties and sets DialogResult true, while Cancel sets it false.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using TordeNia.DataAccess;
using System.Windows.Threading;
using System.Timers;
using TordeNia.Common;
using TordeNia.DataAccess.Selfbook;

namespace TordeNia.Widget.MessagingWindow
{
    /// <summary>
    /// Interaction logic for SelfBookSlotStypeWindow.xaml
    /// </summary>
    public partial class SelfBookSlotStypeWindow : Window
    {
        ISelfBookSlotTypeWindowModel _viewModel;
        public SlotType SelectedSlotType {get;set;}

        /// <summary>
        /// These three selection properties are assigned only in btnOK_Click, so the caller should
        /// read them only when the dialog returns true.
        /// </summary>
        public List<int> SelectedClinicians { get; set; }
        public SelfbookAppointmentType SelectedAppointmentType { get; set; }

        public SelfBookSlotStypeWindow(ISelfBookSlotTypeWindowModel viewModel)
        {
            _viewModel = viewModel;

            // Initialization is not awaited, so the window is built and shown while the view model
            // may still be loading.
            Task.Run(async () =>  { await _viewModel.InitializeAsync(); });

            InitializeComponent();
            Deactivated += SelfBookSlotStypeWindow_Deactivated;
            LocationChanged += SelfBookSlotStypeWindow_LocationChanged;
            PreviewMouseDown += SelfBookSlotStypeWindow_PreviewMouseDown;
            Loaded += SelfBookSlotStypeWindow_Loaded;
            DataContext = _viewModel;
            SizeChanged += SelfBookSlotStypeWindow_SizeChanged;
        }
        private void SelfBookSlotStypeWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (Owner != null)
            {
                // Centres the window on its owner; for example, an owner 800 wide at Left 100 and
                // a window 400 wide give (800 - 400) / 2 + 100 = 300.
                double newLeft = (Owner.Width - ActualWidth) / 2 + Owner.Left;
                double newTop = (Owner.Height - ActualHeight) / 2 + Owner.Top;

                Top = newTop;
                Left = newLeft;
            }
        }

        private void SelfBookSlotStypeWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var f = InputText.Focus();
        }
        private void SelfBookSlotStypeWindow_Deactivated(object sender, EventArgs e)
        {
            // Clearing StaysOpen lets an open dropdown close instead of lingering once the window
            // loses activation.
            if (DropDown.IsOpen)
            {
                DropDown.StaysOpen = false;
            }
            if (ClinicianDropDown.IsOpen)
            {
                ClinicianDropDown.StaysOpen = false;
            }
        }

        private void InputText_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
                // A click on the text box keeps an open dropdown open and leaves a closed one free
                // to close.
                DropDown.StaysOpen = DropDown.IsOpen;
        }

        private void ClinicianInputText_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ClinicianDropDown.StaysOpen = ClinicianDropDown.IsOpen;
        }

        private void SelfBookSlotStypeWindow_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A click inside the grid but outside the border area and the dropdown keeps the
            // dropdown open.
            if (RootGrid.IsMouseOver)
            {
                if (!RootBorder.IsMouseOver)
                {
                    if (!DropDown.IsMouseOver)
                    {
                        DropDown.StaysOpen = true;
                    }
                }
            }
            if (RootGrid.IsMouseOver)
            {
                if (!ClinicianSelectBorder.IsMouseOver)
                {
                    if (!ClinicianSelectBorder.IsMouseOver)
                    {
                        ClinicianDropDown.StaysOpen = true;
                    }
                }
            }
        }
        private void SelfBookSlotStypeWindow_LocationChanged(object sender, EventArgs e)
        {
            // Both dropdowns are pinned open while the window moves.
            DropDown.StaysOpen = true;
            ClinicianDropDown.StaysOpen = true;
        }
        private void ListBoxItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            DropDown.StaysOpen = true;
        }

        private void ClinicianListBoxItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Clinician clinician = (sender as ListBoxItem).DataContext as Clinician;
            // Items whose data context is not a Clinician are ignored.
            if (clinician != null)
            {
                _viewModel.ToggleClinincianSelection(clinician);
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                        // The selections are copied before DialogResult is set, because setting
                        // DialogResult ends the dialog.
                        SelectedClinicians = _viewModel.SelectedClinicians;
                        SelectedSlotType = _viewModel.SelectedItem;

                        SelectedAppointmentType = _viewModel.SelectedAppointmentType;
                DialogResult = true;
                    Close();
            }
            catch (Exception ex)
            {
                // On an exception the error is shown and the window stays open with DialogResult
                // unset.
                MessageDialogs.DialogHandler.DisplayErrorMessage("Self-book link", ex.Message, ex.ToString(), string.Empty, string.Empty, this);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // The selection properties are not assigned on cancel.
            DialogResult = false;
            Close();
        }
    }
}
