/*
 * Contract for a template-editing view model with editable message and full text, read-only SMS
 * size limits, a settable validity flag and asynchronous initialization.
 */
using TordeNia.Widget.Common.ViewModels;
using System.ComponentModel;
using System.Threading.Tasks;

namespace TordeNia.Widget.MessageTemplates;

public interface IManageTemplatesWindowViewModel: IViewModel, INotifyPropertyChanged
{
    string MessageText { get; set; }

    string FullText { get; set; }

    int MessageSizeLimit { get; }

    int MaxSmsPages { get; }

    int SmsPageSize { get; }

    bool IsValid { get; set; }

    bool CanExecuteSaveTemplate { get; }

    Task InitializeAsync();
}
