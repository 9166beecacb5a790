/*
 * Message entry that carries an assignment note and its author; reading AuthorType always throws
 * NotSupportedException, so callers must not query it.
 */
using TordeNia.Widget.Common.Data;
using TordeNia.Widget.DataAccess.InTray.Triage;
using System;

namespace TordeNia.Widget.InTray.Triage
{
    public class TriageAssignViewModel : MessageViewModel
    {
        public string Author { get; set; }
        public string Note { get; set; }

        public override MessageAuthorType AuthorType
        {
            get { throw new NotSupportedException(); }
        }
    }
}
