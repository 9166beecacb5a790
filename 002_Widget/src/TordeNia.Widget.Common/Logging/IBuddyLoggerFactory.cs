/*
 * Supplies a logger per type and can shut all logging down.
 */
namespace TordeNia.Widget.Common.Logging
{
    public interface IBuddyLoggerFactory
    {
        IBuddyLogger GetLoggerFor<T>();

        void ShutdownAllLogging();

        string LogDirectory { get; }
    }
}
