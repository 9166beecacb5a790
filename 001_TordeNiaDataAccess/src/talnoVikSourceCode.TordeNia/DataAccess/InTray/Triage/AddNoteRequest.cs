/*
 * The JSON body naming a triage item and the note text to add to it.
 */
using Newtonsoft.Json;

namespace TordeNia.DataAccess.InTray.Triage
{
    public class AddNoteRequest
    {
        [JsonProperty("triageId")]
        public string TriageId { get; set; }

        [JsonProperty("noteText")]
        public string NoteText { get; set; }
    }
}
