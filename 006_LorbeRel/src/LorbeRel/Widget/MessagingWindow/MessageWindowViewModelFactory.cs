/*
 * Builds a message window view model asynchronously. A new instance comes from the injected
 * delegate, then its SMS settings, message templates and current user details are filled in from
 * RestApiV2 before the model is returned.
 */
using System;
using System.Threading.Tasks;

namespace TordeNia.Widget.MessagingWindow
{
	public class MessageWindowViewModelFactory : IMessageWindowViewModelFactory
	{
		private Func<IMessageWindowViewModel> _messageWindowViewModelFactory;
		public MessageWindowViewModelFactory(Func<IMessageWindowViewModel> messageWindowViewModelFactory)
		{
			_messageWindowViewModelFactory = messageWindowViewModelFactory;
		}

		public async Task<IMessageWindowViewModel> GetMessageWindowViewModelAsync()
		{
			var messageWindowViewModel = _messageWindowViewModelFactory();
			// The two remote calls run one after the other, and if either throws, the returned
			// task faults and no view model is handed out.
			messageWindowViewModel.SmsSettings = await GetSmsSettingsAsync();
			var templates = await RestApiV2.GetTemplatesAsync();
			messageWindowViewModel.Templates = templates.MsgTemplates;
			messageWindowViewModel.UserDetails = RestApiV2.Session.UserDetails;
			return messageWindowViewModel;
		}
		private static async Task<talnoVikApi.SMSSettings> GetSmsSettingsAsync()
		{
			return await RestApiV2.GetSmsSettingsAsync();
		}
	}

}
