/*
 * Timer abstraction: Set takes a synchronous or asynchronous callback with a due time and period,
 * and Start and Stop control it.
 */
using System;
using System.Threading.Tasks;

namespace TordeNia.Widget.Common
{
	public interface ITimer
	{
		void Set(Action callback, TimeSpan dueTime, TimeSpan period);
		void Set(Func<Task> callback, TimeSpan dueTime, TimeSpan period);

		void Start();
		void Stop();
	}
}
