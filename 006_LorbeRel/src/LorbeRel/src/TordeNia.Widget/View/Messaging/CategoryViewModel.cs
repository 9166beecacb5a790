/*
 * Groups template view models under a category whose display name carries the template count. It
 * toggles the category's own list visibility together with each template's visibility.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeNia.Widget.Common;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.MessageTemplates;

namespace TordeNia.Widget.MessagingWindow
{
    public class CategoryViewModel : ViewModelBase, ITemplateListItemViewModel
    {
        #region Field(s)

        private bool _isTemplateListVisible;
        #endregion
        #region Constructor(s)

        public CategoryViewModel (TemplateCategory templateCategory, IEnumerable<TemplateViewModel> templateViewModels)
        {
            TemplateCategory = templateCategory;
            TemplateViewModels = templateViewModels;
        }
        #endregion
        #region IMessageTemplatveTemplateViewModels

        public TemplateCategory TemplateCategory { get; }

        public string Name
        {
            get
            {
                // Counts the sequence on every read, so a category named Forms holding three
                // templates shows as "Forms (3)".
                return string.Format("{0} ({1})", TemplateCategory.name, TemplateViewModels.Count());
            }
        }

        public bool IsEnabled => true;

        public IEnumerable<TemplateViewModel> TemplateViewModels { get; }

        public bool IsTemplateListVisible
        {
            get { return _isTemplateListVisible; }
            set { SetProperty(ref _isTemplateListVisible, value); }
        }
        #endregion

        #region Implementation(s) - Public
        public void ShowHideTemplate ()
        {
            IsTemplateListVisible = !IsTemplateListVisible;
            // Each template's flag is inverted on its own rather than set to the new category
            // value. Templates start visible and the category list starts hidden, so after the
            // first call the list is visible and its templates are hidden.
            TemplateViewModels.ToList().ForEach(item =>
            {
                item.IsTemplateVisible = !item.IsTemplateVisible;
            });
        }
        #endregion
    }
}
