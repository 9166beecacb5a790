/*
 * Observes the message inbox: Start and Stop control observing, RefreshAsync reloads on demand,
 * and events report unread count changes, new replies and errors.
 */
using TordeNia.Common.Enums;
using TordeNia.DataAccess.Messaging;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.Common;
using System;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;

namespace TordeNia.Widget.DataAccess
{
	public interface IInboxObserver
	{
		int UnreadCount { get; }

		event EventHandler UnreadCountChanged;
		event EventHandler NewMyReply;
		event EventHandler<Exception> ObservingException;

		void Start();
		void Stop();
		Task RefreshAsync(bool notifyNewReply);
	}
}
