/*
 * Empty class that declares no members, so it holds no state.
 */
namespace TordeNia.Widget.InTray.Triage
{
    public class TriageUser 
    {
    }
}
