/*
 * Startable monitor that raises NewProcessStarted.
 */
using System;

namespace TordeNia.Widget.ClinicalSystems
{
	public interface IClinicalSystemMonitor
	{
		event EventHandler NewProcessStarted;
		void Start();
	}
}
