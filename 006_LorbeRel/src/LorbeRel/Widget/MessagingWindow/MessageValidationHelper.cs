/*
 * Measures a message against SMS or email size limits and builds the status text shown for it.
 * Both static methods compute the same weighted size, in which each character in the double-width
 * set counts twice. For SMS channels they also derive the same segment count from CharLimitSingle
 * and the CharLimitsMulti table, which is treated as running totals. Validate returns whether the
 * message fits and writes a status line, while GetMessageParts returns only the segment summary.
 */
using System;
using System.Linq;
using TordeNia.Common.Enums;
using TordeNia.Widget.Common;

namespace TordeNia.Widget.MessagingWindow
{
    using talnoVikApi;

    public class MessageValidationHelper
    {
        /// <summary>
        /// Each character listed here adds one extra unit to the message size, so it counts twice.
        /// </summary>
        private static readonly char[] _doubleWidthCharacters =
        {
            (char)0x0C, '|', '^',
            '[', ']',
            '{', '}',
            '~',
            '€'
        };

        public MessageValidationHelper() { }

        /// <summary>
        /// smsSettings is read before the channel is checked, so it must be non-null for every
        /// channel. A null emailSettings falls back to a limit of 99999.
        /// </summary>
        public static bool Validate(string message, SMSSettings smsSettings, EmailSettings emailSettings, int fileAttachments, int maxFileAttachments, PatientContactChannel patientContactChannel, out string status)
        {
            var maxSmsCharacterCount = smsSettings.CharLimit;
            var maxSmsMessageCount = smsSettings.CharLimitsMulti.Count();

            // Example: "a[b" has length 3 plus one listed character, giving a size of 4; a null
            // message gives 0.
            var messageSize = (message?.Length ?? 0) + (message?.Count(c => _doubleWidthCharacters.Any(c1 => c == c1)) ?? 0);
            var messageCount = 0;

            emailSettings = emailSettings ?? new EmailSettings { CharLimit = 99999 };

            switch (patientContactChannel)
            {
                case PatientContactChannel.SMS:
                case PatientContactChannel.Email_and_SMS:
                {
                    // A message within the single-message limit counts as one segment, or none
                    // when it is empty.
                    if (messageSize <= smsSettings.CharLimitSingle)
                    {
                        messageCount = messageSize > 0 ? 1 : 0;
                    }
                    else if (maxSmsMessageCount > 1)
                    {
                        // Counts segments against the running totals. With CharLimitsMulti [153,
                        // 306, 459] and a size of 400, the buffer starts at 247. It drops by 153
                        // to 94 (count 2), and then 94 fits the next 153 step (count 3). The count
                        // never exceeds the number of entries. If the table has one entry or none,
                        // an oversized message keeps a count of 0.
                        messageCount = 1;
                        var buffer = messageSize - smsSettings.CharLimitsMulti[0];
                        while (buffer > 0 && messageCount < smsSettings.CharLimitsMulti.Count())
                        {
                            if (buffer > (smsSettings.CharLimitsMulti[messageCount] - smsSettings.CharLimitsMulti[messageCount - 1]))
                            {
                                buffer -= smsSettings.CharLimitsMulti[messageCount] - smsSettings.CharLimitsMulti[messageCount - 1];
                            }
                            else
                            {
                                buffer = 0;
                            }

                            messageCount++;
                        }
                    }

                    // Only the overall CharLimit decides failure; the segment count is reported
                    // but not checked.
                    if (messageSize > maxSmsCharacterCount)
                    {
                        var excessMessageSize = messageSize - maxSmsCharacterCount;

                        status = $"Message must not exceed {maxSmsCharacterCount} characters. Remove {excessMessageSize} {"character".Pluralize(excessMessageSize)}.";

                        return false;
                    }

                    // The plural "s" follows the maximum message count, not the current one.
                    status = $"Message size: {messageSize}/{smsSettings.CharLimit} characters, {messageCount}/{maxSmsMessageCount} message{(maxSmsMessageCount == 1 ? "" : "s")}.";

                    return true;
                }
                case PatientContactChannel.Email:
                {
                    // Email uses the same weighted size; attachment counts are only reported,
                    // never checked.
                    if (messageSize > emailSettings.CharLimit)
                    {
                        var excessMessageSize = messageSize - emailSettings.CharLimit;

                        status = $"Message must not exceed {emailSettings.CharLimit} characters. Remove {excessMessageSize} {"character".Pluralize(excessMessageSize)}.";

                        return false;
                    }

                    status = $"Message size: {messageSize}/{emailSettings.CharLimit}  characters, {fileAttachments}/{maxFileAttachments} attachments";

                    return true;
                }

                default:
                {
                    // Any other channel always passes, with an empty status.
                    status = string.Empty;
                    return true;
                }
            }
        }

        /// <summary>
        /// Repeats the size and segment logic of Validate without any limit check. For SMS channels
        /// the text begins "Over recommended" whatever the count is, and every other channel gets
        /// an empty string.
        /// </summary>
        public static string GetMessageParts(string message, SMSSettings smsSettings, EmailSettings emailSettings, PatientContactChannel patientContactChannel)
        {
            var maxSmsCharacterCount = smsSettings.CharLimit;
            var maxSmsMessageCount = smsSettings.CharLimitsMulti.Count();

            var messageSize = (message?.Length ?? 0) + (message?.Count(c => _doubleWidthCharacters.Any(c1 => c == c1)) ?? 0);
            var messageCount = 0;

            emailSettings = emailSettings ?? new EmailSettings { CharLimit = 99999 };

            switch (patientContactChannel)
            {
                case PatientContactChannel.SMS:
                case PatientContactChannel.Email_and_SMS:
                    {
                        if (messageSize <= smsSettings.CharLimitSingle)
                        {
                            messageCount = messageSize > 0 ? 1 : 0;
                        }
                        else if (maxSmsMessageCount > 1)
                        {
                            messageCount = 1;
                            var buffer = messageSize - smsSettings.CharLimitsMulti[0];
                            while (buffer > 0 && messageCount < smsSettings.CharLimitsMulti.Count())
                            {
                                if (buffer > (smsSettings.CharLimitsMulti[messageCount] - smsSettings.CharLimitsMulti[messageCount - 1]))
                                {
                                    buffer -= smsSettings.CharLimitsMulti[messageCount] - smsSettings.CharLimitsMulti[messageCount - 1];
                                }
                                else
                                {
                                    buffer = 0;
                                }

                                messageCount++;
                            }
                        }

                        return $"Over recommended {messageCount}/{maxSmsMessageCount} messages";
                    }

                default:
                    {
                        return string.Empty;
                    }
            }
        }
    }
}
