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

		/// <summary>
		/// Only a Selfbook attachment whose id occurs exactly once is removed when the selector
		/// closes. Other attachment types are left in place, but the selector is always marked
		/// closed.
		/// </summary>
		private void AttachmenSelector_AttachmentWindowClosed(object sender, EventArgs e)
		{
			if (MessageInputViewModel.Attachments
			                         .Where(s => s.Id == _attachmentSelector.AttachmentId)
			                         .Count() == 1)
			{
				// The type must match exactly, so a subclass of SelfbookAttachment is not removed
				// here.
				if (MessageInputViewModel.Attachments.Where(s => s.Id == _attachmentSelector.AttachmentId).First().GetType() ==
				    typeof(SelfbookAttachment))
				{
					ClearSelfbookDetails();
					MessageInputViewModel.DeleteAttachment(_attachmentSelector.AttachmentId);
					RaiseAttachmentsChanged();
				}
			}

			IsAttachmentSelectorOpen = false;
		}

		private string GetGreetingText()
		{
			// This parses the date of birth even when greetings are disabled, so an unparseable
			// value throws either way.
			DateTime recipientDOB = DateTime.Parse(PatientDetailsSource.SelectedPatientUpdate.DateOfBirth);
			if (_settingsManager.IsMessageGreetingsEnabled)
			{
				// The recipient counts as an adult from the 18th birthday onward, measured against
				// _timeProvider.Now.
				if (recipientDOB.AddYears(18) <= _timeProvider.Now)
				{
					if (string.IsNullOrWhiteSpace(PatientDetailsSource.SelectedPatientUpdate.Title))
					{
						if (_greetingsAndSignatures != null && _greetingsAndSignatures.Greetings != null)
						{
							// The first matching greeting wins. If none matches, the text from
							// SettingsProvider is used.
							if (_greetingsAndSignatures.Greetings.Where(g => g.ItemType == GreetingAndSignaturesEnums.GreetingWithoutTitle).Count() > 0)
							{
								return _greetingsAndSignatures.Greetings.Where(g => g.ItemType == GreetingAndSignaturesEnums.GreetingWithoutTitle).First().ItemContent;
							}
						}

						return SettingsProvider.MessageGreetingsTextWithoutTitle;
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

						return SettingsProvider.MessageGreetingsText;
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

					return SettingsProvider.MessageGreetingsTextForMinor;
				}
			}
			// With greetings disabled, no greeting is added.
			return string.Empty;
		}

		private void ResetMessageText()
		{
			string messageText = MessageInputViewModel.MessageText ?? string.Empty;
			// This newline plus the one before the signature leaves a blank line between the body
			// and the signature.
			messageText = messageText + Environment.NewLine;
			if (SettingsProvider.IsUserSignatureEnabled)
			{
				if (_greetingsAndSignatures != null && _greetingsAndSignatures.Signatures != null)
				{
					// A stored user signature is used only when exactly one exists. Zero or
					// several fall back to SettingsProvider.UserSignatureText.
					if (_greetingsAndSignatures.Signatures.Where(s => s.ItemType == GreetingAndSignaturesEnums.UserSignature).Count() == 1)
					{
						messageText = messageText + Environment.NewLine + _greetingsAndSignatures.Signatures.Where(s => s.ItemType == GreetingAndSignaturesEnums.UserSignature).First().ItemContent;
					}
					else
					{
						messageText = messageText + Environment.NewLine + SettingsProvider.UserSignatureText;
					}
				}
				else
				{
					messageText = messageText + Environment.NewLine + SettingsProvider.UserSignatureText;
				}
			}

			MessageInputViewModel.MessageText = messageText;
		}

		private void TemplateSelectionViewModel_TemplateReset(object sender, EventArgs e)
		{
			_additionalCode = null;
			_optionalNote = null;
			MessageInputViewModel.MessageText = null;

			CanSendMessage = false;

			// Attachments are cleared before the change events are raised, so listeners see the
			// emptied list.
			MessageInputViewModel.Attachments.Clear();
			ResetTemplateState();
			ClearSelfbookDetails();
			RaisePatientSelected();
			RaiseAttachmentsChanged();
			RaisePatientClinicalSystemChanged();
			RaisePatientHasChanged();
			MessageInputViewModel.RequeryAttachmentCountInfo();
		}

		#endregion

		#region Properties

		private string PqTemplateId
		{
			get
			{
				// This is null unless the selected template is a PqTemplate.
				var sendingTemplate = _selectedTemplate as PqTemplate;
				if (sendingTemplate != null)
				{
					var questionnareRequestId = sendingTemplate.id;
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
					int templateId = selectedTemplate.id;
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
				case PatientContactChannel.SMS:
					return recipient.PatientContactDetails;
				case PatientContactChannel.Email:
					return recipient.PatientContactDetails;
				// The NHS App channel is addressed by patient id rather than by contact details.
				case PatientContactChannel.NHSApp:
					return recipient.PatientId;
				default:
					return recipient.PatientContactDetails;
			}
		}

		private string GetPatientContactChannelForSelfbook(IPatientDetailsViewModel recipient)
		{
			switch (recipient.PatientContactChannel)
			{
				case PatientContactChannel.SMS:
					return recipient.PatientContactDetails;
				case PatientContactChannel.Email:
					return recipient.PatientContactDetails;
				case PatientContactChannel.NHSApp:
					return recipient.PatientId;
				default:
					return recipient.PatientContactDetails;
			}
		}

		internal const string NhsAdviceText = "The attached document can be found in your Conditions tab for this patient on their personal dashboard, you will need to log back into MyGP if you are not now logged in";

		private string ProcessConditions(IMessageInputViewModel messageInputViewModel)
		{
			// Only an exact NHSAdviceAttachment type counts, and only the first one's URL is
			// appended.
			var nhsAdviceAttachments = messageInputViewModel.Attachments.Where(s => s.GetType() == typeof(NHSAdviceAttachment));
			if (nhsAdviceAttachments.Count() <= 0)
			{
				return string.Empty;
			}

			// The leading newline is added only when FullText is non-empty, so an empty body does
			// not start with a blank line.
			return string.Concat(
				string.IsNullOrEmpty(messageInputViewModel.FullText) ? string.Empty : Environment.NewLine,
				NhsAdviceText,
				Environment.NewLine,
				nhsAdviceAttachments.Select(s => ((NHSAdviceAttachment) s).ConditionInfo.FormattedUrl(_endPoints)).First());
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
