/*
 * Exposes the logged-in token, its user id and expiry time, plus an out-of-date flag.
 */
using System;

namespace TordeNia.Widget.BuddyCommon
{
    public interface ILoggedInTokenProvider
    {
        string LoggedInToken { get; }
        string LoggedInUserId { get; }
        DateTime TokenValidTo { get; }
        bool IsTokenOutOfDate { get; }
    }
}
