/*
 * Switches one additional-code slot between two child view models: a selection child when no code
 * is set and a selected-code child when one is. Refresh detaches this object's handlers from the
 * current child, builds a new child from the matching factory and subscribes to it, so only the
 * live child calls back. Picking a code moves the slot to the selected state with an empty note,
 * and deleting moves it back to selection. Both moves are re-raised as CodeChanged, and note edits
 * pass through as NoteChanged.
 */
using System;
using TordeNia.DataAccess.ReferenceData;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.ViewModels;

namespace TordeNia.Widget.MessageTemplates
{
    public class AdditionalCodeViewModel : ViewModelBase, IAdditionalCodeViewModel
    {
        /// <summary>
        /// A factory is invoked on every Refresh, so each state change gets a fresh child.
        /// </summary>
        private readonly Func<IAdditionalCodeSelectionViewModel> _additionalCodeSelectionViewModelFactory;
        private readonly Func<IAdditionalCodeSelectedViewModel> _additionalCodeSelectedViewModelFactory;
        private IViewModel _contentViewModel;

        public AdditionalCodeViewModel(Func<IAdditionalCodeSelectionViewModel> additionalCodeSelectionViewModelFactory,
                                       Func<IAdditionalCodeSelectedViewModel> additionalCodeSelectedViewModelFactory)
        {
            _additionalCodeSelectionViewModelFactory = additionalCodeSelectionViewModelFactory;
            _additionalCodeSelectedViewModelFactory = additionalCodeSelectedViewModelFactory;
        }

        public IViewModel ContentViewModel
        {
            get => _contentViewModel;
            private set => SetProperty(ref _contentViewModel, value);
        }

        /// <summary>
        /// A null codedTermWithNote selects the search state; note is used only for the selected
        /// state.
        /// </summary>
        public void Refresh(CodedTerm codedTermWithNote, string note)
        {
            // Both casts yield null until the first Refresh, because ContentViewModel starts
            // unset.
            var existingViewModel = ContentViewModel as IAdditionalCodeSelectionViewModel;
            if (existingViewModel != null)
            {
                existingViewModel.CodeChanged -= ContentViewModel_CodeChanged;
            }

            var existingSelectedViewModel = ContentViewModel as IAdditionalCodeSelectedViewModel;
            if (existingSelectedViewModel != null)
            {
                existingSelectedViewModel.CodeDeleted -= ContentViewModel_CodeDeleted;
                existingSelectedViewModel.NoteChanged -= ContentViewModel_NoteChanged;
            }

            if (codedTermWithNote == null)
            {
                var viewModel = _additionalCodeSelectionViewModelFactory();
                viewModel.CodeChanged += ContentViewModel_CodeChanged;
                this.ContentViewModel = viewModel;
            }
            else
            {
                var viewModel = _additionalCodeSelectedViewModelFactory();
                viewModel.Code = codedTermWithNote;
                viewModel.Note = note;
                viewModel.CodeDeleted += ContentViewModel_CodeDeleted;
                viewModel.NoteChanged += ContentViewModel_NoteChanged;
                this.ContentViewModel = viewModel;
            }
        }

        public event EventHandler<CodedTerm> CodeChanged;

        public event EventHandler<string> NoteChanged;

        private void ContentViewModel_CodeChanged(object sender, CodedTerm code)
        {
            // Refresh runs first, so CodeChanged listeners already see the selected child in
            // ContentViewModel.
            Refresh(code, string.Empty);
            this.CodeChanged?.Invoke(this, code);
        }

        private void ContentViewModel_CodeDeleted(object sender, EventArgs e)
        {
            // Null code and note return to the search state, and listeners receive null as the
            // code.
            Refresh(null, null);
            this.CodeChanged?.Invoke(this, null);
        }

        private void ContentViewModel_NoteChanged(object sender, string note)
        {
            // Note edits are forwarded without rebuilding the child.
            this.NoteChanged?.Invoke(this, note);
        }
    }
}
