/*
 * Contract for an asynchronously initialised template selection view model. It exposes templates
 * and list items, and raises events for a chosen IMessageTemplate, a reset, item changes, and
 * showing or hiding the PQ preview. PrePopulateTemplate selects a template by integer id, and
 * OwningWindow is settable.
 */
using TordeNia.DataAccess.MessageTemplates;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TordeNia.Widget.MessagingWindow
{
    public interface ITemplateSelectionViewModel
    {
        Task InitializeAsync();
        IEnumerable<TemplateViewModel> Templates { get;}
        IEnumerable<ITemplateListItemViewModel> Items { get; }
        void Reset();
        event EventHandler<IMessageTemplate> TemplateChanged;
        event EventHandler TemplateReset;
        event EventHandler ItemsChanged;
        event EventHandler HidePQPreview;
        event EventHandler ShowPQPreview;
        System.Windows.Window OwningWindow { get; set; }
        void PrePopulateTemplate(int id);
    }
}
