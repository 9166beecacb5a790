// Stands in for CefSharp's WPF browser control: the page at Address is shown in WPF's own WebBrowser.
using System.Windows.Controls;

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : ContentControl
    {
        readonly WebBrowser _browser = new WebBrowser();
        string _address;

        public ChromiumWebBrowser()
        {
            Content = _browser;
        }

        public string Address
        {
            get => _address;
            set
            {
                _address = value;
                _browser.Navigate(value);
            }
        }
    }
}
