namespace TordeNia.Widget.Maintenance
{
    /// <summary>
    /// A row of the template import results: a group of results or one template's result.
    /// </summary>
    public interface IResultItem
    {
        bool IsEnabled { get; }
    }
}
