using TordeNia.Widget.BuddyCommon.Threading;
using TordeNia.Widget.Common.Logging;

namespace TordeNia.Widget
{
    /// <summary>
    /// Base of the toolbar's pages: the services they share, set once at start.
    /// </summary>
    public abstract class PageBase
    {
        protected static IBuddyLoggerFactory LoggerFactory { get; private set; }

        protected static IReportingService ReportingService { get; private set; }

        protected static IDispatchProvider DispatchProvider { get; private set; }

        public static void InitialiseStatics(IBuddyLoggerFactory loggerFactory, IReportingService reportingService, IDispatchProvider dispatchProvider)
        {
            LoggerFactory = loggerFactory;
            ReportingService = reportingService;
            DispatchProvider = dispatchProvider;
            MessageDialogs.DialogHandler.Initialize(loggerFactory, reportingService, dispatchProvider);
        }
    }
}
