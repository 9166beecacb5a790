/*
 * Single-method contract for types that expose a CleanUp step.
 */
namespace TordeNia.Widget.BuddyCommon
{
	public interface ICleanable
	{
		void CleanUp();
	}
}
