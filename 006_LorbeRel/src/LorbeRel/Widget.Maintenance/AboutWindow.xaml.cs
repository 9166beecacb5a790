/*
 * Shows the About window and hooks the shared toolbar's close and drag events, so the window is
 * closed and moved through its toolbar.
 */
using System;
using System.Windows;

namespace TordeNia.Widget.Maintenance
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        #region Constructor
        public AboutWindow()
        {
            InitializeComponent();
            toolbar.CloseButtonClicked += Toolbar_CloseButtonClicked;
            toolbar.WindowDragged += Toolbar_WindowDragged;
        }
        #endregion

        #region Events
        private void Toolbar_WindowDragged(object sender, EventArgs e)
        {
            this.DragMove();
        }

        private void Toolbar_CloseButtonClicked(object sender, EventArgs e)
        {
            Close();
        }
        #endregion
    }
}
