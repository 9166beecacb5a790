/*
 * Extends a message template with code and term, plus a settable note.
 */
namespace TordeNia.DataAccess.MessageTemplates
{
    public interface ICustomMessageTemplate : IMessageTemplate
    {
        string code { get; }
        string term { get; }
        string note { get; set; }
    }
}
