/*
 * Base for published events, keeping the object that raised them in Sender.
 */
namespace TordeNia.Widget.Common.Composition
{
    public abstract class PubSubEvent : IPubSubEvent
    {
        protected PubSubEvent(object sender)
        {
            Sender = sender;
        }

        public object Sender { get; }
    }
}
