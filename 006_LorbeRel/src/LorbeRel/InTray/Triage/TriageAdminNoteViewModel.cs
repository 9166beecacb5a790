/*
 * Message entry that holds an admin note and its author; reading AuthorType always throws
 * NotSupportedException.
 */
using TordeNia.Widget.Common.Data;
using System;

namespace TordeNia.Widget.InTray.Triage
{
    public class TriageAdminNoteViewModel : MessageViewModel
    {
        public string Author { get; set; }
        public string Note { get; set; }

        public override MessageAuthorType AuthorType
        {
            get { throw new NotSupportedException(); }
        }
    }
}
