/*
 * Restores the saved filter settings for the active conversation view from an XML file in the
 * local application folder. Under `_filterLock`, it reads the stored list and picks the entry
 * whose key matches `ConversationFilter`. Depending on the view, it then applies the stored
 * answers filter, selected user or team, questionnaire template or triage type, and raises
 * property-changed notifications so bound controls refresh. Any exception inside the try is logged
 * rather than rethrown, and the lock is released afterwards.
 */
using TordeNia.Common.Interfaces;
using TordeNia.Common.Options;
using TordeNia.Common.Providers;
using TordeNia.DataAccess;
using TordeNia.DataAccess.InTray.Answers;
using TordeNia.DataAccess.InTray.Triage;
using TordeNia.DataAccess.MessageTemplates;
using TordeNia.Widget.BuddyCommon.Logging;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.InTray;
using TordeNia.Widget.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;


namespace TordeNia.Widget.ViewModels.InTray
{
    public partial class InboxViewModel : ViewModelBase, IInboxViewModel
    {
        private void LoadFilters()
        {
            // The wait happens before the try, so the finally block only releases a lock this call
            // actually acquired.
            _filterLock.Wait();
            try
            {
                // The switch uses this copy of `ConversationFilter`, while the lookup lambda below
                // reads the property again.
                var filterItem = ConversationFilter;
                var filtersFile = Path.Combine(_directoryLocationProvider.LocalAppLocation,
                    ApplicationConstants.FiltersFilename);

                var serializer = new XmlSerializer(typeof(List<FilterItem>));
                // When no filters file exists, nothing is restored and the current filter state
                // stays unchanged.
                if (File.Exists(filtersFile))
                {
                    using (var writer = new FileStream(filtersFile, System.IO.FileMode.Open))
                    {
                        // Only the first saved entry with a matching key is used, so later
                        // duplicates are ignored; unreadable XML throws into the catch below.
                        var item = ((List<FilterItem>)serializer.Deserialize(writer))
                            .FirstOrDefault(s => s.Key == ConversationFilter);

                        // If the current view has no saved entry, nothing is applied.
                        if (item != null)
                        {

                            switch (filterItem)
                            {

                                case ConversationFilter.MyReplies:

                                    // A stored value is applied only when exactly one value
                                    // carries this key; zero or duplicate entries leave the
                                    // answers filter untouched.
                                    if (item.Values.Count(s => s.Key == ApplicationConstants.AnswersFilter) == 1)
                                    {
                                        // The stored value is cast to int before it reaches
                                        // `FilterControls`.
                                        FilterControls((int)item.Values.First(s => s.Key == ApplicationConstants.AnswersFilter).Value);
                                    }

                                    break;

                                case ConversationFilter.AllReplies:

                                    if (item.Values.Count(s => s.Key == ApplicationConstants.AnswersFilter) == 1)
                                    {
                                        FilterControls((int)item.Values.First(s => s.Key == ApplicationConstants.AnswersFilter).Value);
                                    }

                                    if (item.Values.Count(s => s.Key == ApplicationConstants.TeamUtilityFilter) == 1)
                                    {
                                        var dao = new UserItemFilter();
                                        dao.requestedUserOrTeam = item.Values.First(s => s.Key == ApplicationConstants.TeamUtilityFilter);
                                        // Restoring the user or team requires `_filterControlType`
                                        // to be loaded and exactly one `UserItem` to pass the
                                        // match; otherwise the current selection is kept.
                                        if (_filterControlType != null &&
                                            _filterControlType.OfType<UserItem>()
                                                .Where(dao.MatchesRequestedUser).Count() == 1)
                                        {
                                            var userItem = _filterControlType.OfType<UserItem>().Where(dao.MatchesRequestedUserOrTeam).First();
                                            // The backing fields are written directly, so the only
                                            // change notification raised is the one for
                                            // `SelectedItemText`.
                                            _selectedItem = userItem;
                                            _selectedItemText = userItem.ToString();
                                            OnPropertyChanged("SelectedItemText");
                                        }
                                    }

                                    break;

                                case ConversationFilter.PatientQuestionnaires:

                                    if (item.Values.Count(s => s.Key == ApplicationConstants.AnswersFilter) == 1)
                                    {
                                        FilterControls((int)item.Values.First(s => s.Key == ApplicationConstants.AnswersFilter).Value);
                                    }

                                    if (item.Values.Count(s => s.Key == ApplicationConstants.QuestionnaireTemplateFilter) == 1)
                                    {
                                        // The stored template value is cast to int and matched
                                        // against the loaded questionnaire templates.
                                        var dao = new TemplateFilter2();
                                        dao.requestedTemplate = (int)item.Values.First(s =>
                                            s.Key == ApplicationConstants.QuestionnaireTemplateFilter).Value;

                                        // If `PqTemplates` has not been loaded yet, the saved
                                        // template is not restored.
                                        if (PqTemplates != null)
                                        {
                                            if (PqTemplates.Where(dao.IsRequestedTemplate).Count() == 1)
                                            {
                                                // `CurrentTemplate` is assigned through its
                                                // property, and the notification below uses the
                                                // filter-key constant as the property name.
                                                CurrentTemplate = PqTemplates.Where(dao.MatchesRequestedTemplate).First();
                                                OnPropertyChanged(ApplicationConstants.QuestionnaireTemplateFilter);
                                            }
                                        }
                                    }

                                    // The same user or team restore as for `AllReplies`, here
                                    // using the `UserItemFilterAlt` predicates.
                                    if (item.Values.Count(s => s.Key == ApplicationConstants.TeamUtilityFilter) == 1)
                                    {
                                        var dao = new UserItemFilterAlt();
                                        dao.requestedUserOrTeam = item.Values.First(s => s.Key == ApplicationConstants.TeamUtilityFilter);
                                        if (_filterControlType != null &&
                                            _filterControlType.OfType<UserItem>()
                                                .Where(dao.IsRequestedUserItem).Count() == 1)
                                        {
                                            var userItem = _filterControlType.OfType<UserItem>().Where(dao.IsRequestedUser).First();
                                            _selectedItem = userItem;
                                            _selectedItemText = userItem.ToString();
                                            OnPropertyChanged("SelectedItemText");
                                        }
                                    }

                                    break;

                                case ConversationFilter.TriageRequests:

                                    if (item.Values.Count(s => s.Key == ApplicationConstants.TriageTypeFilter) == 1)
                                    {
                                        var filter = item.Values.First(s => s.Key == ApplicationConstants.TriageTypeFilter);
                                        // The stored value is cast straight to the triage enum and
                                        // written to the backing field, so only the explicit
                                        // notification below announces it.
                                        _triageTypeFilter = (TordeNia.DataAccess.InTray.Triage.TriageTypeFilter)filter.Value;
                                        OnPropertyChanged(ApplicationConstants.TriageTypeFilter);
                                    }

                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged with the class and method names, and the method returns
                // normally, so callers continue with whatever filters were already applied.
                _logger.LogError(ex, nameof(InboxViewModel), nameof(LoadFilters));
            }
            finally
            {
                // Releasing in finally ensures an exception cannot leave `_filterLock` held and
                // block later filter loads.
                _filterLock.Release();
            }
        }
    }
}
