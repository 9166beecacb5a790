namespace TordeNia.Widget.InTray.Triage
{
    public class TriageEntity : ITriageEntity
    {
        /// <summary>
        /// Identifies the team, role or individual this entity stands for.
        /// </summary>
        public string Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Specifies whether Name should be treated as a name for a Team/Role or an Individual
        /// </summary>
        public bool IsTeam { get; set; }
    }
}
