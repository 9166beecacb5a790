/*
 * Read-only view of the installed version, installer context, update eligibility and last update
 * time, plus an asynchronous refresh call for these values.
 */
using System;
using System.Threading.Tasks;

namespace TordeNia.Widget.ApplicationUpdates
{
	public interface IApplicationVersionProvider
	{
		InstallerInfo InstallerInfo { get; }

		string InstalledVersionNumber { get; }
		string InstallerContext { get; }
		bool CanUpdate { get; }
		DateTime LastUpdated { get; }

		Task RefreshAsync();
	}
}
