/*
 * Fetches SMS and email settings asynchronously as talnoVikApi types.
 */
using System.Threading.Tasks;

namespace TordeNia.Widget.Manager
{
	public interface ISettingsService
	{
		Task<talnoVikApi.SMSSettings> GetSmsSettingsAsync();
		Task<talnoVikApi.EmailSettings> GetEmailSettingsAsync();
	}
}
