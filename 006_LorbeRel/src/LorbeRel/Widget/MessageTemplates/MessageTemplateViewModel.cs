/*
 * Wraps one message template for list display, deciding once in the constructor whether it is a
 * PqTemplate; only those can be previewed.
 */
using TordeNia.Widget.Common.ViewModels;
using TordeNia.DataAccess.MessageTemplates;

namespace TordeNia.Widget.MessageTemplates
{
    public class MessageTemplateViewModel : ViewModelBase, IMessageTemplateListItemViewModel
    {
        public MessageTemplateViewModel(IMessageTemplate template)
        {
            Template = template;
            // The type test runs once, so CanPreview does not follow later changes.
            IsPatientQuestionnaire = template is PqTemplate;
            CanPreview = IsPatientQuestionnaire;
        }

        public IMessageTemplate Template { get; }

        public bool IsPatientQuestionnaire { get; }
        public bool CanPreview { get; }
        public string Name => Template.name;
        public bool IsEnabled => true;

        private bool _isTemplateVisible;
        public bool IsTemplateVisible
        {
            get => _isTemplateVisible;
            set => SetProperty(ref _isTemplateVisible, value);
        }

        /// <summary>
        /// Plain property without change notification, unlike IsTemplateVisible.
        /// </summary>
        public bool IsEdited { get; set; } = false;
    }
}
