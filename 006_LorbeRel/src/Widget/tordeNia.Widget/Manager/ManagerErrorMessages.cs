/*
 * User-facing error texts for manager failures, covering gateway, request, server, logon,
 * configuration, authorization and practice lookup cases. They are internal compile-time
 * constants, so only this assembly refers to them, and each use embeds the literal text.
 */
namespace TordeNia.Widget.Manager
{
	internal static class ManagerErrorMessages
	{
		internal const string ERROR_BAD_GATEWAY = "Bad gateway or gateway is down.";
		internal const string ERROR_BAD_REQUEST = "Sorry there has been a problem with communications.";
		internal const string ERROR_INTERNAL_SERVER = "Sorry there is a problem with the server.";
		internal const string ERROR_CATCHALL = "Sorry there has been a problem.";
		/// <summary>
		/// The failed-logon text names no field, so the message does not reveal whether the
		/// username or the password was wrong.
		/// </summary>
		internal const string ERROR_LOGON_FAILED = "Sorry, the username / password combination is incorrect...";
		/// <summary>
		/// This text tells the user that the application is closing down, so callers that show it
		/// are expected to shut down as well.
		/// </summary>
		internal const string ERROR_LOGON_FAILED_CONFIG = "The system is incorrectly configured. Closing down.";
		internal const string ERROR_NOT_AUTHORIZED = "The back-end system refused the request.";
		internal const string ERROR_PRACTICE_INFO = "Sorry there has been a problem retrieving the practice information.";
		/// <summary>
		/// This text is identical to ERROR_CATCHALL, so users see no difference between an unknown
		/// target and a general failure.
		/// </summary>
		internal const string ERROR_UNKNOWN_TARGET = "Sorry there has been a problem.";
	}
}
