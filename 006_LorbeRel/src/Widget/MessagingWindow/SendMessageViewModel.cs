using System;
using System.Linq;
using TordeNia.Common.Enums;
using TordeNia.DataAccess.GreetingsAndSignatures;
using TordeNia.DataAccess.MessageTemplates;

namespace TordeNia.Widget.MessagingWindow
{
	public partial class SendMessageViewModel : SendMessageViewModelBase, ISendMessageViewModel
	{
		#region Event handlers

		private void AttachmenSelector_AttachmentWindowClosed(object sender, EventArgs e)
		{
			if (MessageInputViewModel.Attachments
			                         .Where(s => s.Name == _attachmentSelector.AttachmentName)
			                         .Count() == 1)
			{
				if (MessageInputViewModel.Attachments.Where(s => s.Name == _attachmentSelector.AttachmentName).First().GetType() ==
				    typeof(SelfbookAttachment))
				{
					ClearSelfbookDetails();
					MessageInputViewModel.RemoveAttachment(_attachmentSelector.AttachmentName);
					RaiseAttachmentsChanged();
				}
			}

			IsAttachmentSelectorOpen = false;
		}

		private string GetGreetingText()
		{
			DateTime recipientDOB = DateTime.Parse(PatientDetailsViewModel.Patient.DOB);
			if (_settingsManager.UseGreeting)
			{
				if ((recipientDOB - _timeProvider.Now).TotalDays >= 504)
				{
					if (string.IsNullOrWhiteSpace(PatientDetailsViewModel.Patient.Title))
					{
						if (_greetingsAndSignatures != null && _greetingsAndSignatures.Greetings != null)
						{
							if (_greetingsAndSignatures.Greetings.Where(g => g.ItemType == GreetingAndSignaturesEnums.GreetingWithoutTitle).Count() > 0)
							{
								return _greetingsAndSignatures.Greetings.Where(g => g.ItemType == GreetingAndSignaturesEnums.GreetingWithoutTitle).First().ItemContent;
							}
						}

						return SettingsProvider.GreetingWithoutTitle;
					}
					else
					{
						if (_greetingsAndSignatures != null && _greetingsAndSignatures.Greetings != null)
						{
							if (_greetingsAndSignatures.Greetings.Where(g => g.ItemType == GreetingAndSignaturesEnums.StandardGreeting).Count() > 0)
							{
								return _greetingsAndSignatures.Greetings.Where(g => g.ItemType == GreetingAndSignaturesEnums.StandardGreeting).First().ItemContent;
							}
						}

						return SettingsProvider.Greeting;
					}
				}
				else
				{
					if (_greetingsAndSignatures != null && _greetingsAndSignatures.Greetings != null)
					{
						if (_greetingsAndSignatures.Greetings.Where(g => g.ItemType == GreetingAndSignaturesEnums.GreetingForMinor).Count() > 0)
						{
							return _greetingsAndSignatures.Greetings.Where(g => g.ItemType == GreetingAndSignaturesEnums.GreetingForMinor).First().ItemContent;
						}
					}

					return SettingsProvider.MinorGreeting;
				}
			}
			return string.Empty;
		}

		private void ResetMessageText()
		{
			string messageText = MessageText;
			messageText = messageText + Environment.NewLine;
			if (SettingsProvider.UseSignature)
			{
				if (_greetingsAndSignatures != null && _greetingsAndSignatures.Signatures != null)
				{
					if (_greetingsAndSignatures.Signatures.Where(s => s.ItemType == GreetingAndSignaturesEnums.UserSignature).Count() == 1)
					{
						messageText = messageText + Environment.NewLine + _greetingsAndSignatures.Signatures.Where(s => s.ItemType == GreetingAndSignaturesEnums.UserSignature).First().ItemContent;
					}
					else
					{
						messageText = messageText + Environment.NewLine + SettingsProvider.Name;
					}
				}
				else
				{
					messageText = messageText + Environment.NewLine + SettingsProvider.Name;
				}
			}

			MessageInputViewModel.MessageText = messageText;
		}

		private void TemplateSelectionViewModel_TemplateReset(object sender, EventArgs e)
		{
			_additionalCode = null;
			_optionalNote = null;
			MessageInputViewModel.SetMessageText(null);

			CanSendMessage = false;

			MessageInputViewModel.Attachments.Clear();
			ResetTemplateState();
			ClearSelfbookDetails();
			RaisePatientSelected();
			RaiseAttachmentsChanged();
			RaisePatientClinicalSystemChanged();
			RaisePatientHasChanged();
			MessageInputViewModel.ClearLeadingAttachments();
		}

		#endregion

		#region Properties

		private string PqTemplateId
		{
			get
			{
				var sendingTemplate = _selectedTemplate as PqTemplate;
				if (sendingTemplate != null)
				{
					var questionnareRequestId = sendingTemplate.QuestionnaireRequestId;
					return questionnareRequestId.ToString();
				}
				return null;
			}
		}

		private string TemplateId
		{
			get
			{
				var selectedTemplate = _selectedTemplate as IMessageTemplate;
				if (selectedTemplate != null)
				{
					int templateId = selectedTemplate.Id;
					return templateId.ToString();
				}
				return null;
			}
		}

		#endregion

		#region Commands

		private string GetPatientContactChannel(IPatientDetailsViewModel recipient)
		{
			switch (recipient.PatientContactChannel)
			{
				case PatientContactChannel.MobileNumber:
					return recipient.MobileTelephone;
				case PatientContactChannel.EmailAddress:
					return recipient.EmailAddress;
				case PatientContactChannel.NhsApp:
					return recipient.NhsNumber;
				default:
					return recipient.MobileTelephone;
			}
		}

		private string GetPatientContactChannelForSelfbook(IPatientDetailsViewModel recipient)
		{
			switch (recipient.PatientContactChannel)
			{
				case PatientContactChannel.MobileNumber:
					return recipient.MobileTelephone;
				case PatientContactChannel.EmailAddress:
					return recipient.EmailAddress;
				case PatientContactChannel.NhsApp:
					return recipient.PatientHome;
				default:
					return recipient.MobileTelephone;
			}
		}

		private string ProcessConditions(IMessageInputViewModel messageInputViewModel)
		{
			var nhsAdviceAttachments = messageInputViewModel.Attachments.Where(s => s.GetType() == typeof(NhsAdviceAttachment));
			if (nhsAdviceAttachments.Count() <= 0)
			{
				return string.Empty;
			}

			return string.Concat(
				"The attached document can be found in your Conditions tab for this patient on their personal dashboard, you will need to log back into MyGP if you are not now logged in",
				nhsAdviceAttachments.Select(s => ((NhsAdviceAttachment) s).Advice.ToConditionPatientUrl(_endPoints)).First());
		}

		private string ProcessSelfbook(IMessageInputViewModel messageInputViewModel)
		{
			if (messageInputViewModel.Attachments.Where(s => s.GetType() == typeof(SelfbookAttachment)).Count() <= 0)
			{
				return string.Empty;
			}

			return
				"The attached document can be found in your booking notification, you will need to sign back into MyGP if you are not now logged in";
		}

		#endregion
	}
}
