/*
 * Keeps one registry of event handlers, shared by every instance because it is static, keyed by
 * the event type's full name with one handler per subscriber object. Subscribe and Publish both
 * fetch the per-type dictionary or create it if missing. Publish then runs a copy of the handlers
 * in turn. Unsubscribe removes one subscriber's handler and drops the type's entry once it is
 * empty.
 */
using System.Collections.Generic;
using System.Linq;

namespace TordeNia.Widget.Common.Composition
{
    public class EventAggregator : IEventAggregator
    {
        /// <summary>
        /// Each value is a Dictionary&lt;object, PubSubAction&lt;T&gt;&gt; for the T whose full
        /// name is its key; the casts in GetSubscribers and Unsubscribe depend on that pairing.
        /// </summary>
        private static readonly IDictionary<string, object> Subscriptions = new Dictionary<string, object>();

        public void Publish<T>(T eventInfo) where T : IPubSubEvent
        {
            // Publishing a type nobody subscribed to still creates an empty entry for it.
            var subscribers = GetSubscribers<T>(GetEventKey<T>());
            // A handler may subscribe or unsubscribe while the array is invoked, because the
            // dictionary itself is not being enumerated.
            var actions = subscribers.Values.ToArray();
            for (var i = 0; i < actions.Length; i += 1)
            {
                actions[i].Invoke(eventInfo);
            }
        }

        public void Subscribe<T>(object subscriber, PubSubAction<T> action)  where T : IPubSubEvent
        {
            var subscribers = GetSubscribers<T>(GetEventKey<T>());
            // The indexer overwrites, so a subscriber registering twice for the same type keeps
            // only its latest action.
            subscribers[subscriber] = action;
        }

        public void Unsubscribe<T>(object subscriber) where T : IPubSubEvent
        {
            var eventKey = GetEventKey<T>();
            // This lookup creates nothing, so unsubscribing from an unknown type returns quietly.
            var subscribersDictionary = Subscriptions.TryGetValue(eventKey, out var subscribers) ?
                (Dictionary<object, PubSubAction<T>>)(subscribers) : null;
            if (subscribersDictionary == null)
            {
                return;
            }

            subscribersDictionary.Remove(subscriber);

            if (!subscribersDictionary.Any())
            {
                Subscriptions.Remove(eventKey);
            }
        }

        private static Dictionary<object, PubSubAction<T>> GetSubscribers<T>(string eventKey) where T : IPubSubEvent
        {
            return Subscriptions.TryGetValue(eventKey, out var actions) ? 
                (Dictionary<object, PubSubAction<T>>)(actions) : 
                GetNewSubscribersDictionary<T>(eventKey);
        }

        private static Dictionary<object, PubSubAction<T>> GetNewSubscribersDictionary<T>(string eventKey) where T : IPubSubEvent
        {
            var actions = new Dictionary<object, PubSubAction<T>>();
            Subscriptions[eventKey] = actions;
            return actions;
        }

        private static string GetEventKey<T>() where T : IPubSubEvent
        {
            // The key comes from the generic argument and not the event's runtime type, so a
            // handler runs only when the publisher names exactly its T.
            return typeof(T).FullName;
        }
    }
}
