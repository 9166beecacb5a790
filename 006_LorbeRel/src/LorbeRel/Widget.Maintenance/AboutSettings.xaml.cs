/*
 * Lets the user choose whether the application starts with Windows by keeping or removing a
 * shortcut file in the all-users Startup folder. The constructor wires the toolbar's close, link
 * and drag events and then sets the checkbox from whether that shortcut exists on disk. Ticking
 * the box builds the shortcut through the Windows Script Host COM object, pointing it at the
 * running application. Clearing the box deletes the file. Failures are logged rather than shown,
 * and a failed delete re-reads the disk so the checkbox matches the file again.
 */
using IWshRuntimeLibrary;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using File = System.IO.File;

namespace TordeNia.Widget.Maintenance
{
    /// <summary>
    /// Interaction logic for AboutSettings.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        #region Public Methods
        public SettingsWindow()
        {
            InitializeComponent();
            toolbar.CloseButtonClicked += Toolbar_CloseButtonClicked;
            toolbar.LinkButtonClicked += Toolbar_LinkButtonClicked;
            toolbar.WindowDragged += Toolbar_WindowDragged;
            // Runs after InitializeComponent so the checkbox control exists; the window then opens
            // showing the real startup state rather than the XAML default.
            GetCurrentSettings();
        }

        public bool ShutDown { get; set; }
        #endregion

        #region Events
        private void Toolbar_WindowDragged(object sender, EventArgs e)
        {
            this.DragMove();
        }
        private void Toolbar_LinkButtonClicked(object sender, EventArgs e)
        {

            try
            {
                // Opens the link through the shell; any exception is logged together with this
                // window and otherwise swallowed.
                Process.Start("https://consent.example/review");

            }
            catch (Exception ex)
            {
                Logger.Log("SettingsWindow.xaml.cs", "Toolbar_LinkButtonClicked", ex.GetType().Name, "", "Failed to launch Review Consent URL", this);
            }
        }

        private void Toolbar_CloseButtonClicked(object sender, EventArgs e)
        {
            Close();
        }
        #endregion

        #region Private Methods
        private void GetCurrentSettings()
        {
            // The path is built by plain concatenation and must match the path in
            // cbLaunchBuddyAtWindowStart_Click, or the checkbox and the click handler would look
            // at different files.
            string buddyStart = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup) + "\\AlnelixBuddy.lnk";
            cbLaunchBuddyAtWindowStart.IsChecked = File.Exists(buddyStart);
        }

        private void CreateStartupShortcut(string ShortcutLinkPath)
        {
            try
            {
                // An existing shortcut is left untouched, so its target and icon are not
                // refreshed.
                if (File.Exists(ShortcutLinkPath)) return;

                WshShell shell = new WshShell();

                // Create a shortcut object
                IWshShortcut newShortcut = (IWshShortcut)shell.CreateShortcut(ShortcutLinkPath);

                // The target is the full path of the file the resource assembly was loaded from,
                // so the shortcut launches this same build.
                string TargetPath = System.IO.Path.GetFullPath(Application.ResourceAssembly.Location);
                newShortcut.TargetPath = TargetPath;

                // Set other shortcut properties
                newShortcut.WindowStyle = 1;
                newShortcut.IconLocation = "AlnelixBuddyLogo.ico";
                // Captures whatever the current directory is at the moment of the click, not
                // necessarily the executable's folder.
                newShortcut.WorkingDirectory = System.IO.Path.GetFullPath(Environment.CurrentDirectory);

                // Save the shortcut
                newShortcut.Save();
            }
            catch (Exception ex)
            {
                Logger.Log("SettingsWindow.xaml.cs", "CreateDesktopShortcut", ex.GetType().Name, "", "Failed to create desktop shortcut", this);
            }
        }
        #endregion


        #region ControlEvents
        private void cbLaunchBuddyAtWindowStart_Click(object sender, RoutedEventArgs e)
        {
            string buddyStart = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup) + "\\AlnelixBuddy.lnk";

            // IsChecked is a bool?, so this already reflects the new state after the click; null
            // falls through to the delete branch.
            if (cbLaunchBuddyAtWindowStart.IsChecked == true)
            {
                if (File.Exists(buddyStart)) return;
                CreateStartupShortcut(buddyStart);
            }
            else
            {
                try
                {
                    if (File.Exists(buddyStart))
                        File.Delete(buddyStart);
                }
                catch (Exception ex)
                {
                    Logger.Log("SettingsWindow.xaml.cs", "cbLaunchBuddyAtWindowStart_Click", ex.GetType().Name, "", "Failed to delete startup shortcut", this);
                    // Re-reading after a failed delete sets the checkbox back to ticked when the
                    // file is still present.
                    GetCurrentSettings();
                }
            }
        }

        /// <summary>
        /// Only a single left click starts a drag. WPF's DragMove throws InvalidOperationException
        /// when the left button is not down, and that exception is logged here.
        /// </summary>
        private void toolbar_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
                {
                    if (e.ClickCount == 1)
                    {
                        DragMove();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log("SettingsWindow.xaml.cs", "toolbar_MouseDown", ex.GetType().Name, "", "Failed to drag window", this);
            }
        }
        #endregion

    }
}
