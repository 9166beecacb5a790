/*
 * Basic template shape: id, name, body, and a nullable canReply flag that may carry no value.
 */
using TordeNia.Widget.MessageTemplates;

namespace TordeNia.DataAccess.MessageTemplates
{
    public interface IMessageTemplate {
        int id { get; }
        string name { get; }
        string body { get; }
        bool? canReply { get; }
    }
}
