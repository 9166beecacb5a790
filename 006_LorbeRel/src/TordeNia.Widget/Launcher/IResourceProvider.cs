/*
 * Supplies an Icon and text strings for tray labels, menu buttons and new-message and
 * assigned-triage notices.
 */
using System.Drawing;

namespace TordeNia.Widget.Launcher
{
	public interface IResourceProvider
	{
		Icon MyGpIcon { get; }
		string NotifyIconText { get; }
		string QuitButtonText { get; }
		string AboutButtonText { get; }
		string ShowWidgetButtonText { get; }
		string ResetPositionButtonText { get; }
		string NewMessageText { get; }
		string AssignedTriageText { get; }
	}
}
