using TordeNia.Widget.BuddyCommon.Threading;
using TordeNia.Widget.Common.Logging;

namespace TordeNia.Widget
{
    /// <summary>
    /// Sets, once at start, the services the toolbar's message dialogs share.
    /// </summary>
    public static class PageBase
    {
        public static void InitialiseStatics(IBuddyLoggerFactory loggerFactory, IReportingService reportingService, IDispatchProvider dispatchProvider)
        {
            MessageDialogs.DialogHandler.Initialize(loggerFactory, reportingService, dispatchProvider);
        }
    }
}
