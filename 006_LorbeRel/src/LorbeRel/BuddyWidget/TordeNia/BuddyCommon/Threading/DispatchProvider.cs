/*
 * Holds a WPF Dispatcher given through SetDispatcher and runs actions on its thread. Invoke waits
 * for the action, BeginInvoke queues it, and InvokeAsync awaits the task the action returns.
 * SetDispatcher must be called first. Only Invoke checks for this and throws; BeginInvoke and
 * InvokeAsync use the field without a check.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace TordeNia.Widget.BuddyCommon.Threading;

public class DispatchProvider : IDispatchProvider
{
    #region Private Members

    private Dispatcher _dispatcher;

    #endregion

    #region Public Methods and Operators

    public void SetDispatcher(Dispatcher dispatcher)
    {
        _dispatcher = dispatcher;
    }

    /// <summary>
    ///     Executes the provided action on the dispatcher thread.
    /// </summary>
    /// <param name="action">The action to tbe executed on the dispatcher thread.</param>
    public void Invoke(Action action)
    {
        CheckDispatcher();

        _dispatcher.Invoke(action);
    }

    public void BeginInvoke(Action action)
    {
        _dispatcher.BeginInvoke(action);
    }

    public async Task InvokeAsync(Func<Task> action)
    {
        await _dispatcher.Invoke(action);
    }

    #endregion

    #region Properties and Indexers

    /// <summary>
    /// Falls back to the calling thread while no dispatcher is set, so reading it never throws.
    /// </summary>
    public Thread DispatcherThread =>
        _dispatcher?.Thread ??
        Thread.CurrentThread;

    #endregion

    #region Methods

    private void CheckDispatcher([CallerMemberName] string callerMemberName = null)
    {
        if (_dispatcher != null) return;

        // CallerMemberName fills in the caller's name, giving for example "Dispatcher has not been
        // assigned--Invoke is on the Dispatcher".
        throw new Exception("Dispatcher has not been assigned" + "--" + callerMemberName + " is on the Dispatcher");
    }

    #endregion
}
