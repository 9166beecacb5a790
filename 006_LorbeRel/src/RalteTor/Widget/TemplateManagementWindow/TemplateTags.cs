/*
 * Defines six tags, each a name and a description taken from Environment, which
 * TemplateTagsDetails builds once in its constructor and returns unchanged from Tags on every
 * read.
 */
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


        /// <summary>
        /// The order of insertion here is the order in which Tags yields the tags; adding a tag
        /// needs both a name entry and a description entry on Environment.
        /// </summary>
        private void InitialiseTags()
        {
            var tags = new List<TemplateTag>();
            tags.Add(new TemplateTag { Name = Environment.Tag_Name, Description = Environment.Tag_NameDesc });
            tags.Add(new TemplateTag { Name = Environment.Tag_DateTime, Description = Environment.Tag_DateTimeDesc });
            tags.Add(new TemplateTag { Name = Environment.Tag_Session, Description = Environment.Tag_SessionDesc });
            tags.Add(new TemplateTag { Name = Environment.Tag_GpName, Description = Environment.Tag_GpNameDesc });            
            tags.Add(new TemplateTag { Name = Environment.Tag_PracticeName, Description = Environment.Tag_PracticeNameDesc });
            tags.Add(new TemplateTag { Name = Environment.Tag_PhoneNumber, Description = Environment.Tag_PhoneNumberDesc });
            _templateTags = tags;
        }
    }
}
