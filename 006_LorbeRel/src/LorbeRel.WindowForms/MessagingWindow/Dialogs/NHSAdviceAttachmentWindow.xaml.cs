/*
 * Modal dialog that lets the user pick an NHS condition to attach as advice. The view model drives
 * the text box and its drop-down list of matches. The code-behind closes that drop-down when the
 * text box loses focus, the window moves, a list item is pressed, or a click lands in the root
 * grid outside the list. OK copies the view model's selected item into SelectedCondition and
 * returns true. Cancel returns false.
 */
using TordeNia.DataAccess;
using TordeNia.DataAccess.NHS;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TordeNia.Widget.MessagingWindow
{
    /// <summary>
    /// Interaction logic for NHSAdviceAttachmentWindow.xaml
    /// </summary>
    public partial class NHSAdviceAttachmentWindow : Window
    {
        private INHSAdviceAttachmentWindowModel _viewModel;

        /// <summary>
        /// Set only on the OK path; Cancel leaves it untouched.
        /// </summary>
        public TordeNia.DataAccess.NHS.Condition SelectedCondition { get; set; }

        public NHSAdviceAttachmentWindow(INHSAdviceAttachmentWindowModel viewModel)
        {
            _viewModel = viewModel;
            InitializeComponent();

            LocationChanged += NHSAdviceAttachmentWindow_LocationChanged;
            PreviewMouseDown += NHSAdviceAttachmentWindow_PreviewMouseDown;
            DataContext = _viewModel;
            // InputText exists only after InitializeComponent, so this subscription has to come
            // after that call.
            InputText.LostFocus += InputText_LostFocus;
            Loaded += NHSAdviceAttachmentWindow_Loaded;
        }

        //This is a Silly thing to do, but the Popup doesn't dissappear when it loses focus. This doesn't work with PopUp.StaysOpen=false 
        //because textbox still needs to recieve focus to recieve the keystrokes.
        private void InputText_LostFocus(object sender, RoutedEventArgs e)
        {
            DropDown.IsOpen = false;
        }

        private void NHSAdviceAttachmentWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Puts the caret in the text box as soon as the window shows, so the user can type
            // without clicking first; the returned flag is not used.
            bool hasFocus = InputText.Focus();
        }

        //Hide the dropup list when the form is clicked outside of it.
        private void NHSAdviceAttachmentWindow_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only clicks inside RootGrid count; clicks on the drop-down itself are left to its
            // own handlers, such as ListBoxItem_PreviewMouseDown.
            if (this.RootGrid.IsMouseOver)
            {
                if (DropDown.IsMouseOver != true)
                {
                    DropDown.IsOpen = false;
                }
            }
        }

        private void NHSAdviceAttachmentWindow_LocationChanged(object sender, EventArgs e)
        {
            // A popup does not follow its owner window when that window moves, so it is closed
            // instead of being left behind.
            DropDown.IsOpen = false;
        }

        private void ListBoxItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            DropDown.IsOpen = false;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Copied before DialogResult is set, because setting DialogResult on a modal
                // window closes it.
                SelectedCondition = _viewModel.SelectedItem;
                DialogResult = true;
                Close();
            }
            catch (Exception exception)
            {
                // If reading the selection throws, the window stays open and shows both the
                // message and the full exception text.
                MessageDialogs.DialogHandler.DisplayErrorMessage("NHS advice", exception.Message, exception.ToString(), string.Empty, string.Empty, this);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // False tells the caller of ShowDialog that no condition was chosen.
            DialogResult = false;
            Close();
        }        
    }
}
