/*
 * Provides property-change notification to derived view models. It also supplies an input-enabled
 * flag that starts false and a window reference, which UserConfirmationProvider reads to find
 * where to draw its overlay. SetProperty compares with the default equality comparer, stores the
 * value and raises PropertyChanged with the caller's property name.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace TordeNia.Widget.Common.ViewModels
{
    public abstract class ViewModelBase : IViewModel, INotifyPropertyChanged
    {
        #region Private Fields

        private bool _isInputEnabled;

        #endregion Private Fields

        #region Protected Constructors

        protected ViewModelBase()
        {
            _isInputEnabled = false;
        }

        #endregion Protected Constructors

        #region Public Properties

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes.
        /// </summary>
        public bool IsInputEnabled
        {
            get => _isInputEnabled;
            set
            {
                if (_isInputEnabled == value)
                    return;

                _isInputEnabled = value;
                OnPropertyChanged(nameof(IsInputEnabled));
            }
        }

        /// <summary>
        /// Assigning this raises no PropertyChanged. SetWindow just sets it.
        /// </summary>
        public virtual Window OwningWindow { get; set; }

        public void SetWindow(Window window)
        {
            OwningWindow = window;
        }

        #endregion Public Properties

        #region Public Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Public Events

        #region Protected Methods

        /// <summary>
        /// CallerMemberName fills in the property name when this is called from a setter without
        /// arguments.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Assigning an equal value returns early, so no event is raised.
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            OnPropertyChanged(propertyName);
        }

        #endregion Protected Methods
    }
}
