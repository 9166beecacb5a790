/*
 * Event data carrying the name of a tag to insert, set once at construction.
 */
using System;

namespace TordeNia.Widget.MessageTemplates
{
    public class InsertTagEventArgs : EventArgs
    {
        public readonly string TagName;

        public InsertTagEventArgs(string tagName)
        {
            TagName = tagName;
        }
    }
}
