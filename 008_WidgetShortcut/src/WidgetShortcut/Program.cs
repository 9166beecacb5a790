/*
 * Starts the companion toolbar process, or, when a process with that name already runs, tells it
 * over a local named pipe to show its toolbar. RunAsync chooses between the two. A fresh start
 * passes the show argument on the command line instead of sending the pipe command. The executable
 * is looked up under local application data, then under the 32-bit Program Files folder. A missing
 * installation or denied access becomes a message box and exit code 1.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace TordeNia.WidgetShortcut
{
    class Program
    {
        const string BuddyProcessName = "lorbeRel";
        const string PipeName = "638447fe-eda4-483b-bfd8-e876f748519c";
        const string ShowToolbarCommand = "ShowToolbar";
        const string ShowToolbarArgument = "show";
        const string ExeLocalPath = @"talnoVik\lorbeRel\Bin\lorbeRel.exe";

        const string NoInsallationText = "No talnoVik Toolbar installation found on this machine";
        const string AccessDeniedText = "Can't access talnoVik Toolbar application. Possibly, another user is already running it on this machine";

        static async Task Main(string[] args)
        {
            var program = new Program();
            await program.RunAsync();
        }

        async Task RunAsync()
        {
            try
            {
                if (!IsBuddyRunning)
                {
                    // Starting with the show argument already covers this request, so no pipe
                    // command follows.
                    StartBuddy();
                    return;
                }
                await SendCommandAsync(ShowToolbarCommand);
            }
            catch(UnauthorizedAccessException)
            {
                MessageBox.Show(AccessDeniedText);
                Environment.Exit(1);
            }
            catch(BuddyException ex)
            {
                MessageBox.Show(ex.Message);
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Matches by process name only, so an instance in another user's session also counts as
        /// running.
        /// </summary>
        private bool IsBuddyRunning => Process.GetProcessesByName(BuddyProcessName).Any();

        private void StartBuddy()
        {
            // Blocks until the new process's message loop is idle, so the launcher ends only once
            // the toolbar can take input.
            Process.Start(ExePath, ShowToolbarArgument).WaitForInputIdle();
        }

        private async Task SendCommandAsync(string command)
        {
            using (var pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.Out))
            {
                // Waits with no timeout until the server end of the pipe is listening.
                await pipe.ConnectAsync();
                using (var writer = new StreamWriter(pipe))
                {
                    await writer.WriteLineAsync(command);
                    await writer.FlushAsync();
                }
            }
        }

        private string ExePath
        {
            get
            {
                var appDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ExeLocalPath);
                var programFilesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), ExeLocalPath);
                var isInProgramData = File.Exists(appDataPath);
                var isInProgramFiles = File.Exists(programFilesPath);
                if(!isInProgramData && !isInProgramFiles)
                {
                    throw new BuddyException(NoInsallationText);
                }
                // When both copies exist, the one under local application data wins.
                if(!isInProgramData)
                {
                    return programFilesPath;
                }
                return appDataPath;
            }
        }
    }
}
