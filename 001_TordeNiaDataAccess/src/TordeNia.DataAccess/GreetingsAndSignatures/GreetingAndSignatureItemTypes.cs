/*
 * Lists three greeting kinds and one user signature kind as static string fields, each value equal
 * to its field name.
 */
namespace TordeNia.DataAccess.GreetingsAndSignatures
{
    public static class GreetingAndSignaturesEnums
    {
        public static string StandardGreeting = "StandardGreeting";
        public static string GreetingForMinor = "GreetingForMinor";
        public static string GreetingWithoutTitle = "GreetingWithoutTitle";
        public static string UserSignature = "UserSignature";
    }
}
