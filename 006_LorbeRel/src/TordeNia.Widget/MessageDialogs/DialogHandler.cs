/*
 * Shows modal message dialogs from static entry points, running each one through a shared dispatch
 * provider. Initialize stores the logger, reporting service, dispatch provider and logger factory
 * in static fields, so it must run before any display call, or the first use of the dispatch
 * provider fails on null. Both error variants build an ErrorDisplayWindow that is handed the
 * reporting service and logger factory, but only the overload taking an exception string writes a
 * log entry. The information and critical variants build an InformationWindow or
 * InformationWindowNew, center it on the owner and set its message type before ShowDialog.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.BuddyCommon.Threading;

namespace TordeNia.Widget.MessageDialogs
{
    public class DialogHandler
    {
        private static IBuddyLogger Logger;
        private static IReportingService _reportingService;
        private static IBuddyLoggerFactory _loggerFactory;
        private static IDispatchProvider _dispatchProvider;
        public DialogHandler()
        {
            
        }

        /// <summary>
        /// Overwrites all four static fields on each call, so calling it again replaces the
        /// services used by every later dialog.
        /// </summary>
        public static void Initialize(IBuddyLoggerFactory loggerFactory, IReportingService reportingService, IDispatchProvider dispatchProvider)
        {
            Logger = loggerFactory.GetLoggerFor<DialogHandler>();
            _reportingService = reportingService;
            _dispatchProvider = dispatchProvider;
            _loggerFactory = loggerFactory;
        }

        public static void DisplayErrorMessage(string title, string errorMessage, string exceptionString, string helpText, string errorNumber ,Window owner)
        {
            _dispatchProvider.Invoke(() =>
            {
                // Logs before the window opens; for example number "E1" and message "Failed" give
                // "E1 : Failed", then a new line and the exception text.
                LogError(errorNumber + " : " + errorMessage + Environment.NewLine + exceptionString);

                var result = new ErrorDisplayWindow(title, errorMessage, helpText, errorNumber, true, owner, _reportingService, _loggerFactory);
                // The constructor also receives owner; this assignment is skipped for null, so a
                // null owner leaves whatever Owner the constructor set.
                if (owner != null)
                {
                    result.Owner = owner;
                }

                result.ShowDialog();
            });
        }

        public static void DisplayErrorMessage(string title, string errorMessage, string helpText, string errorNumber ,Window owner)
        {
            _dispatchProvider.Invoke(() =>
            {
                // Passes false where the logging overload passes true and writes no log entry; the
                // ShowDialog result is discarded.
                var result = new ErrorDisplayWindow(title, errorMessage, helpText, errorNumber, false, owner, _reportingService, _loggerFactory).ShowDialog();
            });
        }

        public static void DisplayInformationMessage(string errorString, Window owner, DisplayMessageType displayMessageType)
        {
            _dispatchProvider.Invoke(() =>
            {
                var dialog = new InformationWindow(errorString, true, owner);
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                dialog.DisplayMessageType = displayMessageType;
                dialog.ShowDialog();
            });

            
        }

        public static void DisplayInformationMessageNew(string title, string errorString, string url, string mailLink, Window owner, DisplayMessageType displayMessageType)
        {
            _dispatchProvider.Invoke(() =>
            {
                var dialog = new InformationWindowNew(title, errorString, url, mailLink, true, owner);
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                dialog.DisplayMessageType = displayMessageType;
                dialog.ShowDialog();
            });


        }

        public static void DisplayCriticalWarningMessage(string title, string errorString, string url, string mailLink, Window owner)
        {
            _dispatchProvider.Invoke(() =>
            {
                var dialog = new InformationWindowNew(title, errorString, url, mailLink, true, owner);
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // Same as DisplayInformationMessageNew except that the message type is always
                // Critical.
                dialog.DisplayMessageType = DisplayMessageType.Critical;
                dialog.ShowDialog();
            });
        }

        public static Task DisplayInformationMessageAsync(string errorString, Window owner, DisplayMessageType displayMessageType)
        {
            TaskCompletionSource<object> tcs = new TaskCompletionSource<object>();

            _dispatchProvider.Invoke(() =>
            {
                var dialog = new InformationWindow(errorString, true, owner);
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                dialog.DisplayMessageType = displayMessageType;
                // Closed is raised before ShowDialog returns, so the returned task completes once
                // the user has closed the dialog.
                dialog.Closed += (s, args) => tcs.SetResult(null);
                dialog.ShowDialog();
            });

            return tcs.Task;
        }



        /// <summary>
        /// Writes at Info level with an "Error Message:" prefix; Logger stays null until Initialize
        /// has run.
        /// </summary>
        private static void LogError(string errorString)
        {
            Logger.Info($"Error Message:{errorString}");
        }
    }
}
