/*
 * Wraps one message template for the list, deriving the questionnaire and preview flags once from
 * the template's runtime type.
 */
using TordeNia.DataAccess.MessageTemplates;
using TordeNia.Widget.Common.ViewModels;

namespace TordeNia.Widget.MessagingWindow
{
    public class TemplateViewModel : ViewModelBase, ITemplateListItemViewModel
    {
        #region Field(s)
        private bool _isTemplateVisible;
        #endregion
        #region Constructor(s)

        public TemplateViewModel(IMessageTemplate template)
        {
            Template = template;
            // Only a PqTemplate counts as a questionnaire, and preview is offered only for those.
            IsPatientQuestionnaire = template is PqTemplate;
            CanPreview = IsPatientQuestionnaire;
            // Templates start visible, and CategoryViewModel.ShowHideTemplate inverts this flag on
            // every toggle.
            _isTemplateVisible = true;
        }
        #endregion
        #region ITemplateListItemViewModel

        public IMessageTemplate Template { get; }

        public bool CanPreview { get; }


        public string Name => Template.name;

        public bool IsEnabled => true;

        public bool IsPatientQuestionnaire { get; }

        public bool IsTemplateVisible
        {
            get { return _isTemplateVisible; }
            set { SetProperty(ref _isTemplateVisible, value); }
        }
        #endregion
    }
}
