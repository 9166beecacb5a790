/*
 * Checks the logged-in user's token and returns an ApplicationManagerResponse.
 */
namespace TordeNia.Widget.Manager
{
    public interface ITokenManager
	{	        
		ApplicationManagerResponse CheckLoggedInUserToken();
	}
}
