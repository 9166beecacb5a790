using TordeNia.DataAccess.MessageTemplates;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.Properties;

namespace TordeNia.Widget.MessagingWindow
{
    public class TemplateViewModel : ViewModelBase, ITemplateListItemViewModel
    {
        #region Field(s)
        private bool _isTemplateVisible;
        #endregion
        #region ITemplateListItemViewModel

        public IMessageTemplate Template { get; }

        public bool CanPreview { get; }


        public string Name => Template.Name;

        public bool IsEnabled => true;

        public bool IsPatientQuestionnaire { get; }

        public bool IsTemplateVisible
        {
            get { return _isTemplateVisible; }
            set { SetProperty(ref _isTemplateVisible, value, Resources.Templates_IsMessageTemplateVisible); }
        }
        #endregion
    }
}
