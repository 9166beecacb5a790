/*
 * Loads one page of inbox items for the chosen ConversationFilter and sets the view-model's
 * display flags to match. One async method switches on the filter. Each case sets which kind of
 * list is shown and builds a ConversationExtendedFilter from the selected user, status index and
 * template. It raises change notifications for the derived properties, then awaits the
 * orchestrator for the matching data. Triage cases publish an inbox-opened event before fetching,
 * and the conversation cases mark each summary as in the open list when ConsultationType is
 * AllOpen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TordeNia.DataAccess.InTray;
using TordeNia.DataAccess.InTray.FailedMessages;
using TordeNia.DataAccess.InTray.Triage;
using TordeNia.Widget.Common.Data;
using TordeNia.Widget.Common.ViewModels;
using TordeNia.Widget.InTray.Triage;

namespace TordeNia.Widget.ViewModels.InTray
{
    /// <summary>
    /// Defines the InboxViewModel
    /// </summary>
    public partial class InboxViewModel : ViewModelBase, IInboxViewModel
    {
        /// <summary>
        /// Gets the conversations
        /// </summary>
        /// <param name="filter">The filter<see cref="ConversationFilter"/></param>
        /// <param name="page">The page<see cref="int"/></param>
        /// <returns>The <see cref="Task{IGetConversationsResponse}"/></returns>
        public async Task<IGetConversationsResponse> GetConversations(ConversationFilter filter, int page)
        {
            // Set before the switch, so every case starts with conversations showing; only the
            // TriageRequests case turns this back off.
            IsShowingConversations = true;
            // The filter window closes on every call, even for an unsupported filter that then
            // throws.
            IsFilterWindowOpen = false;

            // A new filter is built on each call, so values from earlier calls never carry over;
            // fields a case leaves unset keep the type's defaults.
            var extendedFilter = new ConversationExtendedFilter();
            switch (filter)
            {
                // My replies can be narrowed by status only, so the user filter is disabled here.
                case ConversationFilter.MyReplies:
                    IsShowingFailedMessages = false;
                    IsShowingAspPatientQuestionnaires = false;
                    CanFilterByUser = false;
                    CanFilterByStatus = true;

                    // SelectedUser is ignored in this view; UserId is cleared instead of taken
                    // from the selection.
                    extendedFilter.UserId = string.Empty;

                    // Index 0 clears the filter state, 1 means open only and 2 means closed only.
                    // Any other index leaves IsFiltered and ActiveFilterCount as they were before
                    // this call.
                    switch (SelectedStatusFilterIndex)
                    {
                        case 0:
                            IsFiltered = false;
                            ActiveFilterCount = 0;
                            break;
                        case 1:
                            extendedFilter.IncludeOpen = true;
                            extendedFilter.IncludeClosed = false;
                            IsFiltered = true;
                            ActiveFilterCount = 1;
                            break;
                        case 2:
                            extendedFilter.IncludeOpen = false;
                            extendedFilter.IncludeClosed = true;
                            IsFiltered = true;
                            ActiveFilterCount = 1;
                            break;
                    }

                    // Raised after the counters change so that bound filter text and indicators
                    // read the new values.
                    RaisePropertyChanged(nameof(FilterSummary));
                    RaisePropertyChanged(nameof(HasActiveFilters));

                    // The event is published before the await, so listeners hear of the open even
                    // if the fetch fails.
                    _eventAggregator.Publish(CreateTriageInboxOpenedEvent());

                    var myReplies = await _orchestrator.GetMyReplies(ConsultationType, extendedFilter, page);

                    var summaries = new List<IConversationSummary>();
                    summaries.AddRange(myReplies.Conversations);

                    // Triage requests are merged in only for MyOpen and MyAll with triage enabled.
                    // MyOpen asks for Open triage items and MyAll asks for OpenAndResolved.
                    if ((ConsultationType == ConsultationType.MyOpen || ConsultationType == ConsultationType.MyAll) && IsTriageEnabled)
                    {
                        var triageMyRepliesFilter = ConsultationType == ConsultationType.MyOpen ? TriageStatusFilter.Open : TriageStatusFilter.OpenAndResolved;
                        // The same page number is passed on, so page 2 of replies is merged with
                        // page 2 of triage requests.
                        var triageMyRepliesResponse = await _orchestrator.GetOpenTriageRequestsForEnvironment(triageMyRepliesFilter, TriageScopeFilter.EnvironmentOnly, TriageTypeFilter.OnlyRequests, page);

                        // A null triage response adds nothing, but the myReplies response is used
                        // without a null check.
                        if (triageMyRepliesResponse != null)
                        {
                            summaries.AddRange(triageMyRepliesResponse.Conversations);
                        }
                    }

                    // Merged items are ordered newest first by ReceivedTime, while TotalCount and
                    // Page come from myReplies alone. For example, 20 replies with a TotalCount of
                    // 45 plus 3 triage items give 23 rows that still report 45.
                    var sortedReplies = new GetConversationsResponse(summaries.OrderByDescending(s => s.ReceivedTime), myReplies.TotalCount, myReplies.Page);

                    IsShowingTriageRequests = false;
                    RaisePropertyChanged(nameof(ShowTriageColumns));

                    // The empty state needs both an empty current page and GotNoItemssOnPage1. An
                    // empty later page alone never shows the empty message.
                    if (sortedReplies.Conversations.Count() == 0 && GotNoItemssOnPage1)
                    {
                        IsListEmpty = true;
                        RaisePropertyChanged(nameof(EmptyListMessage));
                    }
                    else
                    {
                        IsListEmpty = false;
                        RaisePropertyChanged(nameof(EmptyListMessage));
                    }

                    // In AllOpen the triage merge above never ran, because it needs MyOpen or
                    // MyAll.
                    if (ConsultationType == ConsultationType.AllOpen)
                    {
                        var reloadList = new List<IConversationSummary>();
                        // OfType keeps only ConversationSummary items, so any other
                        // IConversationSummary is left out of the returned list; ToList takes the
                        // items before they are changed.
                        foreach (var item in sortedReplies.Conversations.OfType<ConversationSummary>().ToList())
                        {
                            var summary = item;
                            summary.IsInOpenList = true;
                            reloadList.Add(summary);
                        }

                        // The rebuilt response keeps the original TotalCount and Page even if
                        // OfType dropped items.
                        return new GetConversationsResponse(reloadList.AsEnumerable(), sortedReplies.TotalCount, sortedReplies.Page);
                    }

                    return sortedReplies;

                // A selected user starts the count at 1. The selection must be a UserItem, or the
                // cast throws.
                case ConversationFilter.AllReplies:
                    if (SelectedUser != null)
                    {
                        extendedFilter.UserId = ((UserItem)SelectedUser).UserId;
                        IsFiltered = true;
                        ActiveFilterCount = 1;
                    }
                    else
                    {
                        IsFiltered = false;
                        ActiveFilterCount = 0;
                    }

                    // There is no case 0 here, so index 0 adds no status filter and keeps the
                    // user-based counts. For example, a selected user with index 2 gives
                    // IsFiltered true and ActiveFilterCount 2.
                    switch (SelectedStatusFilterIndex)
                    {
                        case 1:
                            extendedFilter.IncludeOpen = true;
                            extendedFilter.IncludeClosed = false;
                            IsFiltered = true;
                            ActiveFilterCount = ActiveFilterCount + 1;
                            break;
                        case 2:
                            extendedFilter.IncludeOpen = false;
                            extendedFilter.IncludeClosed = true;
                            IsFiltered = true;
                            ActiveFilterCount = ActiveFilterCount + 1;
                            break;
                    }

                    IsShowingTriageRequests = false;
                    IsShowingFailedMessages = false;
                    IsShowingAspPatientQuestionnaires = false;
                    CanFilterByUser = true;
                    CanFilterByStatus = true;
                    RaisePropertyChanged(nameof(ShowTriageColumns));

                    // This fetches all conversation types, narrowed only by the extended filter.
                    var allReplies = await _orchestrator.GetConversations(ConsultationType, ConversationTypeFilter.All, extendedFilter, page);

                    if (allReplies.Conversations.Count() == 0 && GotNoItemssOnPage1)
                    {
                        IsListEmpty = true;
                        RaisePropertyChanged(nameof(EmptyListMessage));
                    }
                    else
                    {
                        IsListEmpty = false;
                        RaisePropertyChanged(nameof(EmptyListMessage));
                    }

                    // Unlike MyReplies, these notifications fire after the fetch, once the filter
                    // counts are final.
                    RaisePropertyChanged(nameof(FilterSummary));
                    RaisePropertyChanged(nameof(HasActiveFilters));

                    // This is the same AllOpen marking as in MyReplies, applied to the unsorted
                    // orchestrator result.
                    if (ConsultationType == ConsultationType.AllOpen)
                    {
                        var reloadList = new List<IConversationSummary>();
                        foreach (var item in allReplies.Conversations.OfType<ConversationSummary>().ToList())
                        {
                            var summary = item;
                            summary.IsInOpenList = true;
                            reloadList.Add(summary);
                        }

                        return new GetConversationsResponse(reloadList.AsEnumerable(), allReplies.TotalCount, allReplies.Page);
                    }

                    return allReplies;

                // This follows AllReplies and adds a template filter, so at most three filters
                // count. For example, a user, status index 1 and a template give ActiveFilterCount
                // 3.
                case ConversationFilter.PatientQuestionnaires:
                    if (SelectedUser != null)
                    {
                        extendedFilter.UserId = ((UserItem)SelectedUser).UserId;
                        IsFiltered = true;
                        ActiveFilterCount = 1;
                    }
                    else
                    {
                        IsFiltered = false;
                        ActiveFilterCount = 0;
                    }

                    switch (SelectedStatusFilterIndex)
                    {
                        case 1:
                            extendedFilter.IncludeOpen = true;
                            extendedFilter.IncludeClosed = false;
                            IsFiltered = true;
                            ActiveFilterCount = ActiveFilterCount + 1;
                            break;
                        case 2:
                            extendedFilter.IncludeOpen = false;
                            extendedFilter.IncludeClosed = true;
                            IsFiltered = true;
                            ActiveFilterCount = ActiveFilterCount + 1;
                            break;
                    }

                    // The cast to object makes this a plain reference null check that skips any ==
                    // overload on the template type.
                    if ((object)SelectedTemplate != null)
                    {
                        extendedFilter.TemplateId = SelectedTemplate.TemplateId;
                        IsFiltered = true;
                        ActiveFilterCount = ActiveFilterCount + 1;
                    }

                    // The questionnaire flag is cleared with the others and then set, so it ends
                    // true for this view.
                    IsShowingTriageRequests = false;
                    IsShowingFailedMessages = false;
                    IsShowingAspPatientQuestionnaires = false;
                    IsShowingAspPatientQuestionnaires = true;
                    CanFilterByUser = true;
                    CanFilterByStatus = true;
                    // These notifications fire before the fetch, so EmptyListMessage is raised
                    // again once IsListEmpty is known.
                    RaisePropertyChanged(nameof(FilterSummary));
                    RaisePropertyChanged(nameof(HasActiveFilters));
                    RaisePropertyChanged(nameof(ShowTriageColumns));
                    RaisePropertyChanged(nameof(EmptyListMessage));

                    // This is the same orchestrator call as AllReplies; only TemplateId and the
                    // display flags differ.
                    var aspSubmissions = await _orchestrator.GetConversations(ConsultationType, ConversationTypeFilter.All, extendedFilter, page);

                    if (aspSubmissions.Conversations.Count() == 0 && GotNoItemssOnPage1)
                    {
                        IsListEmpty = true;
                        RaisePropertyChanged(nameof(EmptyListMessage));
                    }
                    else
                    {
                        IsListEmpty = false;
                        RaisePropertyChanged(nameof(EmptyListMessage));
                    }

                    if (ConsultationType == ConsultationType.AllOpen)
                    {
                        var reloadList = new List<IConversationSummary>();
                        foreach (var item in aspSubmissions.Conversations.OfType<ConversationSummary>().ToList())
                        {
                            var summary = item;
                            summary.IsInOpenList = true;
                            reloadList.Add(summary);
                        }

                        return new GetConversationsResponse(reloadList.AsEnumerable(), aspSubmissions.TotalCount, aspSubmissions.Page);
                    }

                    return aspSubmissions;

                // The triage view turns off the conversation list and forces IsListEmpty false
                // without checking the result. It does not change CanFilterByUser or
                // CanFilterByStatus, so they keep their previous values.
                case ConversationFilter.TriageRequests:
                    IsShowingFailedMessages = false;
                    IsShowingConversations = false;
                    IsShowingAspPatientQuestionnaires = false;
                    IsShowingTriageRequests = true;
                    IsFiltered = false;
                    IsListEmpty = false;
                    RaisePropertyChanged(nameof(EmptyListMessage));
                    RaisePropertyChanged(nameof(FilterSummary));

                    _eventAggregator.Publish(CreateTriageInboxOpenedEvent());

                    // Here Open is chosen by AllOpen, while the MyReplies merge chooses it by
                    // MyOpen.
                    var triageresponse = ConsultationType == ConsultationType.AllOpen ? TriageStatusFilter.Open : TriageStatusFilter.OpenAndResolved;
                    // The triage type comes from the user's SelectedTriageTypeFilter rather than a
                    // fixed value.
                    var triageRequests = await _orchestrator.GetOpenTriageRequestsForEnvironment(triageresponse, TriageScopeFilter.EnvironmentOnly, SelectedTriageTypeFilter, page);

                    RaisePropertyChanged(nameof(ShowTriageColumns));

                    // Triage results are returned unsorted and without IsInOpenList marking.
                    return triageRequests;

                case ConversationFilter.FailedMessages:
                    IsShowingFailedMessages = true;
                    IsShowingTriageRequests = false;
                    IsShowingAspPatientQuestionnaires = false;

                    // AllOpen limits failed messages to open ones; any other consultation type
                    // loads open and closed.
                    var filterToUse = ConsultationType == ConsultationType.AllOpen ? FailedMessageStatusFilter.OpenOnly : FailedMessageStatusFilter.OpenAndClosed;
                    // StatusFilter is set to match, so the status shown agrees with what was
                    // loaded.
                    StatusFilter = ConsultationType == ConsultationType.AllOpen ? ConversationStatusFilter.OpenOnly : ConversationStatusFilter.All;
                    var failedMessages = await _orchestrator.LoadFailedMessagesAsync(filterToUse, page);

                    // This is the same two-part empty check as the conversation cases.
                    if (failedMessages.Conversations.Count() == 0 && GotNoItemssOnPage1)
                    {
                        IsListEmpty = true;
                        RaisePropertyChanged(nameof(EmptyListMessage));
                    }
                    else
                    {
                        IsListEmpty = false;
                        RaisePropertyChanged(nameof(EmptyListMessage));
                    }

                    RaisePropertyChanged(nameof(ShowTriageColumns));

                    return failedMessages;

                // This case changes neither the filter state nor IsListEmpty, so both keep their
                // values from the previous call.
                case ConversationFilter.All:
                    IsShowingFailedMessages = false;
                    IsShowingTriageRequests = false;
                    IsShowingAspPatientQuestionnaires = false;

                    var statusFilter = ConsultationType == ConsultationType.AllOpen ? TriageStatusFilter.Open : TriageStatusFilter.OpenAndResolved;
                    // The triage query with TriageTypeFilter.All supplies this list, not the
                    // conversation query.
                    var allConversations = await _orchestrator.GetOpenTriageRequestsForEnvironment(statusFilter, TriageScopeFilter.EnvironmentOnly, TriageTypeFilter.All, page);

                    RaisePropertyChanged(nameof(ShowTriageColumns));

                    return allConversations;

                default:
                    // The message names the unsupported filter value.
                    throw new InvalidOperationException(string.Format("{0} filter type is not supported", filter));
            }
        }
    }
}
