using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TordeNia.Widget.Themes
{
    /// <summary>
    /// Interaction logic for SmsMessageControl.xaml
    /// </summary>
    public partial class SmsMessageControl : UserControl
    {
        private readonly char[] acceptableCharacters = { '$', '%', '&', '*', '.', ' ', ',', '-', '?', '@', '_', '€', '£', '(', ')', '#',
                                                            ';', '!', '/', ':', '"', 'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K',
                                                            'L', 'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z', 'a',
                                                            'b', 'c', 'd', 'e', 'f', 'g', 'h', 'i', 'j', 'k', 'l', 'm', 'n', 'o', 'p', 'q',
                                                            'r', 's', 't', 'u', 'v', 'w', 'x', 'y', 'z', '0', '1', '2', '3', '4', '5', '6',
                                                            '7', '8', '9' };
        /// <summary>
        /// Defaults to true. WPF runs the callback only when the value actually changes, so
        /// assigning true at start never calls ApplyIsEnabled.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(SmsMessageControl), new PropertyMetadata(true, OnIsEnabledChanged));
        /// <summary>
        /// Default 15 pages. A change rebuilds FullText through the same callback as MessageText.
        /// </summary>
        public static readonly DependencyProperty MaxSmsPagesProperty = DependencyProperty.Register("MaxSmsPages", typeof(int), typeof(SmsMessageControl), new PropertyMetadata(15, OnIndicatedPropertyChanged));

        /// <summary>
        /// Written only by SetValue in UpdateFullText, because the CLR setter throws. Starts as an
        /// empty string.
        /// </summary>
        public static readonly DependencyProperty FullTextProperty = DependencyProperty.Register("FullText", typeof(string), typeof(SmsMessageControl), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty AppendixProperty = DependencyProperty.Register("Appendix", typeof(string), typeof(SmsMessageControl), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Default 1000. There is no callback, so changing it refreshes nothing here.
        /// </summary>
        public static readonly DependencyProperty MessageSizeLimitProperty = DependencyProperty.Register("MessageSizeLimit", typeof(int), typeof(SmsMessageControl), new PropertyMetadata(1000));
        /// <summary>
        /// Defaults to null. FullText turns null into an empty string.
        /// </summary>
        public static readonly DependencyProperty MessageTextProperty = DependencyProperty.Register("MessageText", typeof(string), typeof(SmsMessageControl), new PropertyMetadata(null, OnIndicatedPropertyChanged));

        /// <summary>
        /// Default 152. There is no callback, so changing it refreshes nothing here.
        /// </summary>
        public static readonly DependencyProperty SmsPageSizeProperty = DependencyProperty.Register("SmsPageSize", typeof(int), typeof(SmsMessageControl), new PropertyMetadata(152));
        /// <summary>
        /// This metadata overload gives no default, so the value starts as false. The callback
        /// therefore first runs when the value becomes true, and the non-error styling below is not
        /// applied before that.
        /// </summary>
        public static readonly DependencyProperty HasInputErrorProperty = DependencyProperty.Register("HasInputError", typeof(bool), typeof(SmsMessageControl), new PropertyMetadata(OnHasInputErrorChanged));
        public static readonly DependencyProperty InputStatusProperty = DependencyProperty.Register("InputStatus", typeof(string), typeof(SmsMessageControl), new PropertyMetadata(string.Empty));

        public SmsMessageControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the maximum count of SMS pages allowed for this message
        /// </summary>
        public int MaxSmsPages
        {
            get { return (int)GetValue(MaxSmsPagesProperty); }
            set { SetValue(MaxSmsPagesProperty, value); }
        }

        /// <summary>
        /// Gets the message text, or an empty string when no message text is set
        /// </summary>
        public string FullText
        {
            get
            {
                return (string)GetValue(FullTextProperty);
            }
            set
            {
                // FullText is derived from MessageText, so any binding to it must be one-way. A
                // two-way binding that writes back would hit this exception.
                throw new NotSupportedException("FullText");
            }
        }

        /// <summary>
        /// Gets or sets a fixed set of text that end users cannot edit,
        /// such as originator identifier on SMS messages.
        /// </summary>
        public string Appendix
        {
            get
            {
                return (string)GetValue(AppendixProperty);
            }
            set
            {
                SetValue(AppendixProperty, value);
            }
        }

        /// <summary>
        /// FullText currently equals MessageText alone. Appendix is not part of it, and changing
        /// Appendix does not call this.
        /// </summary>
        private void UpdateFullText()
        {
            // Null becomes an empty string, so FullText is never null after this runs.
            var finalMessageText = MessageText ?? string.Empty;
            SetValue(FullTextProperty, finalMessageText);
        }

        /// <summary>
        /// Sets a value indicating whether the control
        /// is enabled or disabled.  True if enabled, false if disabled.
        /// </summary>
        public bool IsEnabled
        {
            set
            {
                SetValue(IsEnabledProperty, value);
            }
        }

        private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SmsMessageControl)d).ApplyIsEnabled((bool)e.NewValue);
        }

        private void ApplyIsEnabled(bool value)
        {
            TbMessageText.IsEnabled = value;
            // Reads back the effective value instead of using the value argument. WPF coerces
            // IsEnabled to false when a parent is disabled, so the colours follow what the user
            // actually sees.
            if (TbMessageText.IsEnabled)
            {
                lblIndicator.Background = Brushes.White;
                TbMessageText.Background = Brushes.White;
                borderBack.Background = Brushes.White;
            }
            else
            {
                lblIndicator.Background = Brushes.LightGray;
                TbMessageText.Background = Brushes.LightGray;
                borderBack.Background = Brushes.LightGray;
            }
        }

        /// <summary>
        /// Gets or sets the maximum character count allowed for this message
        /// </summary>
        public int MessageSizeLimit
        {
            get { return (int)GetValue(MessageSizeLimitProperty); }
            set { SetValue(MessageSizeLimitProperty, value); }
        }

        /// <summary>
        /// Gets or sets the actual message text
        /// </summary>
        public string MessageText
        {
            get
            {
                return (string)GetValue(MessageTextProperty);
            }
            set
            {
                SetValue(MessageTextProperty, value);
            }
        }

        /// <summary>
        /// Handler for System.Windows.PropertyChangedCallback. This is invoked when 
        /// one of the dependency properties change.
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="e">The DependencyPropertyChangedEventArgs that contains the old and new value of the property.</param>
        private static void OnIndicatedPropertyChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // The cast holds because the properties using this callback are registered with
            // SmsMessageControl as owner.
            var theInstance = (SmsMessageControl)d;
            theInstance.UpdateFullText();
        }

        /// <summary>
        /// Gets or sets the size of SMS pages
        /// </summary>
        public int SmsPageSize
        {
            get { return (int)GetValue(SmsPageSizeProperty); }
            set { SetValue(SmsPageSizeProperty, value); }
        }

        /// <summary>
        /// Flag indicating whether something is wrong with the input by the user in the message control
        /// </summary>
        public bool HasInputError
        {
            get { return (bool)GetValue(HasInputErrorProperty); }
            set { SetValue(HasInputErrorProperty, value); }
        }

        /// <summary>
        /// The reason we may have an input error
        /// </summary>
        public string InputStatus
        {
            get
            {
                return (string)GetValue(InputStatusProperty);
            }
            set
            {
                SetValue(InputStatusProperty, value);
            }
        }

        /// <summary>
        /// ApplyIsEnabled also writes the borderBack and lblIndicator backgrounds. Whichever
        /// callback runs last decides their colour.
        /// </summary>
        private static void OnHasInputErrorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var theInstance = (SmsMessageControl)d;
            if ((bool)e.NewValue)
            {
                theInstance.borderBack.Background = Brushes.Red;
                // In the error state the margin is 2, against 1 otherwise.
                theInstance.borderBack.Margin = new Thickness(2);
                theInstance.lblIndicator.Background = Brushes.Red;
            }
            else
            {
                theInstance.borderBack.Background = AppColour.SmsControlBackgroundBrush;
                theInstance.lblIndicator.Background = Brushes.Gainsboro;
                theInstance.borderBack.Margin = new Thickness(1);
            }
        }
    }
}
