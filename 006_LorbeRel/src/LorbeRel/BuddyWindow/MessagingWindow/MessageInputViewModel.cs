using TordeNia.Common.Enums;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.DataAccess;
using TordeNia.Widget.DocumentViewer;
using TordeNia.Widget.talnoVikApi;
using TordeNia.Widget.Manager;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Unity;

namespace TordeNia.Widget.MessagingWindow {
	public partial class MessageInputViewModel: EditableViewModelBase, IMessageInputViewModel {
		private readonly IPatientDetailsSource _patientDetailsSource;
		private readonly IBuddyState _buddyState;
		private readonly ISettingsProvider _settingsProvider;
		private readonly IEndPoints _endPoints;
		private readonly ISettingsService _settingsService;
		private readonly ITimeProvider _timeProvider;

		private SMSSettings _smsSettings;
		private EmailSettings _emailSettings;
		private string _messageText;
		private string _additionalTerm;
		private string _appendix;
		private string _inputStatus;
		private bool _hasInputError;
		private bool _messagePreviewIsOpen;
		private const string _newLine = "\r\n";

		private PatientContactChannel _patientContactChannel;

		public ObservableCollection<IAttachment> Attachments { get; set; }

		public int MessageSizeLimit => _smsSettings.MaxMessageLength;
		public int MaxSmsPages => _smsSettings.MaxMessagePages;
        public int SmsPageSize => _smsSettings.MaxMessageLength / _smsSettings.MaxMessagePages;

		public string MessageText {
			get => _messageText; 
			set {
				SetProperty(ref _messageText, value);

				TrimAppendix();
				OnPropertyChanged(nameof(MessageText));

				ValidateInput();
			}
        }

		#region AppendixText

		public string AppendixTextPreview { get; set; }

		public bool MessagePreviewIsOpen {
			get { return _messagePreviewIsOpen; }
			set { 
				SetProperty(ref _messagePreviewIsOpen, value);
				OnPropertyChanged(nameof(MessagePreviewIsOpen));
			}
		} 

		public string FullText {
			get {
				var rv = MessageText ?? string.Empty;
				if (!string.IsNullOrEmpty(Appendix)) {
					rv += _newLine + Appendix;
				}
				return rv;
			}
		}

		public string AdditionalTerm {
			get { return _additionalTerm; }
			set { SetProperty(ref _additionalTerm, value); }
		}

		public string Appendix {
			get { return _appendix; }
			set { 
				SetProperty(ref _appendix, value);

				TrimAppendix();
				OnPropertyChanged(nameof(FullText));

				ValidateInput();
			}
		}

		#endregion

		public string InputStatus {
			get => _inputStatus;
			private set => SetProperty(ref _inputStatus, value);
		}

		public bool HasInputError {
			get => _hasInputError;
			private set => SetProperty (ref _hasInputError, value);
		}

		public bool HasAttachments => Attachments.Count() > 0;

		public int TotalAttachmentCount => Attachments.Count();

		public int FileAttachmentCount => Attachments.OfType<IFileSystemAttachment>().Count();
		public int MaxFileAttachments => 4;

		public PatientContactChannel PatientContactChannel { 
			get { return _patientContactChannel; }
			set { _patientContactChannel = value; ValidateInput (); } 
		}

		public event EventHandler<Guid> DeleteAttachmentRequested;
		public event EventHandler<Guid> EditAttachmentRequested;
		public ICommand EditAttachmentCommand { get;  }
		public ICommand DeleteAttachmentCommand { get; }
		public ICommand PreviewAttachmentCommand { get; }
		public ICommand CloseMessagePreviewCommand { get; }
		public ICommand ShowMessagePreviewCommand { get; }

		#region Blocks

		//Blocks
		private readonly IEnumerable<string> ImageExtensions = new List<string> {
			"BMP",
			"GIF",
            "ICO",
            "JPEG",
            "JPG",
            "PNG",
            "TIF",
            "TIFF"
        };

		private readonly IEnumerable<string> NonPreviewableDocumentExtensions = new List<string> {
			"DOC", "DOCX", "DOCM", "DOT", "DOTX", "DOTM", //Word documents,
			"XLS","XLSX","XLSM","XLSB","XLTM","XLTX","XLSM", //Excel documents
			"PPT","PPTX","PPTM","POTX","POTM","PPSM","PPSX","PPTM","PPAM" //Powerpoint documents
		};

		private readonly IEnumerable<string> PreviewableDocumentExtensions = new List<string> {
			"PDF"
		};

		#endregion

		public void Initialize(SMSSettings smsSettings, EmailSettings emailSettings) {
			_smsSettings = smsSettings;
			_emailSettings = emailSettings;
			ValidateInput();
		}

		public void ApplyMarkup(string markup) {
			MessageText = MessageSettings.LocationSpecificLogic(this, markup);
		}

        #region user function

        private void ExecuteDeleteAttachment(object obj) {
			if (Guid.TryParse(obj.ToString(), out var id)) {
				DeleteAttachmentRequested?.Invoke(this, id);
			}
		}

		private void ExecuteEditAttachment(object obj) {
			if (Guid.TryParse(obj.ToString(), out var id)) {
				EditAttachmentRequested?.Invoke(this, id);
			}
		}

		private void ExecutePreviewAttachment(object obj) {
			if (Guid.TryParse(obj.ToString(), out var parsedId)) {
				var attachment = Attachments.Where(s => s.Id == parsedId).FirstOrDefault();

				if (attachment != null) {
					if (attachment as IFileSystemAttachment != null) {
						var file = attachment as IFileSystemAttachment;
						var extension = Path.GetExtension(file.Path).ToUpperInvariant().Substring(1); //SubString to remove the dot!!
						
						if (ImageExtensions.Contains(extension) || PreviewableDocumentExtensions.Contains(extension)) {
							var d = new DocumentViewerWindow(new DocumentViewerOptions(file.Path), file) { WindowStartupLocation = WindowStartupLocation.CenterScreen };
							d.Owner = Application.Current.MainWindow;
							var response = d.ShowDialog();
							return;
						}
						else //All other file extensions that we cannot preview go to second choice
						{
							var open = Process.Start(Path.GetFullPath(file.Path));
							return;
						}
					}
				}
			}
		}

		private void ExecuteCloseMessagePreview(object obj) {
			_settingsProvider.SetSetting(ReusableLocalSettings.MessageWindowPreviewIsOpen, false);
			MessagePreviewIsOpen = false;
		}

		private void ExecuteShowMessagePreview(object obj) {
			_settingsProvider.SetSetting(ReusableLocalSettings.MessageWindowPreviewIsOpen, true);
			MessagePreviewIsOpen = true;
		}

		#endregion

		private void ValidateInput() {
			if (FullText == null) {
				return;
			}

			AppendixTextPreview = string.Empty;
			var regex = new Regex(@"\[[^\]]+?\]");
			var expectedText = regex.Replace(FullText, _settingsProvider.ReplaceTags);

			var nhsAdviceAttachments = Attachments.Where(s => s.GetType() == typeof(NHSAdviceAttachment)).ToList();
			var selfbookAttachments = Attachments.Where(s => s.GetType() == typeof(SelfbookAttachment)).ToList();

			selfbookAttachments.ForEach(s => expectedText = expectedText + "\r\n" + _settingsProvider.OperatorIconFooter);
			selfbookAttachments.ForEach(s => AppendixTextPreview = AppendixTextPreview + "\r\n" + _settingsProvider.OperatorIconFooter + "\r\n");
			nhsAdviceAttachments.ForEach(s => expectedText = expectedText + "\r\n" + ((NHSAdviceAttachment)s).Advice.GetUrl(_endPoints));
			nhsAdviceAttachments.ForEach(s => AppendixTextPreview = AppendixTextPreview + "\r\n" + ((NHSAdviceAttachment)s).Advice.GetUrl(_endPoints) + "\r\n");

			if (Appendix != null) {
				AppendixTextPreview = AppendixTextPreview + "\r\n" + regex.Replace(Appendix, _settingsProvider.ReplaceTags);
			}

			//Provide talnoVik settings if your ViewModel was not valid on instantiation
			if (_smsSettings == null) {
				_smsSettings = _settingsService.GetSmsSettings();
			}

			if (_emailSettings == null) {
				_emailSettings = _settingsService.GetEmailSettings();
			}

			HasInputError = MessageSettings.MessageSizeInvalid(expectedText, _smsSettings, _emailSettings, HasAttachments, FileAttachmentCount, PatientContactChannel, out string statusMessage);
			OnPropertyChanged(nameof(AppendixTextPreview));
			InputStatus = statusMessage;
		}

		public void AddAttachment(IAttachment attachment) {
			Attachments.Add(attachment);
			OnPropertyChanged(nameof(HasAttachments));
			OnPropertyChanged(nameof(FileAttachmentCount));
			OnPropertyChanged(nameof(TotalAttachmentCount));
        }
		public void DeleteAttachment(Guid id) {
			var rv = Attachments.Remove(Attachments.Where(s => s.Id == id).First());
			OnPropertyChanged(nameof(HasAttachments));
			OnPropertyChanged(nameof(FileAttachmentCount));
            OnPropertyChanged(nameof(TotalAttachmentCount));
        }
		public void RequeryAttachmentCountInfo() {
			OnPropertyChanged(nameof(FileAttachmentCount));
            OnPropertyChanged(nameof(TotalAttachmentCount));
            OnPropertyChanged(nameof(HasAttachments));
        }

		private string ReplaceTags(string body) {
			if (string.IsNullOrEmpty(body)) {
				return body;
			}

			var name = string.Empty;
			if (!_patientDetailsSource.Name.Contains(',')) {
				name = _patientDetailsSource.Name;
			}
			else {
				name = _patientDetailsSource.Name.Split(new char[] { ',' })[1];
			}

			var firstName = name;

			//Non-key tags 
			var tags = new Dictionary<string, string>();
			tags.Add("[name]", _patientDetailsSource.Name);
			tags.Add("[firstname]", firstName);
			tags.Add("[dob]", _patientDetailsSource.DateOfBirth.ToPatientFormat ());
			tags.Add("[gpname]", _patientDetailsSource.GpName);
			tags.Add("[practicename]", _patientDetailsSource.PracticeName);
			tags.Add("[session]", _buddyState.SessionName);
			tags.Add("[patientno]", _patientDetailsSource.PatientNo);
			tags.Add("[datetime]", _patientDetailsSource.End.ToDateFormatDDMMYYYY());

			var surgeryPhoneNumber = _patientDetailsSource.PhoneNumber;
			DateTime date = _timeProvider.GetCurrentTime(_patientDetailsSource.CentralTimezoneId);

			//Replace the phone number tag before the other tags
			if (body.Contains("[phonenumber]")) {
				if (!String.IsNullOrEmpty(_patientDetailsSource.PhoneNumber)) {
					if (_patientDetailsSource.PhoneNumber.Contains("OUT OF HOURS NUMBER")) {
						body = body.Replace("[phonenumber]", ContactNumbers.OutOfHoursNumber);
					}
					else if (_patientDetailsSource.PhoneNumber.Contains("NHS111") || _patientDetailsSource.PhoneNumber.Contains("NHS 111")) {
						body = body.Replace("[phonenumber]", ContactNumbers.NHS111Number);
					}
					else {
						if (String.IsNullOrEmpty(_buddyState.SessionName)) {
							body = body.Replace("[phonenumber]", surgeryPhoneNumber);
						}
						else {
							if (date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday) {
								body = body.Replace("[phonenumber]", ContactNumbers.NHS111Number);
							}
							else {
								if (date.TimeOfDay < TimeSpan.FromHours(8)) {
									body = body.Replace("[phonenumber]", ContactNumbers.NHS111Number);
								}
								else {
									body = date.TimeOfDay < TimeSpan.FromHours(18) ? body.Replace("[phonenumber]", surgeryPhoneNumber) : body.Replace("[phonenumber]", ContactNumbers.OutOfHoursNumber);
								}
							}
						}
					}
				}
			}

			foreach (var item in tags) {
				body = body.Replace(item.Key, item.Value);
			}

			return body;
		}
	}
}
