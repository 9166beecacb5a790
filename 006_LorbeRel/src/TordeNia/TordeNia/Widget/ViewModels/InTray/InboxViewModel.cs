/*
 * Keeps the inbox's saved filter choices in an XML file called Filters in the application
 * directory, and puts the inbox back to its default filter. SaveFilters and ClearCurrentFilters
 * each do the same cycle: read the whole FilterItem list, drop the entry for the current
 * ConversationFilter, then write the list back. SaveFilters also adds a new entry built from the
 * current selections before writing. Both methods hold _filterLock for the whole
 * read-modify-write. ExecuteClearFilters resets the selected item, the questionnaire template and
 * the filter kind to AllReplies, and can ask for messages again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TordeNia.Widget.BuddyCommon.Events;
using TordeNia.Widget.Common;
using TordeNia.Widget.Views.InTray.UserSearch;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Serialization;
using TordeNia.DataAccess.MessageTemplates;
using TordeNia.Widget.BuddyCommon;
using TordeNia.Widget.Common.Logging;
using TordeNia.Widget.Common.Util;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.ViewModels.Admin;
using TordeNia.Widget.ViewModels.Admin.Dialogs;
using TordeNia.Widget.Views.Admin.MessageTemplates;
using TordeNia.Widget.InTray;
using TordeNia.DataFacade.Data;
using TordeNia.DataFacade.Dialogs;
using TordeNia.Widget.Common.Constants;

namespace TordeNia.Widget.ViewModels.InTray
{
    public partial class InboxViewModel : ViewModelBase, IInboxViewModel
    {
        /// <summary>
        /// Replaces the stored entry for the current ConversationFilter with one built from the
        /// current user, team and questionnaire selections. Entries for other filter kinds are read
        /// and written back unchanged.
        /// </summary>
        private void SaveFilters()
        {
            // The finally block below releases the lock. So it is freed even when reading the file
            // or casting the selected item throws, and that exception then reaches the caller.
            _filterLock.Wait();
            try
            {

            var filterList = new List<FilterItem>();

            var applicationDataPath = _directoryLocationProvider.GetApplicationDirectory();
            var filtersPath = string.Concat(applicationDataPath, "\\Filters");

            var xmlSerializer = CreateSerializer();

            // If the file is missing, filterList stays empty. An empty file is created and closed
            // at once, so no handle is still open when it is reopened with FileMode.Create for
            // writing.
            if (File.Exists(filtersPath))
            {
                using (var file = File.Open(filtersPath, FileMode.Open))
                {
                    filterList = (List<FilterItem>)xmlSerializer.Deserialize(file);
                }
            }
            else
            {
                File.Create(filtersPath).Close();
            }

            // An entry is removed only when exactly one stored entry matches the current filter.
            // The entry added in the switch below then takes its place.
            if (filterList.Where(s => s.ConversationFilter == ConversationFilter).Count() == 1)
            {
                filterList.Remove(filterList.Where(s => s.ConversationFilter == ConversationFilter).First());
            }

            // For a filter kind with no case here, the matching old entry is still removed and
            // nothing is added. The effect is that the saved settings for that kind are cleared.
            switch (ConversationFilter)
            {
                case ConversationFilter.MyReplies:
                    var pairs = new List<SerializableKeyValuePair<string, object>>();
                    var pair = new SerializableKeyValuePair<string, object>();
                    pair.Key = "PatientId";
                    // The key "PatientId" holds CurrentUserId, and every case except
                    // TriageRequests stores it.
                    pair.Value = CurrentUserId;

                    pairs.Add(pair);

                    var serializeItem = new FilterItem();
                    serializeItem.ConversationFilter = ConversationFilter;
                    serializeItem.Filters = pairs;
                    filterList.Add(serializeItem);

                    break;
                case ConversationFilter.AllReplies:
                    var allRepliesFilters = new List<SerializableKeyValuePair<string, object>>();
                    var allRepliesFiltersPair = new SerializableKeyValuePair<string, object>();

                    allRepliesFiltersPair.Key = "PatientId";
                    allRepliesFiltersPair.Value = CurrentUserId;

                    allRepliesFilters.Add(allRepliesFiltersPair);

                    if (_selectedItem != null)
                    {
                        var teamFilterPair = new SerializableKeyValuePair<string, object>();

                        teamFilterPair.Key = "TeamId";
                        // This is a direct cast, so it throws InvalidCastException if
                        // _selectedItem is an IUserSearchItem that is not a UserSearchItem.
                        teamFilterPair.Value = ((UserSearchItem)_selectedItem).Id;

                        allRepliesFilters.Add(teamFilterPair);
                    }

                    var filterItem = new FilterItem();
                    filterItem.ConversationFilter = ConversationFilter;
                    filterItem.Filters = allRepliesFilters;
                    filterList.Add(filterItem);

                    break;
                case ConversationFilter.PatientQuestionnaires:
                    var patientPQFilters = new List<SerializableKeyValuePair<string, object>>();
                    var patientPQFilterPair = new SerializableKeyValuePair<string, object>();

                    patientPQFilterPair.Key = "PatientId";
                    patientPQFilterPair.Value = CurrentUserId;

                    patientPQFilters.Add(patientPQFilterPair);

                    // The questionnaire id is stored only when a template is chosen. With no
                    // template, the entry keeps just the user and, if one is selected, the team.
                    if (SelectedPQTemplate != null)
                    {
                        var pqTemplatePair = new SerializableKeyValuePair<string, object>();

                        pqTemplatePair.Key = "PatientQuestionnaireId";
                        pqTemplatePair.Value = SelectedPQTemplate.Id;

                        patientPQFilters.Add(pqTemplatePair);
                    }

                    if (_selectedItem != null)
                    {
                        var teamFilterPair = new SerializableKeyValuePair<string, object>();

                        teamFilterPair.Key = "TeamId";
                        teamFilterPair.Value = ((UserSearchItem)_selectedItem).Id;

                        patientPQFilters.Add(teamFilterPair);
                    }

                    var patientPqFilterItem = new FilterItem();
                    patientPqFilterItem.ConversationFilter = ConversationFilter;
                    patientPqFilterItem.Filters = patientPQFilters;
                    filterList.Add(patientPqFilterItem);

                    break;
                case ConversationFilter.TriageRequests:
                    var triageRequestsFilters = new List<SerializableKeyValuePair<string, object>>();
                    var triageRequestsFiltersPair = new SerializableKeyValuePair<string, object>();

                    triageRequestsFiltersPair.Key = "TeamId";
                    // The TriageRequests entry stores only a TeamId, taken from
                    // FilteredSelectedTeamId rather than from the selected item, and stores no
                    // PatientId.
                    triageRequestsFiltersPair.Value = FilteredSelectedTeamId;

                    triageRequestsFilters.Add(triageRequestsFiltersPair);
                    var triageReqFilterItem = new FilterItem();
                    triageReqFilterItem.ConversationFilter = ConversationFilter;
                    triageReqFilterItem.Filters = triageRequestsFilters;
                    filterList.Add(triageReqFilterItem);
                    break;
            }

            // Only the write is guarded here. A write failure is logged and not rethrown, so the
            // caller carries on as if the save had worked.
            try
            {
                var serializer = CreateSerializer();

                // FileMode.Create truncates any existing file, so afterwards the file holds
                // exactly the serialized list.
                using (FileStream fileStream = File.Open(filtersPath, FileMode.Create))
                {
                    serializer.Serialize(fileStream, filterList.ToList());
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, LogTags.Logic, "Failed to write filters to application data directory");
            }
            }
            finally
            {
            _filterLock.Release();
            }
        }

        /// <summary>
        /// Removes the stored entry for the current ConversationFilter and keeps all other entries.
        /// When the file does not exist, nothing is created or written.
        /// </summary>
        private void ClearCurrentFilters()
        {
            _filterLock.Wait();

            List<FilterItem> filterList = new List<FilterItem>();

            var applicationDataPath = _directoryLocationProvider.GetApplicationDirectory();
            var filtersPath = string.Concat(applicationDataPath, "\\Filters");

            var xmlSerializer = CreateSerializer();

            // Errors from both reading and writing are logged and not rethrown.
            try
            {
                if (File.Exists(filtersPath))
                {
                    using (var file = File.Open(filtersPath, FileMode.Open))
                    {
                        filterList = (List<FilterItem>)xmlSerializer.Deserialize(file);
                    }

                    // As in SaveFilters, an entry is removed only when exactly one stored entry
                    // matches the current filter.
                    if (filterList.Where(s => s.ConversationFilter == ConversationFilter).Count() == 1)
                    {
                        filterList.Remove(filterList.Where(s => s.ConversationFilter == ConversationFilter).First());
                    }

                    using (var file = File.Open(filtersPath, FileMode.Create))
                    {
                        xmlSerializer.Serialize(file, filterList);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, LogTags.Logic, "Failed to save filters to application data directory");
            }

            _filterLock.Release();
        }

        /// <summary>
        /// Reading and writing both use a serializer for List&lt;FilterItem&gt;, so the XML root
        /// written matches what Deserialize expects when it reads the file back.
        /// </summary>
        private XmlSerializer CreateSerializer()
        {
            return new XmlSerializer(typeof(List<FilterItem>));
        }

        /// <summary>
        /// Sets the filter back to AllReplies with no template. When refreshConversationList is
        /// true, it also requests messages for that state and keeps IsBusy set while the request is
        /// awaited.
        /// </summary>
        private async Task ExecuteClearFilters(bool refreshConversationList)
        {
            if (UsersAndTeams.Any())
            {
                // Prefers the item whose title equals the localized I_Everyone string and falls
                // back to the Any_Questionnaire item. If neither title is present, the lookup
                // yields null.
                SelectedItem = Track<IUserSearchItem>(
                    UsersAndTeams.FirstOrDefault(s => s.Title == LocalizationStrings.Instance.Get(LocalizationStringKey.I_Everyone)) ??
                    UsersAndTeams.FirstOrDefault(
                        s => s.Title == LocalizationStrings.Instance.Get(LocalizationStringKey.Any_Questionnaire)));

                SelectedPQTemplate = null;

                ConversationFilter = ConversationFilter.AllReplies;

                if (refreshConversationList)
                {
                    IsBusy = true;
                    // The request is always made for the I_Everyone item, even when the selection
                    // above fell back to Any_Questionnaire.
                    await RaiseRequestMessagesEvent(new RequestMessagesEventArgs(ConversationFilter,
                        Track<IUserSearchItem>(UsersAndTeams.FirstOrDefault(s =>
                            s.Title == LocalizationStrings.Instance.Get(LocalizationStringKey.I_Everyone)))));
                    IsBusy = false;

                    // Builds a new collection without the Any_Questionnaire entry instead of
                    // editing the old one in place.
                    UsersAndTeams = new ObservableCollection<IUserSearchItem>(
                        UsersAndTeams.Where(s => s.Title != LocalizationStrings.Instance.Get(LocalizationStringKey.Any_Questionnaire)).ToList());
                    
                    // The selection is looked up again against the new collection. The
                    // Any_Questionnaire fallback can no longer match here, so without an
                    // I_Everyone item this yields null.
                    SelectedItem = Track<IUserSearchItem>(
                        UsersAndTeams.FirstOrDefault(s => s.Title == LocalizationStrings.Instance.Get(LocalizationStringKey.I_Everyone)) ??
                        UsersAndTeams.FirstOrDefault(
                            s => s.Title == LocalizationStrings.Instance.Get(LocalizationStringKey.Any_Questionnaire)));

                    SelectedPQTemplate = null;
                }
            }
            else
            {
                // With no users or teams loaded there is nothing to select, so the request below
                // carries a null item.
                SelectedItem = null;
                SelectedPQTemplate = null;

                ConversationFilter = ConversationFilter.AllReplies;

                if (refreshConversationList)
                {
                    IsBusy = true;

                    await RaiseRequestMessagesEvent(new RequestMessagesEventArgs(ConversationFilter, null));

                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// ExecuteClearFilters replaces this collection as a whole. Code holding the old instance
        /// will not see the Any_Questionnaire entry being removed.
        /// </summary>
        public ObservableCollection<IUserSearchItem> UsersAndTeams { get; set; }

        public ObservableCollection<PqTemplate> PQTemplates { get; set; }

        /// <summary>
        /// When this is non-null, SaveFilters stores its Id under "PatientQuestionnaireId" for the
        /// PatientQuestionnaires filter.
        /// </summary>
        public PqTemplate SelectedPQTemplate { get; set; }
    }
}
