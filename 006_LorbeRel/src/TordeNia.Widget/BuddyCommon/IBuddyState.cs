/*
 * Shared widget state: the current user and patient (each with set and clear calls), the attached
 * clinical system adapter and its call state, and flags such as paused, running, out-of-hours and
 * pinned. It extends ILoggedInTokenProvider, so any holder of this state can also supply the
 * token. SetClinicalSystem attaches an adapter; RefreshClinicalSystemState updates its state,
 * taking a force flag and a cancellation token.
 */
using TordeNia.Common;
using TordeNia.Common.Patient;
using TordeNia.Widget.ClinicalSystems;
using TordeNia.Widget.Patient;
using TordeNia.Widget.TargetSystems;
using System;
using System.Threading;

namespace TordeNia.Widget.BuddyCommon
{
	public interface IBuddyState : ILoggedInTokenProvider
	{
		IBuddyUser CurrentUser { get; }
		void SetCurrentUser(IBuddyUser currentUser);
		void ClearCurrentUser();

		string TargetOdsCode { get; }

		PatientUpdate CurrentPatient { get; set; }
		GetCombinedPatientDataResult CurrentPatientDetails { get; set; }
		void ClearCurrentPatient();
		bool HasPatientRefreshError { get; }

		bool IsClinicalRecordsSystemLoaded { get; }
		void SetClinicalSystem(IClinicalSystemAdapter clinicalSystem);

		string ProductVersion { get; }
		ClinicalRecordsSystemType? TargetSystemType { get; }

		IClinicalSystemAdapter ClinicalSystem { get; }
		string ClinicalSystemName { get; }
		bool IsClinicalSystemAvailable { get; }
		bool IsPaused { get; set; }

		void RefreshClinicalSystemState(bool force, CancellationToken cancellationToken);

		event EventHandler TriedPatientRefresh;
		CALL_RESULT ClinicalSystemState { get; }

		bool IsBuddyRunning { get; set; }
		bool IsRunningOutOfHours { get; }
		bool IsPinned { get; set; }
		/// <summary>
		/// Dispose is declared here instead of being inherited from IDisposable, so a using
		/// statement cannot take a value typed as this interface.
		/// </summary>
		void Dispose();
	}
}
