/*
 * Window that is closed and dragged through its custom toolbar rather than the standard title bar.
 */
using System;
using System.Windows;
using TordeNia.Widget.Themes;

namespace TordeNia.Widget.Diagnostics
{
    public partial class DiagnosticsWindowView : Window 
    {
        public DiagnosticsWindowView()
        {
            // This call must come first because it creates the toolbar whose close and drag events
            // are subscribed to below.
            InitializeComponent();
            toolbar.CloseButtonClicked += Toolbar_CloseButtonClicked;
            toolbar.WindowDragged += Toolbar_WindowDragged;
        }

        private void Toolbar_WindowDragged(object sender, EventArgs eventArgs)
        {
            DragMove();
        }

        private void Toolbar_CloseButtonClicked(object sender, EventArgs eventArgs)
        {
            Close();
        }
    }
}
