/*
 * Carries an ErrorReport as event data, so error handlers get its message, number and exception.
 */
namespace TordeNia.Widget.Common.Exceptions
{
    using System;

    public class BuddyErrorEventArgs : EventArgs
    {
        public BuddyErrorEventArgs(ErrorReport errorReport)
        {
            ErrorReport = errorReport;
        }

        public ErrorReport ErrorReport { get; private set; }
    }
}
