/*
 * Groups template view models under one category header whose Name shows the template count.
 * ShowHideTemplate flips the category's visibility flag and copies the new value onto every child
 * template.
 */
using TordeNia.Widget.Common.ViewModels;
using System.Collections.Generic;
using System.Linq;

namespace TordeNia.Widget.MessageTemplates
{
    public class MessageCategoryViewModel : ViewModelBase, IMessageTemplateListItemViewModel
    {
        public MessageCategoryViewModel(TemplateCategory templateCategory, IEnumerable<MessageTemplateViewModel> templateViewModels)
        {
            this.TemplateCategory = templateCategory;
            TemplateViewModels = templateViewModels;
            // Children are not touched here, so the first ShowHideTemplate call sets the flag to
            // false and all children false, and the next call sets everything to true.
            IsTemplateListVisible = true;
        }

        public TemplateCategory TemplateCategory { get; }
        /// <summary>
        /// Count() walks the sequence on each read; a category named X holding 3 templates yields
        /// "X (3)".
        /// </summary>
        public string Name => $"{TemplateCategory.name} ({TemplateViewModels.Count()})";
        public bool IsEnabled => true;

        public IEnumerable<MessageTemplateViewModel> TemplateViewModels { get; }

        private bool _isTemplateListVisible;
        public bool IsTemplateListVisible
        {
            get => _isTemplateListVisible;
            set => SetProperty(ref _isTemplateListVisible, value);
        }

        public void ShowHideTemplate()
        {
            IsTemplateListVisible = !IsTemplateListVisible;
            TemplateViewModels.ToList().ForEach(item => item.IsTemplateVisible = IsTemplateListVisible);
        }
    }
}
