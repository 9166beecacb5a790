/*
 * Shows an information dialog with a title, a message, a web link and a mail link, using itself as
 * the binding source. The constructor stores the strings, builds the two link commands and shows
 * or collapses the title bar. The link commands hand LinkUrl, or MailLink prefixed with "mailto:",
 * to Process.Start. DisplayMessageType is a dependency property whose changes are also reported
 * through PropertyChanged.
 */
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.Common.Views;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace TordeNia.Widget.MessageDialogs
{
    public partial class InformationWindowNew : Window, IBuddyCustomWindow, INotifyPropertyChanged
    {
        public static readonly DependencyProperty DisplayMessageTypeProperty =
            DependencyProperty.Register(
                "DisplayMessageType",
                typeof(DisplayMessageType),
                typeof(InformationWindowNew),
                new PropertyMetadata(OnDisplayMessageTypeChanged));

        public ICommand OpenLinkCommand { get; }
        public ICommand OpenMailLinkCommand { get; }
        public string MessageTitle { get; set; }
        public string Message { get; set; }
        public string LinkUrl { get; set; }
        public string MailLink { get; set; }

        UIElement IBuddyCustomWindow.InnerContent => InnerContent;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged from the setter, and the change callback raises it again, so
        /// bindings are notified whichever path sets the value.
        /// </summary>
        public DisplayMessageType DisplayMessageType
        {
            get => (DisplayMessageType)GetValue(DisplayMessageTypeProperty);
            set
            {
                SetValue(DisplayMessageTypeProperty, value);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisplayMessageType)));
            }
        }

        public InformationWindowNew(string title, string informationMessage, string url, string mailLink, bool showTitleBar, Window owner)
        {
            InitializeComponent();
            // Owner is assigned only while this window is not active.
            if (!IsActive)
            {
                Owner = owner;
            }
            MailLink = mailLink;
            LinkUrl = url;
            MessageTitle = title;
            Message = informationMessage;
            // Set after the text properties because those raise no change notification, so
            // bindings must read their final values when the context is attached.
            DataContext = this;
            OpenLinkCommand = new RelayCommand(ExecuteOpenLink, CanExecuteOpenLink);
            // Both commands share CanExecuteOpenLink, which always returns true, so link buttons
            // are never disabled.
            OpenMailLinkCommand = new RelayCommand(ExecuteOpenMailLink, CanExecuteOpenLink);
            // TitleBar is an element named in the window's markup.
            TitleBar.Visibility = showTitleBar ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Runs for changes made through SetValue, styles or bindings, which bypass the CLR setter.
        /// </summary>
        private static void OnDisplayMessageTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = (InformationWindowNew)d;
            window.PropertyChanged?.Invoke(window, new PropertyChangedEventArgs(nameof(DisplayMessageType)));
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Applied after loading, so width stays fixed while height fits the laid-out content.
            SizeToContent = SizeToContent.Height;
        }

        private void ExecuteOpenLink(object obj)
        {
            // The returned Process is not used.
            var info = Process.Start(LinkUrl);
        }

        private void ExecuteOpenMailLink(object obj)
        {
            var info = Process.Start(string.Concat("mailto:", MailLink));
        }
        private bool CanExecuteOpenLink(object arg)
        {
            return true;
        }
    }
}
