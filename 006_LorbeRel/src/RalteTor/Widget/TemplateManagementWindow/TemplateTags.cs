using System.Collections.Generic;

namespace TordeNia.Widget.MessageTemplates
{
    public class TemplateTag
    {
        public TemplateTag()
        {

        }

        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class TemplateTagsDetails
    {
        private IEnumerable<TemplateTag> _templateTags;
        public TemplateTagsDetails()
        {
            InitialiseTags();
        }

        public IEnumerable<TemplateTag> Tags => _templateTags;


        private void InitialiseTags()
        {
            var tags = new List<TemplateTag>();
            tags.Add(new TemplateTag { Name = Environment.Obsolt_Tag_PatientTitleName, Description = Environment.Obsolt_Tag_PatientTitleNameDesc });
            tags.Add(new TemplateTag { Name = Environment.Obsolt_Tag_AppointmentDate, Description = Environment.Obsolt_Tag_AppointmentDateDesc });
            tags.Add(new TemplateTag { Name = Environment.Obsolt_Tag_AppointmentTime, Description = Environment.Obsolt_Tag_AppointmentTimeDesc });
            tags.Add(new TemplateTag { Name = Environment.Obsolt_Tag_AppointmentReason, Description = Environment.Obsolt_Tag_AppointmentReasonDesc });            
            tags.Add(new TemplateTag { Name = Environment.Obsolt_Tag_AppointmentDuration, Description = Environment.Obsolt_Tag_AppointmentDurationDesc });
            tags.Add(new TemplateTag { Name = Environment.Obsolt_Tag_PatientQuestionnaireDetails, Description = Environment.Obsolt_Tag_CreateableOnSend });
            _templateTags = tags;
        }
    }
}
