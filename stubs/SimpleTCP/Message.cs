// Stand-in for the SimpleTCP library's message: the text of a reply.
namespace SimpleTCP
{
    public class Message
    {
        public Message(string messageString)
        {
            MessageString = messageString;
        }

        public string MessageString { get; }
    }
}
