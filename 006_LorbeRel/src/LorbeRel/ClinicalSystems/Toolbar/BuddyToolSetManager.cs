/*
 * Builds one tool manager for each of the toolbar's nine windows, pairing that window's factory
 * with a single shared callback that opens windows. All managers are created once in the
 * constructor and exposed through get-only properties, so the set of tools is fixed for the life
 * of this object.
 */
using System;
using System.Threading.Tasks;
using System.Windows;

namespace TordeNia.Widget.Toolbar
{
    /// <summary>
    /// The toolbar's tools, each opening its window through the factory the toolbar window gives it
    /// </summary>
    public class BuddyToolSetManager
    {
        /// <summary>
        /// All nine factories share one delegate type, so passing two of them in swapped places
        /// still compiles but wires a tool to the wrong window; the argument order must match the
        /// assignments below.
        /// </summary>
        public BuddyToolSetManager(
            Func<object, Task<Window>> inboxWindowFactory,
            Func<object, Task<Window>> messagingWindowFactory,
            Func<object, Task<Window>> videoMessagingWindowFactory,
            Func<object, Task<Window>> clinicianEmailWindowFactory,
            Func<object, Task<Window>> settingsWindowFactory,
            Func<object, Task<Window>> diagnosticsWindowFactory,
            Func<object, Task<Window>> switchAccountWindowFactory,
            Func<object, Task<Window>> messageTemplatesWindowFactory,
            Func<object, Task<Window>> templateImportWindowFactory,
            Action<Window> openWindow)
        {
            // Every manager receives the same openWindow callback, so any window opened through a
            // tool goes through that one delegate.
            InboxTool = new BuddyToolManager(inboxWindowFactory, openWindow);
            MessagingTool = new BuddyToolManager(messagingWindowFactory, openWindow);
            VideoMessagingTool = new BuddyToolManager(videoMessagingWindowFactory, openWindow);
            ClinicianEmailTool = new BuddyToolManager(clinicianEmailWindowFactory, openWindow);
            SettingsTool = new BuddyToolManager(settingsWindowFactory, openWindow);
            DiagnosticsTool = new BuddyToolManager(diagnosticsWindowFactory, openWindow);
            SwitchAccountTool = new BuddyToolManager(switchAccountWindowFactory, openWindow);
            MessageTemplatesTool = new BuddyToolManager(messageTemplatesWindowFactory, openWindow);
            TemplateImportTool = new BuddyToolManager(templateImportWindowFactory, openWindow);
        }

        /// <summary>
        /// Each property is assigned only in the constructor and has no setter, so callers cannot
        /// swap a tool out later.
        /// </summary>
        public IBuddyToolManager InboxTool { get; }
        public IBuddyToolManager MessagingTool { get; }
        public IBuddyToolManager VideoMessagingTool { get; }
        public IBuddyToolManager ClinicianEmailTool { get; }
        public IBuddyToolManager SettingsTool { get; }
        public IBuddyToolManager DiagnosticsTool { get; }
        public IBuddyToolManager SwitchAccountTool { get; }
        public IBuddyToolManager MessageTemplatesTool { get; }
        public IBuddyToolManager TemplateImportTool { get; }
    }
}
