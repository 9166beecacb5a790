/*
 * Shows a confirmation as an overlay inside a window and returns a task that completes when the
 * user answers. Each overload gets a Border from the window and builds a
 * UserConfirmationViewModel. It wraps that model in a UserConfirmationAdorner and adds it to the
 * Border's adorner layer. Events from the view model then remove the overlay and complete the
 * task. Only the two-button overload can produce false.
 */
using TordeNia.Widget.Common.ViewModels;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace TordeNia.Widget.Common.UserConfirmation
{
    public class UserConfirmationProvider : IUserConfirmationProvider
    {
        #region Public Methods

        public Task<bool> ConfirmAsync(IViewModel targetViewModel, string message, string yes, string no)
        {
            // Requires OwningWindow to be set, for example through SetWindow.
            var adornedElement = targetViewModel.OwningWindow.GetVisualChild<Border>();

            var viewModel = new UserConfirmationViewModel(message, yes, no);

            // GetAdornerLayer returns null when no adorner layer lies above the Border, so the
            // window's visual tree must provide one.
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(adornedElement);
            UserConfirmationAdorner adorner = new UserConfirmationAdorner(adornedElement, viewModel);

            // Bridges the view model's events to an awaitable result.
            var resultSource = new TaskCompletionSource<bool>();

            viewModel.Confirmed += (s, args) =>
            {
                // The overlay is removed before SetResult, so a continuation that runs
                // synchronously already sees it gone.
                adornerLayer.Remove(adorner);

                // A TaskCompletionSource completes only once, so a second Confirmed or Canceled
                // would make SetResult throw.
                resultSource.SetResult(true);
            };

            viewModel.Canceled += (s, args) =>
            {
                adornerLayer.Remove(adorner);

                resultSource.SetResult(false);
            };

            adornerLayer.Add(adorner);

            return resultSource.Task;
        }

        /// <summary>
        /// Single-button form: only Confirmed is handled, so the returned task completes only with
        /// true.
        /// </summary>
        public Task<bool> ConfirmAsync(IViewModel targetViewModel, string message, string yes)
        {
            var adornedElement = targetViewModel.OwningWindow.GetVisualChild<Border>();

            var viewModel = new UserConfirmationViewModel(message, yes);

            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(adornedElement);
            UserConfirmationAdorner adorner = new UserConfirmationAdorner(adornedElement, viewModel);

            var resultSource = new TaskCompletionSource<bool>();

            viewModel.Confirmed += (s, args) =>
            {
                adornerLayer.Remove(adorner);

                resultSource.SetResult(true);
            };

            adornerLayer.Add(adorner);

            return resultSource.Task;
        }

        /// <summary>
        /// Same as the single-button overload, but takes the window directly for callers without a
        /// view model.
        /// </summary>
        public Task<bool> ConfirmAsync(Window owningWindow, string message, string yes)
        {
            var adornedElement = owningWindow.GetVisualChild<Border>();

            var viewModel = new UserConfirmationViewModel(message, yes);

            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(adornedElement);
            UserConfirmationAdorner adorner = new UserConfirmationAdorner(adornedElement, viewModel);

            var resultSource = new TaskCompletionSource<bool>();

            viewModel.Confirmed += (s, args) =>
            {
                adornerLayer.Remove(adorner);

                resultSource.SetResult(true);
            };

            adornerLayer.Add(adorner);

            return resultSource.Task;
        }

        #endregion Public Methods
    }
}
