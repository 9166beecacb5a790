/*
 * Window hosting the in-tray view. It hands itself to the view model, uses that view model as its
 * data context, and hooks the toolbar's close, drag and link events to window helpers. On close,
 * it cleans up the view model if the view model supports cleanup.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using TordeNia.Widget.ViewModels.InTray;
using TordeNia.Clinical;
using TordeNia.Widget.InTray.Controls;
using TordeNia.Widget.Common.Data;
using System.Resources;
using TordeNia.Widget.Themes;
using TordeNia.Widget.BuddyCommon;

namespace TordeNia.Widget.InTray
{
    public partial class InTrayWindow : Window, IInTrayWindow
    {

        public InTrayWindow(IInTrayViewModel viewModel)
        {
            // The view model receives the window before it becomes the DataContext and before any
            // bindings declared in the markup are created.
            viewModel.SetView(this);

            this.DataContext = viewModel;

            InitializeComponent();

            // The toolbar element exists only after InitializeComponent, so these subscriptions
            // must follow it.
            toolbar.CloseButtonClicked += Toolbar_CloseButtonClicked;
            toolbar.WindowDragged += Toolbar_WindowDragged;
            toolbar.LinkButtonClicked += Toolbar_LinkButtonClicked;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
        private void Toolbar_LinkButtonClicked(object sender, EventArgs e)
        {
            try
            {
                // Opening the link with Process.Start can throw. Any failure is shown in an error
                // dialog owned by this window instead of propagating.
                System.Diagnostics.Process.Start("https://tordenia.co.uk");
            }
            catch (Exception ex)
            {
                Tools_Message.ErrorMessage(Tools_Strings2.String10773, Tools_Strings2.String465, ex.Message, "", Tools_Strings2.String10820, this);
            }
        }

        private void Toolbar_WindowDragged(object sender, EventArgs e)
        {
            Tools_Window.DragThisWindow(this);
        }

        private void Toolbar_CloseButtonClicked(object sender, EventArgs e)
        {
            Tools_Window.CloseThisWindow(this);
        }

        #region Window event handlers
        /// <summary>
        /// cleans up the view model if it supports it
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosed(EventArgs e)
        {

            // The `as` cast yields null for view models without ICleanable, so cleanup is skipped
            // for them. Cleanup runs before base.OnClosed raises the Closed event.
            if (DataContext as ICleanable != null)
                (DataContext as ICleanable).Cleanup();

            base.OnClosed(e);
        }
        #endregion
    }
}
