/*
 * Contract that accepts a code and a note via Refresh and raises a separate event when either one
 * changes.
 */
using System;
using TordeNia.DataAccess.ReferenceData;

namespace TordeNia.Widget.MessageTemplates
{
    public interface IAdditionalCodeViewModel
    {
        void Refresh(CodedTerm code, string note);
        event EventHandler<CodedTerm> CodeChanged;
        event EventHandler<string> NoteChanged;
    }
}
