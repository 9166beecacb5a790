using CefSharp;

namespace TordeNia.Widget.Manager
{
    /// <summary>
    /// Handles the toolbar's https scheme in the embedded browser.
    /// </summary>
    public class myGPSchemeHandlerFactory : ISchemeHandlerFactory
    {
    }
}
