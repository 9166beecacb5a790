/*
 * Current date and time behind an interface, not a static clock call.
 */
using System;

namespace TordeNia.Widget.Common
{
    public interface ITimeProvider
    {
        DateTime Now { get; }
    }
}
