/*
 * Typed publish/subscribe contract: callbacks register per event type and subscriber, and
 * unsubscribe by both.
 */
namespace TordeNia.Widget.Common.Composition
{
    public interface IEventAggregator
    {
        void Publish<T>(T eventInfo) where T : IPubSubEvent;

        void Subscribe<T>(object subscriber, PubSubAction<T> action) where T : IPubSubEvent;

        void Unsubscribe<T>(object subscriber) where T : IPubSubEvent;
    }
}
