/*
 * Lets callers record an HTTP status on either greetings-and-signatures result under one method
 * name. Each overload only assigns StatusCode.
 */
using System.Net;

namespace TordeNia.DataAccess.GreetingsAndSignatures
{
    public static class GreetingsAndSignaturesExtensions
    {
        public static void SetStatus(this GetGreetingsAndSignaturesResult result, HttpStatusCode statusCode)
        {
            result.StatusCode = statusCode;
        }

        public static void SetStatus(this UpdateSignatureOrGreetingResult result, HttpStatusCode statusCode)
        {
            result.StatusCode = statusCode;
        }
    }
}
