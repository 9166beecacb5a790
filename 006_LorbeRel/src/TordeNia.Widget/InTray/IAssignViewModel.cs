/*
 * Assignment picker: it holds the users-and-teams items and the selected triage entity, refreshes
 * that list on request, and raises assign and close events.
 */
using TordeNia.DataAccess.ReferenceData;
using System;
using TordeNia.Widget.InTray.Triage;

namespace TordeNia.Widget.InTray
{
	public interface IAssignViewModel
	{
		event EventHandler<AssignRequestArgs> AssignViewAssignTriage;
		event EventHandler AssignViewRequestClose;

		UsersAndTeamsResponse Items { get; set; }
		ITriageEntity SelectedItem { get; set; }
		void RefreshUsersAndTeams();
	}    
}
