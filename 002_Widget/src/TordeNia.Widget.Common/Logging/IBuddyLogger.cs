/*
 * Defines a logging contract with six severity levels, Fatal through Trace, each offered as a
 * message-only overload and as an overload that also takes an exception. Every method ends with a
 * caller-name parameter that the compiler fills in.
 */
using System;
using System.Runtime.CompilerServices;

namespace TordeNia.Widget.Common.Logging
{
    public interface IBuddyLogger
    {
        /// <summary>
        /// Leave callerMemberName out so the compiler supplies the calling method or property name;
        /// passing a value explicitly replaces that name.
        /// </summary>
        void Fatal(string message, [CallerMemberName] string callerMemberName = "");

        void Fatal(Exception ex, string message, [CallerMemberName] string callerMemberName = "");

        void Error(string message, [CallerMemberName] string callerMemberName = "");

        void Error(Exception ex, string message, [CallerMemberName] string callerMemberName = "");

        void Warn(string message, [CallerMemberName] string callerMemberName = "");

        void Warn(Exception ex, string message, [CallerMemberName] string callerMemberName = "");

        void Info(string message, [CallerMemberName] string callerMemberName = "");

        void Info(Exception ex, string message, [CallerMemberName] string callerMemberName = "");

        void Debug(string message, [CallerMemberName] string callerMemberName = "");

        void Debug(Exception ex, string message, [CallerMemberName] string callerMemberName = "");

        void Trace(string message, [CallerMemberName] string callerMemberName = "");

        void Trace(Exception ex, string message, [CallerMemberName] string callerMemberName = "");
    }
}
