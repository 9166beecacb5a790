using System.Windows;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.ViewModels;

namespace TordeNia.Widget.Maintenance;

public class SettingsViewModel : ViewModelBase, ISettingsViewModel
{
    public SettingsViewModel(INeedHelpViewModel needHelpViewModel,
        IGeneralSettingsViewModel generalSettingsViewModel,
        IMessagingSettingsViewModel messagingSettingsViewModel,
        IToolbarPreferencesViewModel toolbarPreferencesViewModel)
    {
        NeedHelpViewModel = needHelpViewModel;
        GeneralSettingsViewModel = generalSettingsViewModel;
        MessageSettingsViewModel = messagingSettingsViewModel;
        ToolbarPreferencesViewModel = toolbarPreferencesViewModel;
        SettingsFilter = SettingsFilter.General;
    }

    public INeedHelpViewModel NeedHelpViewModel { get; }

    public IGeneralSettingsViewModel GeneralSettingsViewModel { get; }

    public IMessagingSettingsViewModel MessageSettingsViewModel { get; }

    public IToolbarPreferencesViewModel ToolbarPreferencesViewModel { get; }

    public bool IsDisabled =>
#if DISABLE_WIDGET_SETTINGS
            true;
#else
        false;
#endif

    private SettingsFilter _settingsFilter;

    public SettingsFilter SettingsFilter
    {
        get => _settingsFilter;
        set
        {
            SetProperty(ref _settingsFilter, value);
            RefreshSettings();
        }
    }

    public void CoerceChanges() => MessageSettingsViewModel.CoerceChanges();

    private void RefreshSettings()
    {
        switch (SettingsFilter)
        {
            case SettingsFilter.General:
                GeneralSettingsViewModel.PopulateCurrentSettings();
                break;
            case SettingsFilter.Messaging:
                MessageSettingsViewModel.PopulateCurrentSettings();
                break;
            case SettingsFilter.ShowHide:
                ToolbarPreferencesViewModel.PopulateCurrentSettings();
                break;
            default:
                break;
        }
    }

    public override Window OwningWindow
    {
        get => base.OwningWindow;
        set
        {
            (MessageSettingsViewModel as ViewModelBase).OwningWindow = value;
            base.OwningWindow = value;
        }
    }
}
