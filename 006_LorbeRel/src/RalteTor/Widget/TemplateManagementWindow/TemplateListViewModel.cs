/*
 * Keeps the template list's items, filters them by FilterText and tracks the selection. Picking a
 * category toggles its templates and then puts the previous selection back. Leaving a template
 * with unsaved edits asks the user to confirm before MessageTemplateSelectionChanged is raised.
 * The preview command opens a questionnaire viewer as a modal dialog, with ShowPQPreview raised
 * before it and HidePQPreview after. Each event keeps its subscribers in a private delegate field
 * that is updated without locks, and the raising code reads that field directly.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using TordeNia.Widget.BuddyCommon.Threading;
using TordeNia.Widget.Common.UserConfirmation;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.Commands.Application;
using TordeNia.Widget.Common.Composition;
using TordeNia.Widget.MessagingWindow;
using System.Linq;

namespace TordeNia.Widget.MessageTemplates
{
    /// <summary>
    /// Event type that carries only its sender and adds no members to PubSubEvent.
    /// </summary>
    public class ManageTemplatesEvent : PubSubEvent
    {
        public ManageTemplatesEvent(object sender) : base(sender)
        {
        }
    }

    public class TemplateListViewModel : ViewModelBase, ITemplateListViewModel
    {
        /// <summary>
        /// Produces a new viewer window each time PreviewQuestionnaireCommand runs.
        /// </summary>
        private Func<PatientQuestionnaireViewerWindow> _patientQuestionnaireViewerWindowFactory;
        private readonly IUserConfirmationProvider _userConfirmationProvider;
        private readonly IDispatchProvider _dispatchProvider;
        /// <summary>
        /// Unfiltered list as last assigned; Items applies the filter again on every read.
        /// </summary>
        private IEnumerable<IMessageTemplateListItemViewModel> _items;
        private IMessageTemplateListItemViewModel _selectedItem;
        private string _filterText;
        /// <summary>
        /// Backing delegates for the custom events below; the raising code invokes these fields
        /// directly rather than going through the events.
        /// </summary>
        private EventHandler HidePQPreviewHandler;
        private EventHandler ShowPQPreviewHandler;
        private bool _hasTeamTemplateAccess;
        private EventHandler<MessageTemplateViewModel> MessageTemplateSelectionChangedHandler;
        private EventHandler<MessageCategoryViewModel> TemplateCategoryExpandedChangedHandler;

        public TemplateListViewModel(IUserConfirmationProvider userConfirmationProvider, IDispatchProvider dispatchProvider, Func<PatientQuestionnaireViewerWindow> patientQuestionnaireViewerWindowFactory)
        {
            _patientQuestionnaireViewerWindowFactory = patientQuestionnaireViewerWindowFactory;
            _userConfirmationProvider = userConfirmationProvider;
            _dispatchProvider = dispatchProvider;
            // Starting empty means Items returns the whole list and IsResetButtonVisible is true
            // until a filter is typed.
            _filterText = string.Empty;
            PreviewQuestionnaireCommand = new RelayCommand(ExecutePreviewPatientQuestionnaire);
            ResetCommand = new RelayCommand(ExecuteReset);
        }

        public event EventHandler HidePQPreview
        {
            // Lock-free subscribe: the combined delegate is built from a snapshot and swapped in
            // only if the field still holds that snapshot. If another thread changed the field in
            // the meantime, CompareExchange returns the newer value and the loop retries with it,
            // so concurrent subscriptions are not lost.
            add
            {
                var handler = HidePQPreviewHandler;
                EventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref HidePQPreviewHandler, newHandler, prevHandler);
                } while (handler != prevHandler);

            }
            // Same compare-and-swap loop as add, using Delegate.Remove; removing a handler that
            // was never subscribed leaves the field unchanged, and the loop ends on its first
            // pass.
            remove
            {
                var handler = HidePQPreviewHandler;
                EventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    EventHandler nextHandler = (EventHandler)Delegate.Remove(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref HidePQPreviewHandler, nextHandler, prevHandler);
                } while (handler != prevHandler);
            }
        }

        /// <summary>
        /// Same lock-free add and remove pattern as HidePQPreview, applied to ShowPQPreviewHandler.
        /// </summary>
        public event EventHandler ShowPQPreview
        {
            add
            {
                var handler = ShowPQPreviewHandler;
                EventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref ShowPQPreviewHandler, newHandler, prevHandler);
                } while (handler != prevHandler);

            }
            remove
            {
                var handler = ShowPQPreviewHandler;
                EventHandler prevHandler;
                do
                {
                    prevHandler = handler;
                    EventHandler nextHandler = (EventHandler)Delegate.Remove(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref ShowPQPreviewHandler, nextHandler, prevHandler);
                } while (handler != prevHandler);
            }
        }

        public ICommand PreviewQuestionnaireCommand { get; }
        public ICommand ResetCommand { get; }

        /// <summary>
        /// state must be a boxed int holding the questionnaire id, or the cast throws. ShowDialog
        /// blocks this method until the dialog is dismissed, so HidePQPreview is raised only after
        /// the window has closed.
        /// </summary>
        private void ExecutePreviewPatientQuestionnaire(object state)
        {
            var messageTemplateId = (int)state;

            ShowPQPreviewHandler?.Invoke(this, EventArgs.Empty);

            var previewWindow = _patientQuestionnaireViewerWindowFactory();
            previewWindow.PatientQuestionnaireId = messageTemplateId;
            // Setting Owner together with CenterOwner opens the dialog centred over OwningWindow.
            previewWindow.Owner = OwningWindow;
            previewWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            var _ = previewWindow.ShowDialog();
            previewWindow.Close();

            HidePQPreviewHandler?.Invoke(this, EventArgs.Empty);
        }

        public IEnumerable<IMessageTemplateListItemViewModel> Items
        {
            get
            {
                if (_items != null)
                {
                    if (string.IsNullOrWhiteSpace(_filterText))
                    {
                        return _items;
                    }
                    else
                    {
                        // With a filter set, only MessageTemplateViewModel items are kept, so
                        // category entries drop out. Both sides are lowercased: the filter "Ap"
                        // becomes "ap" and keeps a template named "Appointment reminder". The
                        // result is a lazy query that runs again on each enumeration.
                        return _items.OfType<MessageTemplateViewModel>().Where(s => s.Name.ToLower().Contains(_filterText.ToLower()));
                    }
                }

                // Reached only when _items is null, so null is returned whatever the filter holds.
                return _items;
            }
            set
            {
                SetProperty(ref _items, value);
            }
        }

        public IMessageTemplateListItemViewModel SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                // The task is not awaited, so the setter returns at the first pending await inside
                // SetSelectedItemAsync; the confirmation and any restore finish later.
                var task = SetSelectedItemAsync(value);
            }
        }

        /// <summary>
        /// Get the currently selected template or null if non are selected
        /// </summary>
        public MessageTemplateViewModel SelectedTemplate
        {
            get
            {
                return _selectedItem as MessageTemplateViewModel;
            }
        }

        public string FilterText 
        { 
            get
            {
                return _filterText;
            }
            set
            {
                // Items and IsResetButtonVisible are both computed from _filterText, so their
                // bindings are notified here explicitly.
                SetProperty(ref _filterText, value);
                OnPropertyChanged(nameof(Items));
                OnPropertyChanged(nameof(IsResetButtonVisible));
            }
        }

        public bool IsResetButtonVisible
        {
            get
            {
                // True when the filter is empty or only whitespace, false once it has visible
                // text.
                return string.IsNullOrWhiteSpace(_filterText) ? true : false;
            }
        }

        public bool HasTeamTemplateAccess
        {
            get
            {
                return _hasTeamTemplateAccess;
            }
            set
            {
                SetProperty(ref _hasTeamTemplateAccess, value);
            }
        }

        private void ExecuteReset(object state)
        {
            // Assigning through the FilterText setter also raises the Items and
            // IsResetButtonVisible notifications.
            FilterText = string.Empty;
        }

        /// <summary>
        /// Same lock-free add and remove pattern as HidePQPreview, applied to
        /// MessageTemplateSelectionChangedHandler.
        /// </summary>
        public event EventHandler<MessageTemplateViewModel> MessageTemplateSelectionChanged
        {
            add
            {
                var handler = MessageTemplateSelectionChangedHandler;
                EventHandler<MessageTemplateViewModel> prevHandler;
                do
                {
                    prevHandler = handler;
                    EventHandler<MessageTemplateViewModel> newHandler = (EventHandler<MessageTemplateViewModel>)Delegate.Combine(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref MessageTemplateSelectionChangedHandler, newHandler, prevHandler);
                } while (handler != prevHandler);

            }
            remove
            {
                var handler = MessageTemplateSelectionChangedHandler;
                EventHandler<MessageTemplateViewModel> prevHandler;
                do
                {
                    prevHandler = handler;
                    EventHandler<MessageTemplateViewModel> nextHandler = (EventHandler<MessageTemplateViewModel>)Delegate.Remove(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref MessageTemplateSelectionChangedHandler, nextHandler, prevHandler);
                } while (handler != prevHandler);
            }
        }

        /// <summary>
        /// Same lock-free add and remove pattern, applied to
        /// TemplateCategoryExpandedChangedHandler.
        /// </summary>
        public event EventHandler<MessageCategoryViewModel> TemplateCategoryExpandedChanged
        {
            add
            {
                var handler = TemplateCategoryExpandedChangedHandler;
                EventHandler<MessageCategoryViewModel> prevHandler;
                do
                {
                    prevHandler = handler;
                    EventHandler<MessageCategoryViewModel> newHandler = (EventHandler<MessageCategoryViewModel>)Delegate.Combine(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref TemplateCategoryExpandedChangedHandler, newHandler, prevHandler);
                } while (handler != prevHandler);

            }
            remove
            {
                var handler = TemplateCategoryExpandedChangedHandler;
                EventHandler<MessageCategoryViewModel> prevHandler;
                do
                {
                    prevHandler = handler;
                    EventHandler<MessageCategoryViewModel> nextHandler = (EventHandler<MessageCategoryViewModel>)Delegate.Remove(prevHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref TemplateCategoryExpandedChangedHandler, nextHandler, prevHandler);
                } while (handler != prevHandler);
            }
        }

        /// <summary>
        /// Every SelectedItem assignment goes through one of three cases, chosen first by the new
        /// value and then by the old one. oldValue is captured before the field is overwritten so
        /// that it can be put back.
        /// </summary>
        private async Task SetSelectedItemAsync(IMessageTemplateListItemViewModel value)
        {
            var oldValue = _selectedItem;

            // The reset is queued through the dispatch provider instead of being assigned
            // directly, so it runs after the current selection change has finished, and it raises
            // SelectedItem again for the view.
            void RestoreSelection()
            {
                _dispatchProvider.BeginInvoke(() =>
                {
                    SetProperty(ref _selectedItem, oldValue, nameof(SelectedItem));
                });
            }

            //Executed on the UI thread, raise property change on UI thread before leaving to allow
            //other view models and views to update
            SetProperty(ref _selectedItem, value, nameof(SelectedItem));

            // A category never stays selected: it raises TemplateCategoryExpandedChanged, toggles
            // its templates and then the previous item is restored.
            // MessageTemplateSelectionChanged is not raised in this case.
            if (value is MessageCategoryViewModel category)
            {
                TemplateCategoryExpandedChangedHandler.Invoke(this, category);
                category.ShowHideTemplate();
                RestoreSelection();
            }
            else if (oldValue is MessageTemplateViewModel lastSelectedItem && lastSelectedItem.IsEdited)
            {
                // Reached when the previous selection was a template with unsaved edits.
                // Confirming passes the new item on, as null if it is not a template, and
                // declining puts the edited template back.
                if (await _userConfirmationProvider.ConfirmAsync(this, Environment.TemplateExitUnsavedChangesQuestion, Environment.TemplateSelectUnsavedChangesWarning, "Cancel"))
                {
                    RaiseTemplateChanged(value as MessageTemplateViewModel);
                }
                else
                {
                    RestoreSelection();
                }
            }
            else
            {
                // Covers a newly picked template, null, or leaving an unedited template; any value
                // that is not a template is sent as null.
                RaiseTemplateChanged(value as MessageTemplateViewModel);
            }
        }

        /// <summary>
        /// Sends null when no template is selected, and does nothing when there are no subscribers.
        /// </summary>
        private void RaiseTemplateChanged(MessageTemplateViewModel messageTemplateViewModel)
        {
            if (MessageTemplateSelectionChangedHandler != null)
            {
                MessageTemplateSelectionChangedHandler(this, messageTemplateViewModel);
            }
        }
    }
}
