/*
 * Opens a video-call URL in the user's default web browser, with an 800x600 window and a separate
 * profile folder when the browser is recognized. JoinVideoCall asks TryGetBrowserCommand for an
 * executable and arguments. That method reads the default browser's ProgId from the current user's
 * registry through GetDefaultWebBrowserName and matches it by substring. If nothing matches, the
 * URL is handed straight to Process.Start.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using TordeNia.Widget.BuddyCommon;

namespace TordeNia.Widget.Video
{
    public class VideoCallProvider : IVideoCallProvider
    {
        private const int Width = 800;
        private const int Height = 600;

        private readonly IDirectoryLocationProvider _directoryLocationProvider;

        public VideoCallProvider(IDirectoryLocationProvider directoryLocationProvider)
        {
            _directoryLocationProvider = directoryLocationProvider;
        }

        public void JoinVideoCall(string url)
        {
            // When the browser is not recognized, Process.Start is given the bare URL so the
            // system's own handler opens it.
            if (TryGetBrowserCommand(url, out var commandName, out var commandArgs))
            {
                Process.Start(commandName, commandArgs);
            }
            else
            {
                Process.Start(url);
            }
        }

        private bool TryGetBrowserCommand(string url, out string commandName, out string commandArgs)
        {
            var webBrowserName = GetDefaultWebBrowserName();

            // Checks run in order and match case-insensitively anywhere in the ProgId, so a ProgId
            // such as "ChromeHTML" takes this branch.
            if (webBrowserName.IndexOf("chrome", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                commandName = "chrome.exe";
                var args =
                    "--user-data-dir=\"{0}\\Google\\Chrome\" --new-window --new-frame --window-size={1},{2} --window-position=0,0 \"{3}\"";
                // With ProfilesFolder "C:\P" this gives --user-data-dir="C:\P\Google\Chrome" and
                // --window-size=800,600, followed by the quoted URL.
                commandArgs = string.Format(args, ProfilesFolder, Width, Height, url);
            }
            else if (webBrowserName.IndexOf("firefox", StringComparison.OrdinalIgnoreCase) >= 0 || webBrowserName.IndexOf("motorola", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                commandName = "firefox.exe";
                var args =
                    "--kiosk --no-remote --new-instance --profile \"{0}\\Mozilla\\Firefox\" {3}";
                commandArgs = string.Format(args, ProfilesFolder, Width, Height, url);
            }
            else if (webBrowserName != null && webBrowserName.IndexOf("opera", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                commandName = "opera.exe";

                commandArgs = string.Concat("--user-data-dir=\"", ProfilesFolder, $"\\Opera\" --new-window --new-frame --window-size={Width},{Height} ", url);
            }
            else
            {
                commandName = commandArgs = null;
                return false;
            }

            return true;
        }

        private string GetDefaultWebBrowserName()
        {
            const string userChoice = @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice";

            using (var progIdKey = Registry.CurrentUser.OpenSubKey(userChoice))
            {
                // A missing key or value yields an empty string, so no browser branch matches.
                return (progIdKey?.GetValue("ProgId") ?? "").ToString();
            }
        }

        /// <summary>
        /// Each browser gets its own subfolder under this path.
        /// </summary>
        private string ProfilesFolder => _directoryLocationProvider.WebBrowserProfilesFolder;
    }
}
