/*
 * Triage inbox observer with the same start, stop and refresh shape as IInboxObserver, plus a
 * TriageAssigned event in place of new-reply notices.
 */
using System;
using System.Threading.Tasks;

namespace TordeNia.Widget.InTray.Triage
{
	public interface ITriageInboxObserver
	{
		int UnreadCount { get; }

		event EventHandler UnreadCountChanged;
		event EventHandler TriageAssigned;
		event EventHandler<Exception> ObservingException;

		void Start();
		void Stop();
		Task RefreshAsync(bool notifyNewReply);
	}
}
