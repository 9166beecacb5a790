using TordeNia.Common;
using TordeNia.DataAccess.talnoVikApi;
using TordeNia.Widget.MessageTemplates;
using Newtonsoft.Json;

namespace TordeNia.Widget.talnoVikApi
{
    public class EmailSettings
    {
        [JsonProperty("charLimit")]
        public int CharLimit { get; set; }
    }
    public class AuthenticationResponse : Response
    {
        public string Token { get; set; }
        public string Message { get; set; }
        public string guid { get; set; }
        public bool valid { get; set; }
        public string userLevel { get; set; }
    }
    public class ClinicalSystemInfo
    {
        public string ClinicalSystem { get; set; }
        public string Key { get; set; }

        [JsonProperty("emisAddress")]
        public string EmisAddress { get; set; }
    }

    public class Coding
    {
        [JsonProperty("readCodeIncoming")]
        public string ReadCodeIncoming { get; set; }

        [JsonProperty("readCodeVersion")]
        public ReadCodeVersion ReadCodeVersion { get; set; }

        [JsonProperty("term")]
        public string Term { get; set; }
        [JsonProperty ("email")]
        public ChannelCoding email { get; set; }

        [JsonProperty ("clinicianEmail")]
        public ChannelCoding clinicianEmail { get; set; }

        [JsonProperty ("sms")]
        public ChannelCoding sms { get; set; }
    }

    public class ChannelCoding
    {
        [JsonProperty ("readCodeIncoming")]
        public string ReadCodeIncoming { get; set; }

        [JsonProperty("readCodeOutgoing")]
        public string ReadCodeOutgoing { get; set; }

        [JsonProperty("termIncoming")]
        public string TermIncoming { get; set; }

        [JsonProperty("termOutgoing")]
        public string TermOutgoing { get; set; }
    }

    public class DeleteResponse : Response
    {
        public bool valid { get; set; }
    }

    public class GetPracticeInfoResponse : Response
    {
        public ClinicalSystemInfo ClinicalSystemInfo { get; set; }
        public string PracticeName { get; set; }
        public GlobalSystemSettings GlobalSystemSettings { get; set; }
        public bool VideoEnabled { get; set; }
        public bool EnableTemplateImport { get; set; }

        [JsonProperty("enableAITextRewrite")]
        public bool EnableAITextRewrite { get; set; }

        [JsonProperty("enableManualMessages")]
        public bool EnableManualMessages { get; set; }

        [JsonProperty("enableNHSAppMessaging")]
        public bool EnableNHSAppMessaging { get; set; }

        [JsonProperty("enableNHSMail")]
        public bool EnableNHSMail { get; set; }

        [JsonProperty("enableTriage")]
        public bool EnableTriage { get; set; }

        [JsonProperty("smsSettings")]
        public SMSSettings SmsSettings { get; set; }

        [JsonProperty("emailSettings")]
        public EmailSettings EmailSettings { get; set; }

        [JsonProperty("coding")]
        public Coding Coding { get; set; }

        [JsonProperty("primaryMessagingChannel")]
        public string PrimaryMessagingChannel { get; set; }

        [JsonProperty("isSMSActivated")]
        public bool IsSMSActivated { get; set; }

        [JsonProperty("isHTTPActivated")]
        public bool IsHTTPActivated { get; set; }

        /// <summary>How the toolbar reaches the practice's clinical system.</summary>
        [JsonProperty("primaryComms")]
        public PrimaryComms PrimaryComms { get; set; }
    }

    public class PrimaryComms
    {
        [JsonProperty("emisSettings")]
        public EmisSettings EmisSettings { get; set; }

        [JsonProperty("systmOneSettings")]
        public SystmOneSettings SystmOneSettings { get; set; }
    }

    public class EmisSettings
    {
        public string IpAddress { get; set; }
        public string ServicePort { get; set; }
        public string PracticeCode { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string SecurityKey { get; set; }
        public string PracticeServer { get; set; }
    }

    public class SystmOneSettings
    {
        public string OrganisationKey { get; set; }
        public string ProductKey { get; set; }
        public string PracticeCode { get; set; }
        public string SiteId { get; set; }
        public string SmartCardId { get; set; }
        public string IpAddress { get; set; }
        public int Port { get; set; }
        public string Endpoint { get; set; }
    }

    public class GlobalSystemSettings
    {
        public string BuddyAPIKey { get; set; }
        public string NHSContentApiKey { get; set; }

        [JsonProperty("appendices")]
        public MessageAppendixTemplates Appendices { get; set; }

        [JsonProperty("inboxPollingSeconds")]
        public int InboxPollingSeconds { get; set; }
    }

    public class LoginUser
    {
        public string username { get; set; }
        public string password { get; set; }
    }

    public class LogonToken
    {
        public string UserReference { get; set; }
        public bool Extended { get; set; }
    }

    public class Message
    {
        public string patient { get; set; }
        public string body { get; set; }
        public bool shouldReadCode { get; set; }
        public string customNumber { get; set; }
    }
    public class MessageWithReply
    {
        public string patient { get; set; }
        public string body { get; set; }
        public bool shouldReadCode { get; set; }
        public string customNumber { get; set; }
        public bool requestReply { get; set; }
        public bool gpAttachment { get; set; }
    }

    public class MessageActivityResponse : Response
    {
        public bool messageActivity { get; set; }

    }

    public class Response
    {
        public System.Net.HttpStatusCode StatusCode { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class ResponseToken
    {
        public string Token { get; set; }
        public string Guid { get; set; }
    }

    public class SMSSettings
    {
        [JsonProperty("charLimit")]
        public int CharLimit { get; set; }

        [JsonProperty("charLimitSingle")]
        public int CharLimitSingle;

        [JsonProperty("charLimitsMulti")]
        public int[] CharLimitsMulti;

        [JsonProperty("partLimit")]
        public int PartLimit { get; set; }
    }

    public class VersionCheckResponse : Response
    {
        public bool disabled { get; set; }
        public string message { get; set; }
        public string minVersion { get; set; }
    }
}
