using System;

namespace TordeNia.Widget.Common
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Joins messages down the inner chain, e.g. "A, Inner Exception: B, Inner Exception: C".
        /// </summary>
        public static string GetFullMessage(this Exception ex)
        {
            return ex.InnerException == null
                ? ex.Message
                : ex.Message + $", Inner Exception: " + GetFullMessage(ex.InnerException);
        }

        /// <summary>
        /// Gets the exception, or the first of its inner exceptions, that is of the given type
        /// </summary>
        public static T PromoteOrInPromoteChain<T>(this Exception ex) where T : Exception
        {
            // The exception itself is checked first, so an outer match wins over an inner one.
            // Returns null when nothing matches.
            for (var current = ex; current != null; current = current.InnerException)
            {
                if (current is T found)
                    return found;
            }

            return null;
        }
    }
}
