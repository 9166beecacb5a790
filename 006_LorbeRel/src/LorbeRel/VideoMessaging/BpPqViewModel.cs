/*
 * View model for a questionnaire message that exposes the response details, its name, home
 * systolic and diastolic averages and daily readings for binding. Its author type is fixed to
 * BpPq. Both average timestamps take the response time, or DateTime.MinValue when none was
 * recorded. Only IsReadMessage raises change notification.
 */
using System;
using System.Collections.ObjectModel;
using TordeNia.DataAccess.InTray;
using TordeNia.Widget.Common.Data;

namespace TordeNia.Widget.InTray
{
    public class BpPqViewModel : MessageViewModel, IPqViewModel
    {
        public BpPqViewModel(PqDetails pqDetails, string pqName)
        {
            PqDetails = pqDetails;
            PqName = pqName;

            //If date time is null set it to min
            AverageHomeSystolicBpLastUpdated = pqDetails.RespodedAt?? DateTime.MinValue;
            AverageHomeDiastolicBpLastUpdated = pqDetails.RespodedAt?? DateTime.MinValue;
        }

        public override MessageAuthorType AuthorType => MessageAuthorType.BpPq;

        public PqDetails PqDetails { get; }

        public bool IsDay1ExclusionExplanationVisible { get; set; }

        public string PqName { get; }

        public DateTime AverageHomeSystolicBpLastUpdated { get; }

        public DateTime AverageHomeDiastolicBpLastUpdated { get; }

        private bool _isReadMessage;

        private string averageHomeSystolic;
        public string AverageHomeSystolic => averageHomeSystolic;

        private string averageHomeDiastolic;
        public string AverageHomeDiastolic => averageHomeDiastolic;

        public ObservableCollection<DailyBPReading> BPReadings { get; set; }

        /// <summary>
        /// Goes through SetProperty so that bound views refresh when the read state changes.
        /// </summary>
        public bool IsReadMessage { get => _isReadMessage; set => SetProperty(ref _isReadMessage, value); }
    }

    /// <summary>
    /// One day's reading, with all values held as display strings, not numbers.
    /// </summary>
    public class DailyBPReading
    {
        public string Systolic { get; set; }

        public string Diastolic { get; set; }

        public string Date { get; set; }
    }
}
