/*
 * Contract for a notifying template list view model with settable items and a read-only selected
 * template. It raises events when the selection changes, when a category's expanded state changes,
 * and to show or hide the PQ preview. HasTeamTemplateAccess is settable.
 */
using TordeNia.Widget.Common.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace TordeNia.Widget.MessageTemplates
{
    public interface ITemplateListViewModel : IViewModel, INotifyPropertyChanged
    {
        IEnumerable<IMessageTemplateListItemViewModel> Items { get; set; }
        MessageTemplateViewModel SelectedTemplate { get; }

        event EventHandler<MessageTemplateViewModel> MessageTemplateSelectionChanged;
        event EventHandler<MessageCategoryViewModel> TemplateCategoryExpandedChanged;
        event EventHandler HidePQPreview;
        event EventHandler ShowPQPreview;
        bool HasTeamTemplateAccess { get; set; }
    }
}
