using System;
using System.Threading.Tasks;

namespace TordeNia.Widget.DataAccess;

/// <summary>
/// Observer that checks for InTray updates.
/// </summary>
public interface IInTrayObserver
{
    string MyLastOpenConversationId { get; }

    event EventHandler MyLastOpenConversationChanged;

    /// <summary>
    /// Carries the exception raised while observing, so subscribers can see failures from the
    /// observer.
    /// </summary>
    event EventHandler<Exception> ObservingException;

    void Start();

    void Stop();

    Task RefreshAsync();
}
