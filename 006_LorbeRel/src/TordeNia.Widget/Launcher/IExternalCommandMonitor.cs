/*
 * Startable monitor that raises ExternalCommand, passing the command as a string.
 */
using System;

namespace TordeNia.Widget.Launcher
{

    public interface IExternalCommandMonitor
	{
		event EventHandler<string> ExternalCommand;
		void Start();
	}
}
