/*
 * Declares an asynchronous update call that takes installer info plus quiet and toolbar flags, and
 * two events raised around its start.
 */
using System;
using System.Threading.Tasks;

namespace TordeNia.Widget.ApplicationUpdates
{
	public interface IApplicationUpdater
	{
		event EventHandler UpdateStarting;
		event EventHandler UpdateStarted;
		Task BeginUpdateAsync(InstallerInfo appInfo, bool isQuiet, bool showToolbar);
	}
}
