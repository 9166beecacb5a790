/*
 * View model for a window that sends a message to the repository for an AI rewrite and shows the
 * original and rewritten texts side by side. Callers set PatientContactChannel and SourceText,
 * then call InitAsync. It loads the SMS and email settings, builds the source hint, requests the
 * rewrite, and fills RewrittenText, its hint and HintColour. It sets AreResultsAvailable only at
 * the very end, and any exception on the way sets HasError instead. SourceText and SourceTextHint
 * are plain auto-properties, while the others go through SetProperty.
 */
using TordeNia.Common.Enums;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.DataAccess.Messaging;
using TordeNia.Widget.Manager;
using System;
using System.Windows.Media;
using Unity;

namespace TordeNia.Widget.MessagingWindow
{
    /// <inheritdoc/>
    public class ImproveWithAIWindowModel : ViewModelBase, IImproveWithAIWindowModel
    {
        /// <summary>
        /// Stays false until InitAsync has filled in the rewritten text and both hints.
        /// </summary>
        private bool _areResultsAvailable = false;
        private bool _hasError;
        private string _rewrittenTextHint;
        private string _rewrittenText;
        /// <summary>
        /// Used only for the rewrite request, while the settings service supplies the SMS and email
        /// settings passed to MessageValidationHelper.
        /// </summary>
        private readonly IMessagingRepository _messagingRepository;
        private readonly ISettingsService _settingsService;
        private Brush _hintColour;

        #region Ctor

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="messagingRepository"></param>
        /// <param name="settingsService"></param>
        public ImproveWithAIWindowModel(IMessagingRepository messagingRepository, ISettingsService settingsService)
        {
            _messagingRepository = messagingRepository;
            _settingsService = settingsService;
        }

        #endregion
        /// <summary>
        /// Gets or sets the patient contact channel.
        /// </summary>
        public PatientContactChannel PatientContactChannel { get; set; }

        /// <summary>
        /// Gets or sets the source text.
        /// </summary>
        public string SourceText { get; set; }

        /// <summary>
        /// Gets or sets hint shown with the source text.
        /// </summary>
        public string SourceTextHint { get; set; }

        /// <summary>
        /// Gets or sets the rewritted text.
        /// </summary>
        public string RewrittenText
        {
            get
            {
                return _rewrittenText;
            }
            set
            {
                SetProperty(ref _rewrittenText, value);
            }
        }

        /// <summary>
        /// Gets or sets hint shown with the rewritten text.
        /// </summary>
        public string RewrittenTextHint
        {
            get
            {
                return _rewrittenTextHint;
            }
            set
            {
                SetProperty(ref _rewrittenTextHint, value);
            }
        }

        /// <summary>
        /// Gets or sets hint colour.
        /// </summary>
        public Brush HintColour
        {
            get
            {
                return _hintColour;
            }
            set
            {
                SetProperty(ref _hintColour, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether results are available.
        /// </summary>
        public bool AreResultsAvailable { get { return _areResultsAvailable; } set { SetProperty(ref _areResultsAvailable, value); } }

        /// <summary>
        /// Gets or sets a value indicating whether has error.
        /// </summary>
        public bool HasError { get { return _hasError; } set { SetProperty(ref _hasError, value); } }

        /// <summary>
        /// Init async.
        /// </summary>
        public async void InitAsync()
        {
            // Because the method is async void, no caller can catch its exceptions, so every step
            // sits inside this try. A null SourceText, for example, throws at its Length below and
            // ends up as HasError.
            try
            {
                var smsSettings = await _settingsService.GetSmsSettingsAsync();
                var emailSettings = await _settingsService.GetEmailSettingsAsync();

                var sourceCharactersLeftText = MessageValidationHelper.GetMessageParts(SourceText, smsSettings, emailSettings, PatientContactChannel);
                // Only SMS hints put the message-parts text from GetMessageParts above the
                // character count. Other channels show just the count.
                if (PatientContactChannel == PatientContactChannel.SMS)
                {
                    SourceTextHint = string.Format("{1}\n\nInput Text ({0} chars)", SourceText.Length, sourceCharactersLeftText);
                }
                else
                {
                    SourceTextHint = string.Format("Input Text ({0} chars)", SourceText.Length);
                }

                // The rewrite comes back as ShortenedMessage, which feeds the parts text,
                // RewrittenText and the length comparison below.
                var improveMessageWithAIResponse = await _messagingRepository.ImproveMessageWithAI(new ImproveMessageWithAIRequest
                {
                    OriginalMessage = SourceText
                });

                var charactersLeftText = MessageValidationHelper.GetMessageParts(improveMessageWithAIResponse.ShortenedMessage, smsSettings, emailSettings, PatientContactChannel);
                RewrittenText = improveMessageWithAIResponse.ShortenedMessage;

                // Worked example: a 120-char source rewritten to 95 chars gives " -(25)" in green.
                // Rewritten to 130 chars, it gives " (+10)" in red.
                var sourceTextCharsLen = SourceText.Length;
                var improvedTextCharsLen = improveMessageWithAIResponse.ShortenedMessage.Length;
                var updateCharsText = string.Empty;
                if (improvedTextCharsLen > sourceTextCharsLen)
                {
                    updateCharsText = string.Format(" (+{0})", improvedTextCharsLen - sourceTextCharsLen);
                    HintColour = new SolidColorBrush(Colors.Red);
                }
                else if (improvedTextCharsLen < sourceTextCharsLen)
                {
                    updateCharsText = string.Format(" -({0})", sourceTextCharsLen - improvedTextCharsLen);
                    HintColour = new SolidColorBrush(Colors.Green);
                }
                else if (sourceTextCharsLen == improvedTextCharsLen)
                {
                    updateCharsText = string.Format("No changes made");
                    HintColour = new SolidColorBrush(Colors.Black);
                }

                if (PatientContactChannel == PatientContactChannel.SMS)
                {
                    // For SMS, argument {2} (the parts text) comes first, then a blank line, then
                    // the length and the change text.
                    RewrittenTextHint = string.Format("{2}\n\nImproved Text ({0} chars {1})", improveMessageWithAIResponse.ShortenedMessage.Length, updateCharsText, charactersLeftText);
                }
                else
                {
                    RewrittenTextHint = string.Format("Improved Text ({0} chars {1})", improveMessageWithAIResponse.ShortenedMessage.Length, updateCharsText);
                }

                // Set last, so a view bound to it only shows results once the text, both hints and
                // the colour are in place.
                AreResultsAvailable = true;
            }
            catch (Exception)
            {
                // Whatever was set before the failure, such as SourceTextHint, keeps its value,
                // and AreResultsAvailable stays false.
                HasError = true;
            }
        }
    }
}
