/*
 * Template scope: Individual (0, the default), Batch or Both.
 */
namespace TordeNia.Widget.Maintenance
{
	public enum TemplateTypeEnum
	{
		Individual,
		Batch,
		Both
	}
}
