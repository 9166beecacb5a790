/*
 * Event base exposing its sender, plus the subscriber callback delegate.
 */
namespace TordeNia.Widget.Common.Composition
{
    public interface IPubSubEvent
    {
        object Sender { get; }
    }

    /// <summary>
    /// Contravariant in T, so a handler of a base event type converts to a handler of a derived
    /// type.
    /// </summary>
    public delegate void PubSubAction<in T>(T actionInfo) where T : IPubSubEvent;
}
