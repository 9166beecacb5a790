/*
 * Limits phone number input to digits, '+' and space while the view model's selected channel is
 * SMS, for both typed and pasted text, and closes the communication channel popup when the window
 * moves, a list item is pressed, or a click lands outside it. Once the control is loaded, it hooks
 * events on the window that hosts it. The paste filter is attached to the phone number box from
 * that window's mouse-down handler. The DataContext is expected to be a PatientDetailsViewModel,
 * since both input filters read its selected channel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using TordeNia.DataAccess.Entities.AddressBook;

namespace TordeNia.Widget.MessagingWindow
{
    /// <summary>
    /// Interaction logic for TordeNia.Widget.MessagingWindow.PatientContactDetailsView.xaml
    /// </summary>
    public partial class PatientContactDetailsView : UserControl
    {
        private char plusSymbol = '+';
        private char spaceSymbol = ' ';

        /// <summary>
        /// Initializes the UI Settings
        /// </summary>
        public PatientContactDetailsView()
        {
            InitializeComponent();
            Loaded += PatientContactDetailsView_Loaded;
        }

        private void PatientContactDetailsView_Loaded(object sender, RoutedEventArgs e)
        {
            // The control is only in a window's visual tree once Loaded fires, so the host window
            // is looked up here rather than in the constructor.
            var myWindow = Window.GetWindow(sender as DependencyObject);

            myWindow.LocationChanged += Window_LocationChanged;
            myWindow.PreviewMouseDown += Window_PreviewMouseDown;
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            // A popup does not follow its window when the window moves, so it is closed instead of
            // being left floating at its old screen position.
            CommunicationChannelDropDown.IsOpen = false;
        }

        private void ListBoxItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            CommunicationChannelDropDown.IsOpen = false;
        }

        private void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The popup stays open when the click is inside PageRoot or over the popup itself; any
            // other press in the window closes it.
            if (!PageRoot.IsMouseOver)
            {
                if (CommunicationChannelDropDown.IsMouseOver == false)
                {
                    CommunicationChannelDropDown.IsOpen = false;
                }
            }

            // Registers OnPaste for the phone number box's paste event; this line runs on each
            // mouse press anywhere in the window.
            PatientPhoneNumberText.AddHandler(DataObject.PastingEvent, new DataObjectPastingEventHandler(this.OnPaste));
        }

        /// <summary>
        /// Validate whether to accept or reject the entered character
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var myViewModel = (PatientDetailsViewModel)this.DataContext;

            if (myViewModel.SelectedMobileCommunicationChannel == MobileCommunicationChannel.SMS)
            {
                // Only the last character of the composed text is checked, and setting Handled to
                // true drops the input: "a" gives true and is rejected, while "7", "+" or " " give
                // false and are accepted.
                e.Handled = (!(Char.IsDigit(e.Text[e.Text.Length - 1])) && !(e.Text[e.Text.Length - 1] == plusSymbol) && !(e.Text[e.Text.Length - 1] == spaceSymbol));
            }
        }

        /// <summary>
        /// Handles the pasting functionality
        /// </summary>
        /// <param name="sender">TextBox</param>
        /// <param name="e">Pasting Event arguments</param>
        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            var myViewModel = this.DataContext as PatientDetailsViewModel;

            // A paste with no Unicode text is left alone and is not filtered.
            if (!e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true))
            {
                return;
            }

            String text = e.SourceDataObject.GetData(DataFormats.UnicodeText) as String;

            if (myViewModel.SelectedMobileCommunicationChannel == MobileCommunicationChannel.SMS)
            {
                // Any disallowed character cancels the whole paste, so "+44 12a" is rejected
                // because of the 'a' rather than being pasted without it.
                for (int i = 0; i < text.Length; i++)
                {
                    char c = text[i];
                    if (!Char.IsDigit(c) && (c != plusSymbol) && (c != spaceSymbol))
                    {
                        e.CancelCommand();
                    }
                }
            }
        }
    }
}
