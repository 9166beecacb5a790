/*
 * Provides a window title bar that turns close clicks, link clicks and left-button drags into
 * events for the hosting window to handle, while the maximise button toggles the window state
 * itself. Close and link clicks pass on the original routed args, and drags pass empty args.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TordeNia.Widget.Themes
{
    /// <summary>
    /// Interaction logic for TalnoVikToolBar.xaml
    /// </summary>
    public partial class TalnoVikToolBar : UserControl
    {
        public event EventHandler CloseButtonClicked;
        public event EventHandler LinkButtonClicked;
        public event EventHandler WindowDragged;

        public TalnoVikToolBar()
        {
            InitializeComponent();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            CloseButtonClicked?.Invoke(this, e);
        }

        private void bntLink_Click(object sender, RoutedEventArgs e)
        {
            LinkButtonClicked?.Invoke(this, e);
        }

        /// <summary>
        /// Only a left-button press raises WindowDragged, so right or middle clicks on the grid do
        /// nothing, and the mouse details are not passed on.
        /// </summary>
        private void OnWindowDragged(MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                WindowDragged?.Invoke(this, EventArgs.Empty);
            }
        }

        public string WindowTitle
        {
            get { return lblTitle.Content.ToString(); }
            set { lblTitle.Content = value; }
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.OnWindowDragged(e);
        }

        private void MaximizeButton_Click(object sender, RoutedEventArgs e)
        {
            var win = Window.GetWindow(this);
            // A minimised window matches neither branch, so its state stays as it is.
            if (win.WindowState == WindowState.Maximized)
            {
                win.WindowState = WindowState.Normal;
            }
            else if (win.WindowState == WindowState.Normal)
            {
                win.WindowState = WindowState.Maximized;
            }
        }
    }
}
