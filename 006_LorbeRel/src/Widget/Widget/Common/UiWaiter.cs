/*
 * Shows an adorner overlay over a window's hosted content until each object returned by Wait is
 * disposed, and keeps the view model's IsWaiting flag true while any overlay remains. Initialize
 * must be called first.
 */
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.Common.Views;
using System;
using System.Windows.Documents;

namespace TordeNia.Widget.Common
{
    public class UiWaiter : IUiWaiter
    {
        private IViewModel _viewModel;

        /// <summary>
        /// Counts the overlays not yet disposed and is shared by every PopupManager.
        /// </summary>
        int _popupCount;

        public void Initialize(IViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public IDisposable Wait(string message)
        {
            return new PopupManager(this, message);
        }

        private class PopupManager : IDisposable
        {
            private UiWaiter _waiter;
            private WaitAdorner _waitAdorner;

            public PopupManager(UiWaiter waiter, string message)
            {             
                _waiter = waiter;
                _waiter._viewModel.IsWaiting = true;
                _waiter._popupCount += 1;

                AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(AdornedElement);
                _waitAdorner = new WaitAdorner(AdornedElement, message);
                adornerLayer.Add(_waitAdorner);
            }

            public void Dispose()
            {
                AdornerLayer.GetAdornerLayer(AdornedElement).Remove(_waitAdorner);
                
                // Two overlapping waits raise the count to 2; disposing one leaves 1 and IsWaiting
                // true, and disposing the other leaves 0.
                _waiter._popupCount -= 1;
                _waiter._viewModel.IsWaiting = _waiter._popupCount != 0; // Only set IsWaiting to false if there are no more popups.

            }

            /// <summary>
            /// The view model's Window must implement IBuddyCustomWindow, as BuddyWindow does, or
            /// this cast throws.
            /// </summary>
            private System.Windows.UIElement AdornedElement => ((IBuddyCustomWindow)_waiter._viewModel.Window).InnerContent;
        }
    }
}
