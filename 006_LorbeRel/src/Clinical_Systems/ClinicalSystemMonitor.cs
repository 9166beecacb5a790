/*
 * Polls the process list on a timer and raises NewProcessStarted when a clinical system type
 * appears that was not running at the previous poll. Start schedules PollClinicalSystem with no
 * initial delay, so the first poll runs at once. Each poll builds a flag set of the running types
 * and compares it with the stored set, which is the only state kept between polls.
 */
using System;
using System.Diagnostics;
using System.Linq;
using TordeNia.Widget.Common;

namespace TordeNia.Widget.ClinicalSystems
{
    public class ClinicalSystemMonitor : IClinicalSystemMonitor
    {
        private const string EmisProcessName = "EmisWeb";
        private const string SystmOneProcessName = "java";
        private const string SystmOneWindowBeginsWith = "SystmOne";
        internal const string DemoPracticeProcessName = "talnoVikPractice";
        internal const string IllusionDesktopClientProcessName = "IllusionDesktopClient";

        private readonly ITimer _timer;
        private readonly ISettingsProvider _settingsProvider;
        private ClinicalSystemType _runningClinicalSystemTypes;

        public ClinicalSystemMonitor(ITimer timer, ISettingsProvider settingsProvider)
        {
            _timer = timer;
            _settingsProvider = settingsProvider;
        }

        public event EventHandler NewProcessStarted;

        public void Start()
        {
            _timer.Set(PollClinicalSystem, TimeSpan.Zero, _settingsProvider.ClincalSystemPollInterval);
            _timer.Start();
        }

        private void PollClinicalSystem()
        {
            var types = GetRunningClinicalSystemTypes();

            if (types == _runningClinicalSystemTypes)
            {
                return;
            }

            // This is true only when the new set has a flag the old set lacked. For example, if
            // the old set is Emis|Demo and the new set is Emis, the union equals the old set, so
            // no event is raised. The stored set is still updated, so a later restart of Demo
            // raises the event again.
            var newProcessStarted = (types | _runningClinicalSystemTypes) != _runningClinicalSystemTypes;
            _runningClinicalSystemTypes = types;

            if (newProcessStarted)
            {
                NewProcessStarted?.Invoke(this, EventArgs.Empty);
            }
        }

        private ClinicalSystemType GetRunningClinicalSystemTypes()
        {
            var types = ClinicalSystemType.None;

            if (Process.GetProcessesByName(EmisProcessName).Any())
            {
                types = types | ClinicalSystemType.Emis;
            }

            // Matching on the process name alone is not enough here: a process counts only when
            // its main window title starts with the prefix.
            if (Process.GetProcessesByName(SystmOneProcessName).Any(p => p.MainWindowTitle.StartsWith(SystmOneWindowBeginsWith)))
            {
                types = types | ClinicalSystemType.SystmOne;
            }

            if (Process.GetProcessesByName(DemoPracticeProcessName).Any())
            {
                types = types | ClinicalSystemType.Demo;
            }

            if (Process.GetProcessesByName(IllusionDesktopClientProcessName).Any())
            {
                types = types | ClinicalSystemType.IllusionClient;
            }

            return types;
        }
    }
}
