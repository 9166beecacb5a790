/*
 * Drives the send-message window. It gathers the composed text, appendix, attachments, recipients
 * and send options into one parameter object and prepares the send on a worker thread. Scheduled
 * sends pass validation, then switch to a date-time selector view model. It also loads practice,
 * channel and greeting data into the message input view model. Initialise loads settings and
 * subscribes to input changes before the conversation view model initialises.
 */
using Common.Logging;
using TordeNia.ClinicalSystems.Emis.EmisWebWidgetApi;
using TordeNia.ClinicalSystems.Emis.EmisWebWidgetApi.ServicesApi;
using TordeNia.ClinicalSystems.Tpp.TppWebApi;
using TordeNia.DataAccess;
using TordeNia.DataAccess.GreetingsAndSignatures;
using TordeNia.DataAccess.InTray;
using TordeNia.DataAccess.Qualifications;
using TordeNia.DataAccess.Settings;
using TordeNia.Widget.Clinical;
using TordeNia.Widget.Clinical.Cache;
using TordeNia.Widget.Clinical.Cache.Clinical;
using TordeNia.Widget.Clinical.EmisDataCache;
using TordeNia.Widget.Clinical.MessagingWindow.Repositories.QualificationsRepository;
using TordeNia.Widget.Clinical.MessagingWindow.SelfbookRepository;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.talnoVikApi;
using TordeNia.WidgetSplit.Clinical.DataAccess.InTray.Repositories;
using TordeNia.WidgetSplit.Clinical.DataAccess.InTray.Repositories.PatientNotLoggedInRepository;
using Prism.Events;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace TordeNia.Widget.MessagingWindow
{
	public partial class SendMessageViewModel : SendMessageViewModelBase, ISendMessageViewModel, IViewModel, INotifyPropertyChanged, IDisposable
	{
		private async Task ExecuteSendMessage()
		{
			// A send already in progress makes the command a no-op, so repeated clicks don't build
			// a second request.
			if (IsLoading)
			{
				return;
			}

			// The link-state refresh is handed to the UI thread while parameters are gathered
			// here.
			_dispatchProvider.PerformOnUiThreadAsync(UpdateLinkStates);
			SendMessageParameters sendMessageParameters = new SendMessageParameters
			{
				PatientId = Conversation.Patient.PatientId,
				ConversationId = Conversation.Thread.ThreadId.ToString(),
				MessageToReply = MessageToReply,
				OriginalMessageId = OriginalMessageId,
				OriginalMessageDate = OriginalMessageDate,
				PQTemplateId = MessageToReply.PQTemplateId,
				MessageText = MessageInputViewModel.MessageText,
				AppendixText = GetAppendixText(SelectedAppendixTemplate),
				AppendixHtml = GetAppendixHtml(SelectedAppendixTemplate),
				ReplyRequested = ReplyRequested,
				AdditionalCode = _additionalCode,
				OptionalNote = _optionalNote,
				SaveToPatientRecord = SaveToPatientRecord,
				ScheduledSendDate = ScheduledSendDate,
				SendChannel = SendChannel,
				Attachments = MessageInputViewModel.Attachments.ToList<IAttachment>(),
				AppendixTemplate = SelectedAppendixTemplate,
				SlotType = MessageInputViewModel.Attachments.OfType<SelfbookAttachment>().FirstOrDefault()?.SlotType ?? default(TordeNia.DataAccess.Selfbook.SlotType),
				AppointmentsToAlertQualificationSlotIds = MessageInputViewModel.Attachments.OfType<SelfbookAttachment>().FirstOrDefault()?.AppointmentsToAlertQualificationSlotIds,
				SelfbookAppointmentType = _selfbookAppointmentType,
				RecipientUserIdList = RecipientUserIdList,
				RecipientGroupList = RecipientGroupList
			};
			// Task.Run keeps PrepareSendMessage off the UI thread while the caller awaits its end.
			await Task.Run(() => PrepareSendMessage(sendMessageParameters));
		}

		private async Task ExecuteSendMessageLater()
		{
			// On failed validation the window stays on this view instead of opening the scheduler.
			if (!await ValidateMessage())
			{
				CurrentViewModel = this;
				Title = "";
				return;
			}
			// The selector is reset before it is shown, so it never opens with a date left over
			// from an earlier attempt.
			_scheduleDateTimeSelectorViewModel.Reset();
			Title = "";
			CurrentViewModel = _scheduleDateTimeSelectorViewModel;
		}

		public async Task Initialise()
		{
			await LoadSettings();
			MessageInputViewModel.PropertyChanged += MessageInputViewModel_PropertyChanged;
			await ConversationViewModel.Initialise();
			Title = "";
		}

		private async Task InitialiseMessageInput(SMSSettings smsSettings, EmailSettings emailSettings)
		{
			// IsLoading covers only the practice info fetch and settings load, and is cleared
			// before greetings are fetched.
			MessageInputViewModel.IsLoading = true;
			GetPracticeInfoResponse practiceInfo = _connectRepository.GetPracticeInfo(ConnectInfo.PracticeId);
			_messageAppendixTemplates = practiceInfo.PracticeSettings.MessageAppendixTemplates;
			PracticeName = practiceInfo.PracticeName;
			MessageInputViewModel.LoadSettings(smsSettings, emailSettings);
			UpdateSendOptions();
			MessageInputViewModel.IsLoading = false;
			try
			{
				// A failed greetings fetch is only logged, so _greetingsAndSignatures keeps its
				// earlier value and the input stays usable.
				_greetingsAndSignatures = await _greetingsAndSignaturesRepository.GetGreetingsAndSignatures();
			}
			catch (Exception ex)
			{
				_logger.Log(ex, "", "");
			}
		}
	}
}
