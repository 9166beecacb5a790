/*
 * Checks MessageValidationHelper's length limits and status text against fixed SMS and email
 * settings.
 */
using TordeNia.Common.Enums;
using TordeNia.Widget.MessagingWindow;
using TordeNia.Widget.talnoVikApi;
using Xunit;

namespace TordeNia.Tests.Messaging
{
    public class MessageValidationTests
    {
        /// <summary>
        /// The SMS limits are 160 characters for a single part, then 153 per part up to three
        /// parts, 459 in all.
        /// </summary>
        private static readonly SMSSettings Sms = new SMSSettings { CharLimit = 459, CharLimitSingle = 160, CharLimitsMulti = new[] { 153, 306, 459 }, PartLimit = 3 };
        private static readonly EmailSettings Email = new EmailSettings { CharLimit = 1000 };

        [Fact]
        public void AnSmsIsCountedInPartsAndRefusedOverTheLimitCountingDoubleWidthCharacters()
        {
            // 200 characters is over the single-part limit of 160 but within the two-part 306, so
            // the status reports 2 of 3 messages.
            var twoParts = MessageValidationHelper.Validate(new string('a', 200), Sms, Email, 0, 4, PatientContactChannel.SMS, out var twoPartsStatus);
            // 455 plain characters plus three euro signs, counted double, give 455 + 6 = 461. That
            // is two over 459, hence "Remove 2 characters".
            var tooLong = MessageValidationHelper.Validate(new string('a', 455) + "€€€", Sms, Email, 0, 4, PatientContactChannel.SMS, out var tooLongStatus);

            Assert.True(twoParts);
            Assert.Equal("Message size: 200/459 characters, 2/3 messages.", twoPartsStatus);
            Assert.False(tooLong);
            Assert.Equal("Message must not exceed 459 characters. Remove 2 characters.", tooLongStatus);
        }

        [Fact]
        public void AnEmailIsHeldToTheEmailLimitNotTheSmsOne()
        {
            // On the Email channel the SMS limit of 459 does not apply. 600 is under 1000, and the
            // status counts 1 of 4 attachments. 1001 is one over, hence "Remove 1 character".
            var valid = MessageValidationHelper.Validate(new string('a', 600), Sms, Email, 1, 4, PatientContactChannel.Email, out var status);
            var tooLong = MessageValidationHelper.Validate(new string('a', 1001), Sms, Email, 0, 4, PatientContactChannel.Email, out var tooLongStatus);

            Assert.True(valid);
            Assert.Equal("Message size: 600/1000  characters, 1/4 attachments", status);
            Assert.False(tooLong);
            Assert.Equal("Message must not exceed 1000 characters. Remove 1 character.", tooLongStatus);
        }
    }
}
