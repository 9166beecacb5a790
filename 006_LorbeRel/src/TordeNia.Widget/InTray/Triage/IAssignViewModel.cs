/*
 * Declares a view model contract exposing triage users and teams, a selected entity, and events
 * requesting assignment or closing.
 */
using System;
using TordeNia.DataAccess.InTray.Triage;

namespace TordeNia.Widget.InTray.Triage
{
	public interface IAssignViewModel
	{
		event EventHandler<AssignTriageRequestArgs> AssignViewAssignTriage;
		event EventHandler                          AssignViewRequestClose;

		TriageUsersAndTeams Items        { get; set; }
		ITriageEntity       SelectedItem { get; set; }
		void                RefreshUsersAndTeams();
	}
}
