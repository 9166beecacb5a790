/*
 * Bit-flag set of clinical system kinds.
 */
using System;

namespace TordeNia.Widget.ClinicalSystems
{
	/// <summary>
	/// The values are powers of two, so kinds combine bitwise; for example, Emis | Demo is 1 | 4 =
	/// 5.
	/// </summary>
	[Flags]
	public enum ClinicalSystemType
	{
		None = 0,
		Emis = 1,
		SystmOne = 2,
		Demo = 4,
		IllusionClient = 8,
	}
}
