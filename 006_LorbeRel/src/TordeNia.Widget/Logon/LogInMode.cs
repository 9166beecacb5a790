/*
 * Login screen modes; UsernameAndPassword, with value 0, is the default.
 */
namespace TordeNia.Widget.Logon
{
	public enum LogInMode
	{
		UsernameAndPassword,
		PickAccount
	}
}
