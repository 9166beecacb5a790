using TordeNia.Widget.BuddyCommon;
using System;
using System.Windows;
using System.Threading.Tasks;

namespace TordeNia.Widget.Toolbar
{
    /// <summary>
    /// The interface that allows opening and closing the tool window
    /// </summary>
    public interface IBuddyToolManager
    {
        /// <summary>
        /// Opens the tool
        /// </summary>
        /// <param name="parameters">The parameters supplied to the tool</param>
        /// <returns></returns>
        Task OpenAsync(object parameters);

        /// <summary>
        /// Closes the tool
        /// </summary>
        /// <returns>True if the attempt to close succeeded, false otherwise</returns>
        Task<bool> TryCloseAsync();

        /// <summary>
        /// Occurs when the tool has closed.
        /// </summary>
        event EventHandler Closed;

        /// <summary>
        /// Gets whether the tool window is open or not.
        /// </summary>
        bool IsOpen { get; }
    }

    /// <summary>
    /// Opens one tool's window through its factory, and brings it forward while it is open
    /// </summary>
    public class BuddyToolManager : IBuddyToolManager
    {
        /// <summary>
        /// Produces the window for the given parameters; a null result means nothing is opened and
        /// IsOpen stays false.
        /// </summary>
        private readonly Func<object, Task<Window>> _windowFactory;
        private readonly Action<Window> _openWindow;
        private Window _window;
        /// <summary>
        /// True only while the factory task is pending, so a second OpenAsync in that gap returns
        /// without creating a second window.
        /// </summary>
        private bool _opening;

        public BuddyToolManager(Func<object, Task<Window>> windowFactory, Action<Window> openWindow)
        {
            _windowFactory = windowFactory;
            _openWindow = openWindow;
        }

        public event EventHandler Closed;

        public bool IsOpen => _window != null;

        public async Task OpenAsync(object parameters)
        {
            // An already open window is restored if minimized and brought forward instead of
            // creating a new one.
            if (_window != null)
            {
                if (_window.WindowState == WindowState.Minimized)
                    _window.WindowState = WindowState.Normal;
                _window.Activate();
                return;
            }

            if (_opening)
                return;

            _opening = true;
            Window window;
            try
            {
                window = await _windowFactory(parameters);
            }
            finally
            {
                // Cleared in finally so a factory that throws does not leave the manager refusing
                // every later open.
                _opening = false;
            }
            if (window == null)
                return;

            _window = window;
            // Subscribed before the window is handed on, so its closing is still seen even if
            // _openWindow only returns after the window has closed.
            _window.Closed += Window_Closed;
            _openWindow(_window);
        }

        public Task<bool> TryCloseAsync()
        {
            _window?.Close();
            // Close raises Closed synchronously, which clears _window; if closing was cancelled,
            // the window stays and false is returned.
            return Task.FromResult(_window == null);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // State is cleared before Closed is raised, so handlers already see IsOpen as false
            // and may open the tool again.
            _window.Closed -= Window_Closed;
            _window = null;
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}
