/*
 * An event type that carries only its sender, through the PubSubEvent base.
 */
using TordeNia.Widget.Common.Composition;

namespace TordeNia.Widget.MessageTemplates
{
    public class EditGreetingsAndSignatureEvent : PubSubEvent
    {
        public EditGreetingsAndSignatureEvent(object sender) : base(sender)
        {
        }
    }
}
