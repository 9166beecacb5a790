/*
 * Holds the text, appendix and attachments of a message being written, and checks them against the
 * SMS and email limits. Each change to the text, appendix, attachments or contact channel calls
 * ValidateInput. ValidateInput fills the patient and practice tags, adds the link text of advice
 * and self-booking attachments, and passes the result to MessageValidationHelper. The result is
 * written to HasInputError and InputStatus, and a preview of everything sent after the typed text
 * goes to AppendixTextPreview. Initialize must supply the SMS and email settings before validation
 * runs or the size properties can be read.
 */
using TordeNia.Common.Enums;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.DataAccess;
using TordeNia.Widget.DocumentViewer;
using TordeNia.Widget.ViewModels.DocumentViewer;
using TordeNia.Widget.talnoVikApi;
using TordeNia.Widget.Manager;
using TordeNia.Widget.Patient;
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

		/// <summary>
		/// Null until Initialize sets it, so MessageSizeLimit, MaxSmsPages and SmsPageSize throw
		/// before then.
		/// </summary>
		private SMSSettings _smsSettings;
		private EmailSettings _emailSettings;
		private string _messageText;
		private string _additionalTerm;
		private string _appendix;
		private string _inputStatus;
		private bool _hasInputError;
		private bool _messagePreviewIsOpen;
		/// <summary>
		/// Used both to join the appendix to the text and to replace line-break markup from
		/// templates.
		/// </summary>
		private const string _newLine = "\r\n";

		private PatientContactChannel _patientContactChannel;

		/// <summary>
		/// The list has a public setter and no change handler, so replacing or editing it directly
		/// does not revalidate; AddAttachment and DeleteAttachment do.
		/// </summary>
		public ObservableCollection<IAttachment> Attachments { get; set; }

		public MessageInputViewModel(IPatientDetailsSource patientDetailsSource, IBuddyState buddyState, ISettingsProvider settingsProvider,
			ISettingsService settingsService, ITimeProvider timeProvider, IEndPoints endPoints) {
			_patientDetailsSource = patientDetailsSource;
			_buddyState = buddyState;
			_settingsProvider = settingsProvider;
			_settingsService = settingsService;
			_timeProvider = timeProvider;
			_endPoints = endPoints;
			Attachments = new ObservableCollection<IAttachment>();
			_messagePreviewIsOpen = settingsProvider.ShowMessagePreview;
			EditAttachmentCommand = new Commands.Application.RelayCommand(ExecuteEditAttachment);
			DeleteAttachmentCommand = new Commands.Application.RelayCommand(ExecuteDeleteAttachment);
			PreviewAttachmentCommand = new Commands.Application.RelayCommand(ExecutePreviewAttachment);
			CloseMessagePreviewCommand = new Commands.Application.RelayCommand(ExecuteCloseMessagePreview);
			ShowMessagePreviewCommand = new Commands.Application.RelayCommand(ExecuteShowMessagePreview);
		}

		public int MessageSizeLimit => _smsSettings.CharLimit;
		public int MaxSmsPages => _smsSettings.PartLimit;
        /// <summary>
        /// Integer division of the total character limit by the number of parts, e.g. 480
        /// characters over 3 parts gives 160 per part.
        /// </summary>
        public int SmsPageSize => _smsSettings.CharLimit / _smsSettings.PartLimit;

		public string MessageText {
			get => _messageText; 
			set {
				SetProperty(ref _messageText, value);

				// SetProperty has already stored the value, and TrimAppendix may then shorten the
				// field directly, so MessageText is raised again for bindings to pick up the
				// trimmed text.
				TrimAppendix();
				OnPropertyChanged(nameof(MessageText));

				ValidateInput();
			}
        }

		#region AppendixText

		/// <summary>
		/// Rebuilt by ValidateInput from the attachment links and the tag-filled appendix, with no
		/// notification of its own from this setter.
		/// </summary>
		public string AppendixTextPreview { get; set; }

		public bool MessagePreviewIsOpen {
			get { return _messagePreviewIsOpen; }
			set { 
				SetProperty(ref _messagePreviewIsOpen, value);
				OnPropertyChanged(nameof(MessagePreviewIsOpen));
			}
		} 

		/// <summary>
		/// Never null: a null MessageText becomes empty, and the appendix is joined with one CRLF
		/// only when it is non-empty, e.g. "Hi" and "Bye" give "Hi\r\nBye".
		/// </summary>
		public string FullText {
			get {
				var rv = MessageText ?? string.Empty;
				if (!string.IsNullOrEmpty(Appendix)) {
					rv += _newLine + Appendix;
				}
				return rv;
			}
		}

		public bool CanAddDefaultTemplate { get; set; }

		public string AdditionalTerm {
			get { return _additionalTerm; }
			set { SetProperty(ref _additionalTerm, value); }
		}

		public string Appendix {
			get { return _appendix; }
			set { 
				SetProperty(ref _appendix, value);

				// The appendix is trimmed from the end of the current text too, so a text that
				// already ended with the new appendix does not carry it twice.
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

		/// <summary>
		/// Only file system attachments count against MaxFileAttachments; advice and self-booking
		/// links do not.
		/// </summary>
		public int FileAttachmentCount => Attachments.OfType<IFileSystemAttachment>().Count();
		public int MaxFileAttachments => 4;

		public PatientContactChannel PatientContactChannel { 
			get { return _patientContactChannel; }
			// Revalidates because the channel decides which limits MessageValidationHelper
			// applies.
			set { _patientContactChannel = value; ValidateInput (); } 
		}

		/// <summary>
		/// Both events carry the Guid parsed from the command parameter; this class only raises
		/// them and leaves the removal or editing to the handler.
		/// </summary>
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

		/// <summary>
		/// Runs validation once the settings are in place, since ValidateInput skips the check
		/// while either setting is null.
		/// </summary>
		public void Initialize(SMSSettings smsSettings, EmailSettings emailSettings) {
			_smsSettings = smsSettings;
			_emailSettings = emailSettings;
			ValidateInput();
		}

		/// <summary>
		/// Setting MessageText also trims the appendix and revalidates, so a template passes
		/// through the same path as typed text.
		/// </summary>
		public void ApplyMarkup(string markup) {
			MessageText = MarkupToText(markup);
		}

        #region user function

        private void ExecuteDeleteAttachment(object obj) {
			// The command parameter is parsed from its string form; a parameter that is not a Guid
			// is silently ignored.
			if (Guid.TryParse(obj.ToString(), out var id)) {
				DeleteAttachmentRequested?.Invoke(this, id);
			}
		}

		private void ExecuteEditAttachment(object obj) {
			if (Guid.TryParse(obj.ToString(), out var id)) {
				EditAttachmentRequested?.Invoke(this, id);
			}
		}

		/// <summary>
		/// Only file system attachments open, and only if their Guid is in Attachments. Images and
		/// PDFs open in a modal viewer owned by the main window. Any other extension is passed to
		/// Process.Start.
		/// </summary>
		private void ExecutePreviewAttachment(object obj) {
			if (Guid.TryParse(obj.ToString(), out var parsedId)) {
				var attachment = Attachments.Where(s => s.Id == parsedId).FirstOrDefault();

				if (attachment != null) {
					if (attachment as IFileSystemAttachment != null) {
						var file = attachment as IFileSystemAttachment;
						// "report.pdf" gives ".pdf", then ".PDF", then "PDF".
						var extension = Path.GetExtension(file.AttachmentInfo.FullName).ToUpperInvariant().TrimStart('.'); //TrimStart to remove the dot!!
						
						if (ImageExtensions.Contains(extension) || PreviewableDocumentExtensions.Contains(extension)) {
							var d = new DocumentViewerWindow(new DocumentViewerViewModel(file.AttachmentInfo.FullName, true)) { WindowStartupLocation = WindowStartupLocation.CenterScreen };
							d.Owner = Application.Current.MainWindow;
							var response = d.ShowDialog();
							return;
						}
						else //All other file extensions that we cannot preview go to second choice
						{
							var open = Process.Start(Path.GetFullPath(file.AttachmentInfo.FullName));
							return;
						}
					}
				}
			}
		}

		private void ExecuteCloseMessagePreview(object obj) {
			// The choice is saved in the settings, so the constructor restores it for the next
			// message window.
			_settingsProvider.ShowMessagePreview = false;
			MessagePreviewIsOpen = false;
		}

		private void ExecuteShowMessagePreview(object obj) {
			_settingsProvider.ShowMessagePreview = true;
			MessagePreviewIsOpen = true;
		}

		#endregion

		private void ValidateInput() {
			if (FullText == null) {
				return;
			}

			AppendixTextPreview = string.Empty;
			// The expected text is the one checked against the limits: the tag-filled text plus
			// each link added at sending.
			var regex = new Regex(@"\[[^\]]+?\]");
			var expectedText = ReplaceTags(FullText);

			// Exact type comparison, so only instances of these two types themselves are counted,
			// not subclasses.
			var nhsAdviceAttachments = Attachments.Where(s => s.GetType() == typeof(NHSAdviceAttachment)).ToList();
			var selfbookAttachments = Attachments.Where(s => s.GetType() == typeof(SelfbookAttachment)).ToList();

			// One CRLF and the example self-booking URL are added per self-booking attachment,
			// standing in for the real link's length.
			selfbookAttachments.ForEach(s => expectedText = expectedText + "\r\n" + _settingsProvider.SelfbookUrlExample);
			selfbookAttachments.ForEach(s => AppendixTextPreview = AppendixTextPreview + "\r\n" + _settingsProvider.SelfbookUrlExample + "\r\n");
			// Each advice attachment adds the advice text and its URL. The leading CRLF is left
			// out when there is no typed text or appendix.
			nhsAdviceAttachments.ForEach(s => expectedText = expectedText + (string.IsNullOrEmpty(FullText) ? string.Empty : "\r\n") + SendMessageViewModel.NhsAdviceText + "\r\n" + ((NHSAdviceAttachment)s).ConditionInfo.FormattedUrl(_endPoints));
			nhsAdviceAttachments.ForEach(s => AppendixTextPreview = AppendixTextPreview + "\r\n" + ((NHSAdviceAttachment)s).ConditionInfo.FormattedUrl(_endPoints) + "\r\n");

			if (Appendix != null) {
				AppendixTextPreview = AppendixTextPreview + "\r\n" + ReplaceTags(Appendix);
			}

			//The talnoVik settings come with Initialize
			if (_smsSettings == null || _emailSettings == null) {
				return;
			}

			// The file attachment count is checked against the fixed maximum of 4; HasInputError
			// is the negated result of Validate.
			HasInputError = !MessageValidationHelper.Validate(expectedText, _smsSettings, _emailSettings, FileAttachmentCount, MaxFileAttachments, PatientContactChannel, out string statusMessage);
			OnPropertyChanged(nameof(AppendixTextPreview));
			InputStatus = statusMessage;
		}

		/// <summary>
		/// The counts feed validation, so each add or delete raises them and revalidates.
		/// </summary>
		public void AddAttachment(IAttachment attachment) {
			Attachments.Add(attachment);
			OnPropertyChanged(nameof(HasAttachments));
			OnPropertyChanged(nameof(FileAttachmentCount));
			OnPropertyChanged(nameof(TotalAttachmentCount));
			ValidateInput();
        }
		public void DeleteAttachment(Guid id) {
			// First throws when no attachment has the given id.
			Attachments.Remove(Attachments.Where(s => s.Id == id).First());
			OnPropertyChanged(nameof(HasAttachments));
			OnPropertyChanged(nameof(FileAttachmentCount));
            OnPropertyChanged(nameof(TotalAttachmentCount));
			ValidateInput();
        }
		/// <summary>
		/// Raises the three count properties only, without revalidating.
		/// </summary>
		public void RequeryAttachmentCountInfo() {
			OnPropertyChanged(nameof(FileAttachmentCount));
            OnPropertyChanged(nameof(TotalAttachmentCount));
            OnPropertyChanged(nameof(HasAttachments));
        }

		private string ReplaceTags(string body) {
			// Null or empty text is returned unchanged, with no tag work.
			if (string.IsNullOrEmpty(body)) {
				return body;
			}

			var patient = _patientDetailsSource.SelectedPatientUpdate ?? PatientUpdate.Empty;
			var name = string.Empty;
			// Without a comma the stored first name is used, or the full name if there is none.
			// With one, the part after the first comma is used untrimmed, so "SMITH, John" gives "
			// John".
			if (!patient.FullName.Contains(',')) {
				name = patient.FirstName ?? patient.FullName;
			}
			else {
				name = patient.FullName.Split(new char[] { ',' })[1];
			}

			var firstName = name;

			//Non-key tags 
			var tags = new Dictionary<string, string>();
			tags.Add("[name]", patient.FullName);
			tags.Add("[firstname]", firstName);
			tags.Add("[dob]", patient.DateOfBirth);
			tags.Add("[gpname]", patient.AllocatedGpName);
			tags.Add("[practicename]", PracticeName);
			tags.Add("[session]", SessionName);
			tags.Add("[patientno]", patient.PatientNumber);
			// Only the date is filled in, as two-digit day, two-digit month and four-digit year,
			// with no time.
			tags.Add("[datetime]", _timeProvider.Now.ToString("dd/MM/yyyy"));

			var surgeryPhoneNumber = SurgeryPhoneNumber;
			DateTime date = _timeProvider.Now;

			//Replace the phone number tag before the other tags
			if (body.Contains("[phonenumber]")) {
				// With no surgery number set, the [phonenumber] tag is left in the text as typed.
				if (!String.IsNullOrEmpty(surgeryPhoneNumber)) {
					if (surgeryPhoneNumber.Contains("OUT OF HOURS NUMBER")) {
						body = body.Replace("[phonenumber]", ContactNumbers.OutOfHoursNumber);
					}
					else if (surgeryPhoneNumber.Contains("NHS111") || surgeryPhoneNumber.Contains("NHS 111")) {
						body = body.Replace("[phonenumber]", ContactNumbers.NHS111Number);
					}
					else {
						// Without a session the surgery number always goes in. With one, the
						// current time decides: at weekends and before 08:00 the NHS 111 number
						// goes in. From 08:00 to 17:59 the surgery number goes in, and from 18:00
						// the out-of-hours number. For example, a Monday at 17:59 gives the
						// surgery number and at 18:00 the out-of-hours number.
						if (String.IsNullOrEmpty(SessionName)) {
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

			// Each occurrence of every tag is replaced; tags not in the dictionary stay in the
			// text.
			foreach (var item in tags) {
				body = body.Replace(item.Key, item.Value);
			}

			return body;
		}

		/// <summary>
		/// The practice's name, its telephone number and the session, as the messaging window knows them, for the message's tags.
		/// </summary>
		public string PracticeName { get; set; }
		/// <summary>
		/// Its content decides the [phonenumber] value: text containing "OUT OF HOURS NUMBER" or
		/// "NHS111" maps to the shared contact numbers instead of itself.
		/// </summary>
		public string SurgeryPhoneNumber { get; set; }
		public string SessionName { get; set; }

		/// <summary>
		/// Keeps the appendix out of the message text: a text that ends with it (a reply or a template) loses it,
		/// as FullText adds it once.
		/// </summary>
		private void TrimAppendix() {
			if (!string.IsNullOrEmpty(_appendix) && _messageText != null && _messageText.EndsWith(_appendix)) {
				// The field is changed without notification. For example, "Thanks\r\n\r\nRegards"
				// with the appendix "Regards" becomes "Thanks", with the trailing line breaks
				// trimmed.
				_messageText = _messageText.Substring(0, _messageText.Length - _appendix.Length).TrimEnd();
			}
		}

		/// <summary>
		/// The text of a template's body: line breaks and paragraphs become new lines, other markup goes.
		/// </summary>
		private static string MarkupToText(string markup) {
			if (string.IsNullOrEmpty(markup)) {
				return markup;
			}
			// "<br>", "<br/>", "<br />" and "</p>", in any letter case, each become CRLF.
			var text = Regex.Replace(markup, @"<br\s*/?>|</p>", _newLine, RegexOptions.IgnoreCase);
			// Any remaining tag, such as "<p>" or "<b>", is dropped with its attributes.
			text = Regex.Replace(text, "<[^>]+>", string.Empty);
			// Entities are decoded after the tags are gone and the ends trimmed, so "<p>A &amp;
			// B</p>" gives "A & B" without the trailing CRLF.
			return HtmlAgilityPack.HtmlEntity.DeEntitize(text).Trim();
		}
	}
}
