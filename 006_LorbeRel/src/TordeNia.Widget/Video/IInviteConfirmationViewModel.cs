/*
 * Contract for a video-invite confirmation: Initialize takes a session response and patient, then
 * InviteText and JoinCallViewModel are read.
 */
using System.ComponentModel;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.DataAccess.Video;
using TordeNia.Widget.Patient;

namespace TordeNia.Widget.Video;

public interface IInviteConfirmationViewModel : IViewModel, INotifyPropertyChanged
{
    public string InviteText { get; }

    public IJoinCallViewModel JoinCallViewModel { get; }

    public void Initialize(CreateVideoSessionReponse videoSessionData, PatientUpdate patient);
}
