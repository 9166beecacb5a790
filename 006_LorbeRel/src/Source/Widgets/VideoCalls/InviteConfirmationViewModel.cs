/*
 * Backs the confirmation shown after a video call invite is sent. Initialize stores the session
 * and patient and passes the session to the join-call view model. InviteText and ConfirmationText
 * are computed on each read from those stored values, so Initialize must run first, or reading
 * InviteText fails on a null session.
 */
using System;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.DataAccess.Video;
using TordeNia.Widget.Patient;

namespace TordeNia.Widget.Video;

/// <summary>
/// Used for confirmation of the sending v/c invite.
/// </summary>
public class InviteConfirmationViewModel : ViewModelBase, IInviteConfirmationViewModel
{
    private readonly IVideoCallProvider _videoCallProvider;

    private CreateVideoSessionReponse _videoSession;
    private PatientUpdate _patient;

    public InviteConfirmationViewModel(
        IJoinCallViewModel joinCallViewModel,
        IVideoCallProvider videoCallProvider
    )
    {
        JoinCallViewModel = joinCallViewModel;
        _videoCallProvider = videoCallProvider;
    }

    public string InviteText => _videoSession.ToString();
    public string ConfirmationText =>
        $"The an invitation has been sent to {_patient}. The call will be started" +
        $" as soon as they join in.";

    public IJoinCallViewModel JoinCallViewModel { get; }

    public void Initialize(CreateVideoSessionReponse videoSession, PatientUpdate patient)
    {
        _videoSession = videoSession;
        _patient = patient;
        JoinCallViewModel.Initialize(videoSession);
    }
}

/// <summary>
/// Bundles the same session and patient pair that Initialize takes, so both can be passed along
/// with an event.
/// </summary>
public class VideoCallInviteSentEventArgs : EventArgs
{
    public VideoCallInviteSentEventArgs(CreateVideoSessionReponse videoSession, PatientUpdate patient)
    {
        VideoSession = videoSession;
        Patient = patient;
    }

    public CreateVideoSessionReponse VideoSession { get; }
    public PatientUpdate Patient { get; }
}
