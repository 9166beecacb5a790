/*
 * Code-behind for a modal message window that shows a single text, can hide its title bar, and
 * exposes its message category as a dependency property that defaults to Information.
 */
using System.Windows;
using System.Windows.Controls;
using TordeNia.Widget.Common.Views;

namespace TordeNia.Widget.MessageDialogs
{
    /// <summary>
    /// Interaction logic for InformationWindow.xaml
    /// </summary>
    public partial class InformationWindow : Window, IBuddyCustomWindow
    {
        public InformationWindow(string informationMessage, bool showTitleBar, Window owner)
        {
            InitializeComponent();
            // InitializeComponent runs first so the named elements exist; the passed owner is
            // applied only if no Owner is set yet.
            if (Owner == null)
            {
                Owner = owner;
            }
            tbInformationMessage.Text = informationMessage;
            TitleBar.Visibility = showTitleBar ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Explicit interface implementation that returns the element named InnerContent from the
        /// XAML.
        /// </summary>
        UIElement IBuddyCustomWindow.InnerContent
        {
            get
            {
                return this.InnerContent;
            }
        }


        public static readonly DependencyProperty DisplayMessageTypeProperty = DependencyProperty.Register(nameof(DisplayMessageType), typeof(DisplayMessageType), typeof(InformationWindow), new PropertyMetadata((DisplayMessageType)DisplayMessageType.Information));

        public DisplayMessageType DisplayMessageType
        {
            get => (DisplayMessageType)GetValue(DisplayMessageTypeProperty);
            set => SetValue(DisplayMessageTypeProperty, value);
        }

        private void btnCopyToClipboard_Click(object sender, RoutedEventArgs e)
        {
            // Copies the message exactly as the text block currently shows it.
            Clipboard.SetText(tbInformationMessage.Text);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Window.GetWindow(this) resolves to this window, so OK closes the dialog and lets
            // ShowDialog return.
            Window.GetWindow(this).Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Placement waits for Loaded, by which time Owner has been settled in the constructor.
            this.SetWindowLocation(Owner);
        }
    }
}
