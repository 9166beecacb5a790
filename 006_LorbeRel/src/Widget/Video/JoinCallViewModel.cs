/*
 * Backs a join-call screen for a video session. Initialize stores the session; the join command
 * passes its practitioner URL to the video call provider, and the copy command puts its guest URL
 * on the clipboard. A copy also sets IsLinkCopied and IsCopyLinkTooltipEnabled and starts a
 * two-second timer, whose tick clears the tooltip flag and stops the timer.
 */
namespace TordeNia.Widget.Video;

using System.Timers;
using System.Windows;
using System.Windows.Input;
using Commands.Application;
using DataAccess.Video;
using TordeNia.DataAccess.Video;
using TordeNia.Widget.Common.ViewModels;

public class JoinCallViewModel : ViewModelBase, IJoinCallViewModel
{
    private readonly IVideoCallProvider _videoCallProvider;

    private bool _isLinkCopied;

    private bool _isCopyLinkBannerVisible;

    private Timer _timer;

    public JoinCallViewModel(IVideoCallProvider videoCallProvider)
    {
        _videoCallProvider = videoCallProvider;

        _timer = new Timer();
        // The interval is in milliseconds, so the tooltip flag stays set for about 2 seconds after
        // a copy.
        _timer.Interval = 2000;
        _timer.Elapsed += OnTimedEvent;

        CopyLinkCommand = new RelayCommand(ExecuteCopyLink);
        JoinCallCommand = new RelayCommand(ExecuteJoinCall);
    }

    public ICommand CopyLinkCommand { get; }

    public ICommand JoinCallCommand { get; }

    public bool IsLinkCopied
    {
        get => _isLinkCopied;
        private set
        {
            SetProperty(ref _isLinkCopied, value);
        }
    }

    public bool IsCopyLinkBannerVisible
    {
        get => _isCopyLinkBannerVisible;
        private set
        {
            SetProperty(ref _isCopyLinkBannerVisible, value);
        }
    }

    public bool IsCopyLinkTooltipEnabled { get; set; }

    public IVideoSession VideoSessionData { get; private set; }

    /// <summary>
    /// Both commands read URLs from this session, so this must run before either command executes.
    /// </summary>
    public void Initialize(IVideoSession videoSessionData)
    {
        VideoSessionData = videoSessionData;
    }

    private void ExecuteJoinCall(object? obj)
    {
        _videoCallProvider.JoinVideoCall(VideoSessionData.PractitionerUrl);
    }

    private void ExecuteCopyLink(object? obj)
    {
        Clipboard.SetText(VideoSessionData.GuestUrl);

        // IsLinkCopied raises change notification through SetProperty and is only ever set to true
        // here, while the tooltip flag is a plain property.
        IsCopyLinkTooltipEnabled = IsLinkCopied = true;
        _timer.Enabled = true;
    }

    private void OnTimedEvent(object? sender, ElapsedEventArgs e)
    {
        IsCopyLinkTooltipEnabled = false;
        // The timer would repeat every interval by default, so disabling it here makes it fire
        // once per copy.
        _timer.Enabled = false;
    }
}
