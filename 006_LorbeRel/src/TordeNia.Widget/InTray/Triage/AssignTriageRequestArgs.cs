using System;

namespace TordeNia.Widget.InTray.Triage
{
    /// <summary>
    /// A triage request's assignment as the assign view hands it on: the user or team, and the note that goes with it.
    /// </summary>
    public class AssignTriageRequestArgs : EventArgs
    {
        public string Message;
        public ITriageEntity Assignee;
    }
}
