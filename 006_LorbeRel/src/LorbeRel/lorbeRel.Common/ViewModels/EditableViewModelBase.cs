/*
 * Tracks whether a view model has been changed during an edit session. Derived setters call
 * OnEditablePropertyChanged, which marks IsEdited only while IsEditing is true. Setting IsEdited
 * notifies through SetProperty and also raises IsEditedChanged. ResetIsEdited clears the flag.
 */
using System;

namespace TordeNia.Widget.Common.ViewModels
{
    public abstract class EditableViewModelBase : ViewModelBase, IEditableViewModel
    {
        #region Private Fields

        private bool _isEdited;

        #endregion Private Fields

        #region Protected Constructors

        protected EditableViewModelBase() : base()
        {
        }

        #endregion Protected Constructors

        #region Public Properties

        /// <summary>
        /// A plain auto-property: changing it raises no notification.
        /// </summary>
        public bool IsEditing { get; set; }

        public bool IsEdited
        {
            get => _isEdited;
            private set
            {
                SetProperty(ref _isEdited, value);
                // Raised on every assignment, even when the value is unchanged and SetProperty
                // raised nothing.
                IsEditedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion Public Properties

        #region Public Events

        public event EventHandler IsEditedChanged;

        #endregion Public Events

        #region Protected Methods

        protected void OnEditablePropertyChanged()
        {
            // Changes made while IsEditing is false leave IsEdited untouched.
            if (IsEditing)
                IsEdited = true;
        }

        protected void ResetIsEdited() => IsEdited = false;

        #endregion Protected Methods
    }
}
