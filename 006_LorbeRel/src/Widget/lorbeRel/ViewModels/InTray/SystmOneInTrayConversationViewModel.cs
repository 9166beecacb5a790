/*
 * Changes how a conversation shows a message's filing status when the practice uses SystmOne. A
 * message that is still filing shows as awaiting, with the clinician from its record update log
 * and the local time at the moment the status is set. Every other status is handled by the base
 * class. The constructor passes its dependencies on unchanged.
 */
using System;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.Common;
using TordeNia.Widget.BuddyCommon.Threading;
using TordeNia.Widget.Common.Composition;
using TordeNia.Widget.Common.Data;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.Common.UserConfirmation;
using TordeNia.Widget.DataAccess.InTray;
using TordeNia.Widget.InTray;
using TordeNia.Widget.MessagingWindow;
using TordeNia.Widget.MyGPService.Repository;
using TordeNia.Widget.Video;
using TordeNia.Widget.Views.ImageViewer;

namespace TordeNia.Widget.ViewModels.InTray
{
    /// <summary>
    /// A conversation of the in-tray when the practice works in SystmOne: a message being filed waits for SystmOne to
    /// confirm the record entry (SystmOneAttendant) before it shows as saved.
    /// </summary>
    public class SystmOneInTrayConversationViewModel : ConversationViewModel
    {
        public SystmOneInTrayConversationViewModel(
            ITimeProvider timeProvider,
            Func<IJoinCallViewModel> joinCallViewModelFactory,
            Func<ISendMessageViewModel> sendMessageViewModelFactory,
            Widget.InTray.IAssignViewModel assignViewModel,
            IInTrayOrchestrator orchestrator,
            IMessageViewModelToSourceMapperFactory sourceMapperFactory,
            IImageViewerFactory imageViewerFactory,
            ITordeNiaConnectRepository tordeNiaConnectRepository,
            IBuddyState buddyState,
            IEventAggregator eventAggregator,
            IDispatchProvider dispatchProvider,
            IUserConfirmationProvider userConfirmationProvider,
            IBuddyLoggerFactory loggerFactory)
            : base(timeProvider, joinCallViewModelFactory, sendMessageViewModelFactory, assignViewModel, orchestrator, sourceMapperFactory,
                imageViewerFactory, tordeNiaConnectRepository, buddyState, eventAggregator, dispatchProvider, userConfirmationProvider, loggerFactory)
        {
        }

        public override void SetMessageFilingStatus(ConversationMessage message)
        {
            if (message.FilingStatus == MessageFilingStatus.Filing)
            {
                // If the log, the clinician or the clinician's name is missing, the
                // null-conditional chain passes null as the name. DateTime.Now is the local time
                // when this method runs.
                ClinicalRecordStatusDetails = ClinicalRecordStatusDetails.GetAwaiting(message.PatientRecordUpdateLog?.Clinician?.ToString(), DateTime.Now);
                // Returning here stops the base logic from replacing the awaiting status with a
                // different one.
                return;
            }

            base.SetMessageFilingStatus(message);
        }
    }
}
