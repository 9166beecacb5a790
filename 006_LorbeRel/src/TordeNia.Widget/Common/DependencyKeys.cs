/*
 * Dependency key constants; nameof makes EmisConnector's value its own name, "EmisConnector".
 */
namespace TordeNia.Widget.Common
{
    public static class DependencyKeys
	{
        public const string EmisConnector = nameof(EmisConnector);
    }
}
