/*
 * Code-behind for a help user control. It exposes a bindable LinkUrl string dependency property,
 * empty by default. When hyperlink navigation is requested, it passes the absolute URI to
 * Process.Start so the operating system opens it outside the control.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace TordeNia.Widget.Diagnostics
{
    /// <summary>
    ///     Interaction logic for NeedHelp.xaml
    /// </summary>
    public partial class NeedHelp : UserControl
    {
        public static readonly DependencyProperty LinkUrlProperty =
            DependencyProperty.Register("LinkUrl", typeof(string), typeof(NeedHelp), new PropertyMetadata(""));

        public NeedHelp()
        {
            InitializeComponent();
        }

        public string LinkUrl
        {
            get => (string) GetValue(LinkUrlProperty);
            set => SetValue(LinkUrlProperty, value);
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.AbsoluteUri);
        }
    }
}
