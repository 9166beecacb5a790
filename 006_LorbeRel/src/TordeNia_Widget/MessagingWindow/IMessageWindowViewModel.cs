/*
 * Contract for the messaging window's view model and an asynchronous factory that builds it. The
 * view model holds patient details, SMS size limits, template lists, one optional attachment and
 * progress and information text. Its commands send, attach and remove, and its events report a
 * sent message, a request to show the proceed window and a refresh. It is IDisposable, so whoever
 * holds an instance should dispose it after use.
 */
using TordeNia.Widget.ClinicalSystems;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.talnoVikApi;
using TordeNia.Widget.MessageTemplates;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TordeNia.Widget.MessagingWindow;

public interface IMessageWindowViewModelFactory
{
    Task<IMessageWindowViewModel> GetMessageWindowViewModelAsync();
}

public interface IMessageWindowViewModel: IViewModel, INoPatientViewModel, INotifyPropertyChanged, IDisposable
{
    string PatientName { get; set; }

    string MobilePhoneNumber { get; }

    string PatientNhsNumber { get; set; }

    string MyGPNumber { get; set; }

    int MessageSizeLimit { get; set; }

    int MaxSmsPages { get; set; }

    int SmsPageSize { get; set; }

    string PracticeNameCode { get; set; }

    /// <summary>
    /// Nullable, so an implementation can hold a third state apart from consent given (true) or
    /// refused (false).
    /// </summary>
    bool? SmsConsent { get; set; }

    string SmsConsentText { get; set; }

    string MessageTextIndicator { get; set; }

    string MessageText { get; set; }

    string AttachmentFileName { get; }

    List<TemplateCategory> MessageTemplateCategories { get; set; }

    List<ListTemplate> MessageTemplates { get; set; }

    string ProgressMessage { get; set; }

    string InformationMessage { get; set; }

    string WindowTitle { get; set; }

    IClinicalSystemAdapter TargetApplication { get; }

    bool IsPatientAllowedToReply { get; set; }

    bool IsInputValid { get; }

    bool IsPatientChangeBlocked { get; }

    bool HasAttachment { get; }

    bool IsProceedWindowVisible { get; set; }

    bool IsDraftStarted { get; set; }

    bool IsValidMessage(string message);

    /// <summary>
    /// Returns whether the number is valid and passes back a possibly changed form of it through
    /// updateMobileNumber.
    /// </summary>
    bool IsValidPhoneNumber(string mobileNumber, out string updateMobileNumber);

    void SetIndicator(int numberOfChars, int messageLength, int maxMessageLength);

    #region Commands

    ICommand SendMessageCommand { get; }

    ICommand AttachFileFromDesktopCommand { get; }

    ICommand RemoveAttachmentCommand { get; }

    #endregion Commands

    #region Events

    event EventHandler MessageSent;

    event EventHandler<EventArgs> ShowProceedWindow;

    event EventHandler<EventArgs> MessageWindowRefreshed;

    #endregion Events

    /// <summary>
    /// Sets the three SMS limit properties from one settings object instead of each setter
    /// separately.
    /// </summary>
    void InitializeSmsSettings(SMSSettings smsSettings);

    /// <summary>
    /// AttachmentFileName and HasAttachment have no setters here, so callers change the attachment
    /// through this method or RemoveAttachmentCommand.
    /// </summary>
    void UpdateAttachmentInfo(FileInfo fileInfo);

    void UpdateIsDraft();
}
