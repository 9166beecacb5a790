/*
 * Contract for choosing a message attachment: set OwningWindow, call one of the Attach methods,
 * then read AttachmentInfo or ConditionInfo when the matching event fires.
 */
namespace TordeNia.Widget.MessagingWindow
{
    using TordeNia.DataAccess.NHS;
    using System;
    using System.IO;
    using System.Windows;

    public interface IAttachmenSelector
    {
        FileInfo AttachmentInfo { get; }

        Condition ConditionInfo { get; }

        Window OwningWindow { get; set; }

        event EventHandler AttachmentChanged;

        event EventHandler NHSAdviceAttachmentChanged;

        event EventHandler AttachmentWindowClosed;

        void AttachFileFromDesktop();

        void AttachFileFromClinicalSystem();

        void AttachLinkFromNHS();
    }
}
