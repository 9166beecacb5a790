/*
 * Plain holder for a username, a password and an attempt string, with no behaviour.
 */
namespace TordeNia.Widget.Logon
{
    internal class UserLogon
    {
        public UserLogon()
        {
        }

        public string Username { get; set; }

        public string Password { get; set; }

        public string AttemptStr { get; set; }
    }
}
