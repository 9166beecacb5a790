using System;

namespace TordeNia.Widget.Common
{
    public static class ExceptionExtensions
    {
        public static string GetFullMessage(this Exception ex)
        {
            return ex.InnerException == null
                ? ex.Message
                : ex.Message + $", Inner Exception: " + GetFullMessage(ex.InnerException);
        }
    }
}
