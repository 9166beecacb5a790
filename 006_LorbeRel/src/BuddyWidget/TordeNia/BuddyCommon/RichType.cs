/*
 * Pairs a template key with optional parameters that are formatted into the key.
 */
namespace TordeNia.Widget.BuddyCommon
{
    public class RichText
    {
        public string TemplateKey { get; set;  }

        public string[] Params { get; set;  }

        public override string ToString() => Params == null ? TemplateKey : string.Format(TemplateKey, Params);
    }
}
