/*
 * Holds the filing operations still pending in the current SystmOne session as a serializable list
 * of SystmOneFilingOperation entries.
 */
using System;
using System.Collections.Generic;
using TordeNia.Widget.TargetSystems.SystmOne.Request;
using TordeNia.Widget.TargetSystems.SystmOne.Response;
using System.Security.Cryptography.X509Certificates;

namespace TordeNia.Widget.TargetSystems.SystmOne.Session
{
	/// <summary>
	/// Models the current session with SystmOne
	/// </summary>
	[Serializable]
	public class SystmOneSession
	{
		/// <summary>
		/// Null until assigned, since there is no initializer.
		/// </summary>
		public List<SystmOneFilingOperation> PendingFilingOperations 
		{
			get;
			set;
		}
	}
}
