/*
 * Tells a paged fetch to restart at the first page or continue.
 */
namespace TordeNia.Widget.DataAccess
{
	public enum PageOperation
	{
		FromTheStart,
		NextPage
	}
}
