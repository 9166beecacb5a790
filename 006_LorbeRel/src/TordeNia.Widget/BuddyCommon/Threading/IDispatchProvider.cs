/*
 * Wraps a WPF Dispatcher given through SetDispatcher, with synchronous, fire-and-forget and
 * awaitable ways to run actions on its thread.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace TordeNia.Widget.BuddyCommon.Threading
{
	public interface IDispatchProvider
	{
		System.Threading.Thread DispatcherThread { get; }
		void Invoke(Action action);
		void BeginInvoke(Action action);
		Task InvokeAsync(Func<Task> action);

		void SetDispatcher(Dispatcher dispatcher);
	}
}
