/*
 * Reads an error body whose "errors" array holds objects with a code and a message.
 */
using Newtonsoft.Json;

namespace TordeNia.DataAccess.Data
{
  public class ConnectErrorResponse
  {
    [JsonProperty("errors")]
    public ConnectError[] Errors { get; set; }
  }

  public class ConnectError
  {
    [JsonProperty("code")]
    public string Code { get; set; }

    [JsonProperty("message")]
    public string Message { get; set; }
  }
}
