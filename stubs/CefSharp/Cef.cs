// Stands in for CefSharp's start-up types: the settings and schemes are kept, nothing is started.
using System.Collections.Generic;

namespace CefSharp
{
    public interface ISchemeHandlerFactory
    {
    }

    public interface IBrowserProcessHandler
    {
    }

    public interface ICookieManager
    {
        bool DeleteCookies(string url = null, string name = null);
    }

    public class CefCustomScheme
    {
        public string SchemeName { get; set; }
        public bool IsSecure { get; set; }
        public ISchemeHandlerFactory SchemeHandlerFactory { get; set; }
    }

    public class CefSettings
    {
        public List<ISchemeHandlerFactory> SchemeHandlerFactories { get; } = new List<ISchemeHandlerFactory>();
        public List<CefCustomScheme> CefCustomSchemes { get; } = new List<CefCustomScheme>();

        public void RegisterScheme(CefCustomScheme scheme) => CefCustomSchemes.Add(scheme);
    }

    public static class Cef
    {
        class CookieManager : ICookieManager
        {
            /// <summary>
            /// Deletes nothing and always returns true.
            /// </summary>
            public bool DeleteCookies(string url = null, string name = null) => true;
        }

        static readonly ICookieManager GlobalCookieManager = new CookieManager();

        public static bool IsInitialized { get; private set; }

        public static ICookieManager GetGlobalCookieManager() => GlobalCookieManager;

        /// <summary>
        /// Here it only sets IsInitialized and returns true, ignoring all arguments; CefSharp's
        /// Initialize starts CEF with the settings.
        /// </summary>
        public static bool Initialize(CefSettings settings, bool performDependencyCheck, IBrowserProcessHandler browserProcessHandler)
        {
            IsInitialized = true;
            return true;
        }
    }
}
