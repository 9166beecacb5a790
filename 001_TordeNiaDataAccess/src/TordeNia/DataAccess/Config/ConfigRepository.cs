/*
 * Fetches the logger configuration from a remote endpoint through the shared HTTP repository base,
 * then deserializes the JSON body into LoggerConfig, which holds an email sender, its password and
 * a recipient.
 */
using System.Net.Http;
using System.Threading.Tasks;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.DataAccess.Http;
using Newtonsoft.Json;

namespace TordeNia.Widget.DataAccess.Config
{
  public class ConfigRepository : HttpRepositoryBase, IConfigRepository
  {
    protected override IBuddyLogger Logger { get; }

    public ConfigRepository(ILoggedInTokenProvider tokenProvider, IEndPoints endPoints, IBuddyHttpClientFactory clientFactory,
                            IBuddyLoggerFactory loggerFactory)
      : base(tokenProvider, endPoints, clientFactory)
    {
      Logger = loggerFactory.GetLoggerFor<ConfigRepository>();
    }

    public async Task<LoggerConfig> GetLoggerConfigAsync()
    {
      // The body is read as a string and mapped through the JsonProperty names on LoggerConfig.
      var response = await GetAsync(EndPoints.GetLoggerConfig, null);
      return JsonConvert.DeserializeObject<LoggerConfig>(await response.ReadAsStringAsync());
    }
  }

  public class LoggerConfig
  {
    /// <summary>
    /// The JSON keys are camelCase, and a key missing from the response leaves its property null.
    /// </summary>
    [JsonProperty("senderPassword")]
    public string SenderPassword { get; set; }
    [JsonProperty("emailSender")]
    public string EmailSender { get; set; }
    [JsonProperty("emailRecipient")]
    public string EmailRecipient { get; set; }
  }
}
