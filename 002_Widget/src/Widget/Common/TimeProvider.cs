/*
 * Implements ITimeProvider by returning the machine's current local clock time.
 */
using System;

namespace TordeNia.Widget.Common
{
    public class TimeProvider : ITimeProvider
    {
        public DateTime Now => DateTime.Now;
    }
}
