/*
 * Request model holding one message text, serialized by Newtonsoft.Json under the JSON name
 * originalMessage.
 */
using Newtonsoft.Json;

namespace TordeNia.Widget.DataAccess.Messaging
{
	public  class ImproveMessageWithAIRequest
	{
		public ImproveMessageWithAIRequest()
        {
        }
		/// <summary>
		/// Gets or Sets OriginalMessage
		/// </summary>
		[JsonProperty("originalMessage")]
        public string OriginalMessage { get; set; }
    }
}
