/*
 * Holds one contact's id, name and email address, read from or written to camel-case JSON keys.
 */
using Newtonsoft.Json;

namespace TordeNia.DataAccess.Contacts
{
  public class Contact
  {
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("emailAddress")]
    public string EmailAddress { get; set; }
  }
}
