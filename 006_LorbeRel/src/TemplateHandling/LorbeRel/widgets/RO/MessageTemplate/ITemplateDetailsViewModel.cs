/*
 * Contract for the editable view model behind template details, which shows one template, creates
 * new ones and signals selection and load changes. RefreshTemplateDetails is awaitable and takes
 * the template, the available categories, a category id and a TemplateFilter. CreateTemplate takes
 * only the categories and the filter. ConfirmCancelTemplateCreationAsync returns a bool task that
 * callers can await before abandoning a new template. Tag insertion, deselection,
 * selection-changing and load-state changes are raised as events, and the load-state event carries
 * a bool.
 */
using TordeNia.Widget.Common.ViewModels;
using TordeNia.DataAccess.MessageTemplates;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Threading.Tasks;

namespace TordeNia.Widget.MessageTemplates
{
    public interface ITemplateDetailsViewModel : IEditableViewModel, IViewModel, INotifyPropertyChanged
    {
        bool IsNoTemplateSelected { get; set; }
        bool IsCreateNewTemplate { get; set; }
        bool IsPQTemplate { get; set; }

        Task RefreshTemplateDetails(IMessageTemplate template, IEnumerable<MessageCategoryViewModel> categories, int categoryId,TemplateFilter templateFilter);
        event EventHandler<EventArgs> DeselectTemplate;

        bool IsTemplateDetailsChanged { get; }

        void CreateTemplate(IEnumerable<MessageCategoryViewModel> categories, TemplateFilter templateFilter);
        
        void InitialiseTemplates(IEnumerable<Template> templates);

        Task<bool> ConfirmCancelTemplateCreationAsync();

        event EventHandler<InsertTagEventArgs> InsertTagSelected;

        IAdditionalCodeViewModel AdditionalCodeViewModel { get; }

        event EventHandler<EventArgs> TemplateSelectionChanging;

        bool IsTemplateEditable { get; }

        bool HasTeamTemplateAccess { get; set; }

        event EventHandler<bool> LoadStateChange;
    }
}
