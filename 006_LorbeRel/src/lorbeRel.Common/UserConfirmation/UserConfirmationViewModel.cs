/*
 * Holds the texts shown by the confirmation overlay. Its two constructors choose a one-button or
 * two-button form. The Confirmed and Canceled events that UserConfirmationProvider subscribes to
 * are inherited from YesNoViewModelBase.
 */
using TordeNia.Widget.MessagingWindow;
using TordeNia.Widget.Common.ViewModels;

namespace TordeNia.Widget.Common.UserConfirmation
{
    public class UserConfirmationViewModel : YesNoViewModelBase
    {
        #region Public Constructors

        /// <summary>
        /// One-button form: NoText stays null and IsNoVisible is false.
        /// </summary>
        public UserConfirmationViewModel(string messageText, string yesText)
        {
            MessageText = messageText;
            YesText = yesText;
            IsNoVisible = false;
        }

        public UserConfirmationViewModel(string messageText, string yesText, string noText)
        {
            MessageText = messageText;
            YesText = yesText;
            NoText = noText;
            IsNoVisible = true;
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// All properties are get-only and fixed at construction.
        /// </summary>
        public string MessageText { get; }

        public string YesText { get; }
        public string NoText { get; }
        public bool IsNoVisible { get; }

        #endregion Public Properties
    }
}
