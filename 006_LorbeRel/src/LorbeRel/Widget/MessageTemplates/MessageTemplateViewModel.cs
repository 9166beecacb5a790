using TordeNia.Widget.Common.ViewModels;
using TordeNia.DataAccess.MessageTemplates;

namespace TordeNia.Widget.MessageTemplates
{
    public class MessageTemplateViewModel : ViewModelBase, IMessageTemplateListItemViewModel
    {
        public IMessageTemplate Template { get; }

        public bool IsPatientQuestionnaire { get; }
        public bool CanPreview { get; }
        public string Name => Template.TemplateName;
        public bool IsEnabled => true;

        private bool _isTemplateVisible;
        public bool IsTemplateVisible
        {
            get => _isTemplateVisible;
            set => SetProperty(ref _isTemplateVisible, value);
        }

        public bool IsEdited { get; set; } = false;
    }
}
