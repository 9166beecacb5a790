/*
 * Hosts the given content in a window whose toolbar drags it, closes it or opens a help page, and
 * exposes the content presenter so overlays can cover the hosted content.
 */
using System;
using System.Windows;
using System.Windows.Input;
using TordeNia.Widget.Common.Views;

namespace TordeNia.Widget.Common
{
    public partial class BuddyWindow : Window, IBuddyCustomWindow
    {
        public BuddyWindow(object content)
        {
            // This creates WindowContentPresenter from the XAML, so it must come before the
            // assignment below.
            InitializeComponent();

            WindowContentPresenter.Content = content;
        }

        public UIElement InnerContent => WindowContentPresenter;

        private void Toolbar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the left button is held down.
            if(e.ChangedButton == MouseButton.Left)
                if (e.ButtonState == MouseButtonState.Pressed)
                    DragMove();
        }

        private void ToolBar_CloseButtonClicked(object sender, EventArgs e)
        {
            Close();
        }

        private void ToolBar_LinkButtonClicked(object sender, EventArgs e)
        {
            var process = System.Diagnostics.Process.Start("https://www.help.example/");
        }
    }
}
