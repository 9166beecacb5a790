/*
 * Starts the tray asynchronously with a toolbar flag and raises QuitRequest.
 */
using System;
using System.Threading.Tasks;

namespace TordeNia.Widget.Launcher
{
	public interface ISystemTrayManager
	{
		Task StartAsync(bool showToolbar);
		event EventHandler QuitRequest;
	}
}
