/*
 * Downloads the turnout, trade and move records for the selected rodeo on a worker thread, then
 * turns them into one sorted display list for the screen. After a successful download it loads
 * event codes, contestant names, competition events and teams, and passes them to a display model
 * for each record. Each display item is matched to a process log entry; new entries are created
 * and unprocessed ones get their view dates updated, so status and error flags come from the log.
 * Counts of new and unprocessed items, shaped by the Show filters, drive the closing Heading and
 * Message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Caliburn.Micro;
using FontAwesome.WPF;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Client.Models;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Download.Common;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Client.ViewModels {
    public partial class TurnoutsAndTradesListViewModel : ViewModelBase {
        public async Task DownloadTurnouts() {
            try {
                // Re-entry guard: a second call while a download runs adds a line to the existing
                // Message and leaves the running call's state alone.
                if (InProgress) {
                    Message += $"\r\n{Operation().ToLower()} already in progress, please wait.";
                    return;
                }

                // The guard checks SelectedRodeo, but the log text and LastDownloadedRodeoId below
                // read ActiveRodeo and fall back to 0 when it is null.
                if (SelectedRodeo == null) {
                    Heading = "Error!";
                    Message = $"Please select a valid rodeo before attempting to {Operation().ToLower()} the Turnout List.";
                    return;
                }

                Message = "";
                // Trims any trailing 'e' from the operation name before adding "ing"; for example
                // "Update" becomes "Updating" and "Download" becomes "Downloading".
                Heading = $"{Operation().TrimEnd(new[] { 'e' })}ing Turnout List";

                LoggerService.Instance.Log(LogLevel.Info, LogTaskType.Download, $"Going to download the latest turnout information for Rodeo #{ActiveRodeo?.Number ?? 0} - {ActiveRodeo?.Name ?? ""} ZENSAVAN ID {ActiveRodeo?.ZensavanRodeoId ?? 0}.", "TurnoutsAndTradesListView", string.Empty, null, rodeoId: RodeoId);

                // The ID is stored before the run and passed to the runner, so it records the
                // attempt even if the download fails. DateTime.MinValue is passed as the date
                // argument.
                LastDownloadedRodeoId = ActiveRodeo?.ZensavanRodeoId ?? 0;
                // InProgress is set here and cleared both after the download steps and after the
                // outer catch, so the re-entry guard reopens whether the call succeeds or throws.
                InProgress = true;
                DownloadComplete = false;

                // Starts as Success = true; if Task.Run throws, the catch below marks result as
                // unsuccessful so the run reports a failure instead of an empty download.
                DownloadRunnerResult result = new DownloadRunnerResult{ Success = true};

                try {
                    // The token only stops Task.Run from starting the lambda if cancellation was
                    // already requested. A cancelled or faulted run surfaces as an exception in
                    // the catch below.
                    await Task.Run(async () => {
                        // The download runner's turnout downloader fetches the list; it stores
                        // nothing and returns the list as its download data.
                        result = await DownloadRunner.RunAsync(LastDownloadedRodeoId, DateTime.MinValue, new List<DownloadType> { DownloadType.PartialTurnoutsAndTrades });
                    }, _cts.Token);
                } catch (Exception ex) {
                    // The error text stays in Message and is also kept in the log entry.
                    result.Success = false;
                    Message = $"{ex.Message}\r\n{ex.InnerException?.Message ?? ""}";
                    LoggerService.Instance.Log(LogLevel.Fatal, ex,
                        $"Error calling service for downloading new Turnouts: {StringUtil.SafeTrim(ex.Message)}\r\n{ex.InnerException?.Message ?? ""}", rodeoId: RodeoId);
                }

                // Turnout step complete
                Heading = $"Download step complete, updating Log entries and Screen Display...";
                // On failure the exception text set in the catch is kept; on success any earlier
                // text is cleared before the counts are written.
                if (result.Success) Message = string.Empty;

                int newRecordCnt = 0, newItemCnt = 0, unProcessedCnt = 0;

                // All display building happens only on success. A failed download leaves the
                // current TurnoutsAndTrades collection and view in place.
                if (result.Success) {
                    DownloadComplete = true;

                    // pull out any new Person ID's we need to get member information for
                    List<int> needZensavanPersonIds = new List<int>();

                    // get list of turnouts
                    List<TurnoutTradeListModel> turnoutTradeRecords = result.ResultSet?.FirstOrDefault().DownloadData as List<TurnoutTradeListModel>;

                    // Person IDs are gathered from every record's turnouts, partners, trades (both
                    // sides) and moves, so one member lookup can serve the whole display build.
                    if (turnoutTradeRecords?.Any() == true) {
                        foreach (var record in turnoutTradeRecords) {
                            AddToListIfNotThere(ref needZensavanPersonIds, record.Turnouts?.Select(x => x.PersonId).ToList());
                            // A null PartnerPersonId fails the "> 0" test, so only real partner
                            // IDs reach the list and the "?? 0" fallback is never used.
                            AddToListIfNotThere(ref needZensavanPersonIds, record.Turnouts?.Where(x => x.PartnerPersonId > 0).Select(x => x.PartnerPersonId ?? 0).ToList());
                            AddToListIfNotThere(ref needZensavanPersonIds, record.Trades?.Select(x => x.OriginalPersonId).ToList());
                            AddToListIfNotThere(ref needZensavanPersonIds, record.Trades?.Select(x => x.TradePersonId).ToList());
                            AddToListIfNotThere(ref needZensavanPersonIds, record.Moves?.Select(x => x.PersonId).ToList());
                        }
                    }

                    // Counts only the first record, and takes the first non-null collection in the
                    // order Moves, Turnouts, Trades. For example, if the first record has 3 moves
                    // and 5 turnouts, the count is 3; if Moves is null, it is 5.
                    newRecordCnt = turnoutTradeRecords?.FirstOrDefault()?.Moves?.Count() ?? turnoutTradeRecords?.FirstOrDefault()?.Turnouts?.Count() ?? turnoutTradeRecords?.FirstOrDefault()?.Trades?.Count() ?? 0;

                    Message = newRecordCnt > 0 ? $"Downloaded {newRecordCnt} entries" : "No new turnouts downloaded";

                    // get Event code for turnout records downloaded
                    Dictionary<ZensavanEventIds, string> eventCodeDictionary = new Dictionary<ZensavanEventIds, string>();

                    // This single event list feeds the event code map, the competition event query
                    // and each display item's sort value.
                    List<Event> events = EventService.GetList();

                    foreach (Event evt in events) {
                        // Dictionary.Add throws on a duplicate key, so two events that map to the
                        // same ZENSAVAN event ID would abort the whole display build in the outer
                        // catch.
                        eventCodeDictionary.Add(evt.EventId.ToZensavanEventId(), evt.EventId.GetEventCode());
                    }

                    // get contestant names so that we can build the display information
                    Dictionary<int, string> contestantNameDictionary = new Dictionary<int, string>();

                    // The member lookup is skipped when no person IDs were collected, so the name
                    // map stays empty.
                    if (needZensavanPersonIds.Any()) {
                        List<Member> members = await ContestantService.GetMembersByPersonId(RodeoId, needZensavanPersonIds);

                        if (members?.Any() == true) {
                            foreach (Member member in members) {
                                // Add throws if the service returns the same ZENSAVAN person twice. A
                                // null name is stored as an empty string so the display models
                                // never see null.
                                contestantNameDictionary.Add(member.ZensavanPersonId, member.GetName() ?? "");
                            }
                        }
                    }

                    // get competition event list for display
                    List<ListCompEventModel> eventList = new List<ListCompEventModel>();
                    List<CompetitionEvent> compEvents = await CompetitionEventService.GetByEventRodeo(RodeoId, events.Select(x => x.EventId).ToList(), true, includeCompetitions: true);
                    // A null service result becomes an empty list, so the eventList below stays
                    // empty instead of failing.
                    compEvents = compEvents ?? new List<CompetitionEvent>();

                    if (compEvents?.Any() == true) {
                        // Entries for all competition events are fetched in one call and then
                        // filtered per event inside the loop.
                        List<EventEntry> eventEntries = await EventEntryService.GetByCompetitionEvent(compEvents, true);

                        foreach (CompetitionEvent entry in compEvents) {
                            // GoPositions and ZensavanPersonIds are built by the same filter in the
                            // same order, so index i in each list refers to the same entry.
                            List<int> goPositions = eventEntries.Where(x => x.CompetitionEventId == entry.CompetitionEventId).Select(x => x.GoPosition).ToList() ?? new List<int>();
                            // A member-less entry records person ID 0, which keeps this list the
                            // same length as goPositions.
                            List<int> personIds = eventEntries.Where(x => x.CompetitionEventId == entry.CompetitionEventId).Select(x => x.Member?.ZensavanPersonId ?? 0).ToList() ?? new List<int>();

                            eventList.Add(new ListCompEventModel {
                                CompetitionEventId = entry.CompetitionEventId,
                                ZensavanId = entry.ZensavanId,
                                EventId = entry.EventId,
                                CompetitionId = entry.Competition?.CompetitionId ?? 0,
                                CompetitionNumber = entry.Competition?.CompetitionNumber.ParseNullable() ?? 0,
                                Description = StringUtil.SafeTrim(entry.Competition?.Description) ?? "",
                                GoNumber = entry.GoNumber,
                                GoPositions = goPositions,
                                ZensavanPersonIds = personIds
                            });
                        }
                    }

                    // get Team list for display
                    Dictionary<int, string> teamList = new Dictionary<int, string>();

                    // Teams supply display names for trades and moves. Turnouts are built without
                    // them.
                    List<Team> teams = await TeamService.GetTeamsAsync(RodeoId);

                    if (teams?.Any() == true) {
                        // TeamId is the key, so a duplicate team ID throws from Add and lands in
                        // the outer catch. A null team name is stored as an empty string.
                        foreach (Team team in teams) teamList.Add(team.TeamId, team.Name ?? "");
                    }

                    // build display
                    List<ListTurnoutTradeDisplayModel> displayModels = new List<ListTurnoutTradeDisplayModel>();

                    if (turnoutTradeRecords?.Any() == true) {
                        foreach (TurnoutTradeListModel record in turnoutTradeRecords) {
                            // Each turnout, trade or move is wrapped in its own display type and
                            // then in a shared ListTurnoutTradeDisplayModel, so all three kinds
                            // sit in one list.
                            foreach (TurnoutItemModel turnout in record.Turnouts) {
                                ListTurnoutDisplayModel displayListTurnoutDisplayModel = new ListTurnoutDisplayModel(turnout, eventCodeDictionary, eventList, contestantNameDictionary);
                                ListTurnoutTradeDisplayModel nextModel = new ListTurnoutTradeDisplayModel(displayListTurnoutDisplayModel);

                                // Sort key is the matching event's DisplayOrder, or the enum's
                                // numeric value when no event matches; for example, an unmatched
                                // EventId of 5 sorts as 5.
                                nextModel.EventIdSortValue = events.FirstOrDefault(x => x.EventId == nextModel.EventId)?.DisplayOrder ?? (int)nextModel.EventId;

                                displayModels.Add(nextModel);
                            }

                            foreach (TradeItemModel trade in record.Trades) {
                                // Trades get the team map instead of contestant names. Moves,
                                // below, receive both.
                                ListTradeDisplayModel displayListTradeDisplayModel = new ListTradeDisplayModel(trade, eventCodeDictionary, eventList, teamList);
                                ListTurnoutTradeDisplayModel nextModel = new ListTurnoutTradeDisplayModel(displayListTradeDisplayModel);
                               
                                // Uses the same sort-key rule as turnouts, so trades and turnouts
                                // interleave by event order and then by Time in the OrderBy that
                                // follows.
                                nextModel.EventIdSortValue = events.FirstOrDefault(x => x.EventId == nextModel.EventId)?.DisplayOrder ?? (int)nextModel.EventId;

                                displayModels.Add(nextModel);
                            }

                            foreach (MoveItemModel move in record.Moves) {
                                ListMoveDisplayModel displayListMoveDisplayModel = new ListMoveDisplayModel(move, eventCodeDictionary, eventList, teamList, contestantNameDictionary);
                                ListTurnoutTradeDisplayModel nextModel = new ListTurnoutTradeDisplayModel(displayListMoveDisplayModel);

                                nextModel.EventIdSortValue = events.FirstOrDefault(x => x.EventId == nextModel.EventId)?.DisplayOrder ?? (int)nextModel.EventId;

                                displayModels.Add(nextModel);
                            }
                        }
                    }

                    // sort the list so trades and turnouts are in Event ID order then time/date
                    displayModels = displayModels.OrderBy(x => x.EventIdSortValue).ThenBy(x => x.Time).ToList();

                    // get the log entries for this rodeo
                    List<TurnoutTradeProcessLog> logEntries = await TurnoutsAndTradesService.GetProcessLogsByRodeo(RodeoId);

                    // find any errors in processing turnouts
                    // mark as new if it hasn't been viewed by this rodeo
                    foreach (var displayModel in displayModels) {
                        // compared DB UTC dates to local last viewed date so that we can mark dates before the date the judge/secretary last marked the list viewed
                        displayModel.IsBeforeLastViewedFromServer = 
                            (displayModel.TimeUTC != DateTime.MinValue && displayModel.TimeUTC.ToLocalTime() < LastTurnoutTradeDateViewed);

                        // compare DB UTC to last date the process was run, regardless of the results of the process run
                        displayModel.IsBeforeLastProcessDate =
                            (displayModel.TimeUTC != DateTime.MinValue && displayModel.TimeUTC.ToLocalTime() < LastTurnoutTradeDateProcessed);
                        
                        // get the turnout service model so we can find the associated log entry
                        TurnoutListServiceModel serviceModel = GetTurnoutListServiceModelFromDisplayModel(displayModel);

                        // find error for this process item if present
                        displayModel.AssociatedLogEntry = TurnoutsAndTradesService.FindAssociatedLogEntry(serviceModel, logEntries);

                        // determine if we've seen this item before
                        displayModel.IsNew = displayModel.AssociatedLogEntry == null || displayModel.AssociatedLogEntry.TurnoutTradeProcessLogId == 0;

                        // Both flags start false; items whose log entry is new keep false, and
                        // existing entries overwrite them below. IsNew, set just above, is true
                        // when no log entry was found or the found entry has ID 0. The two date
                        // flags above skip DateTime.MinValue times, so an item with no time is
                        // never marked as before the last view or process date.
                        displayModel.IsProcessed = false;
                        displayModel.IsError = false;

                        // create log entry for new item if required
                        if (displayModel.AssociatedLogEntry.TurnoutTradeProcessLogId == 0) {
                            // A log entry with ID 0 has not been saved, so it is filled in as
                            // viewed now, unprocessed and error-free, then saved.
                            displayModel.AssociatedLogEntry.RodeoId = ActiveRodeo.RodeoId;
                            displayModel.AssociatedLogEntry.FirstViewedDate = DateTime.Now;
                            displayModel.AssociatedLogEntry.LastViewedDate = DateTime.Now;
                            displayModel.AssociatedLogEntry.IsProcessed = false;
                            displayModel.AssociatedLogEntry.ProcessedDate = null;
                            displayModel.AssociatedLogEntry.ErrorResolved = false;
                            displayModel.AssociatedLogEntry.IsError = false;
                            displayModel.AssociatedLogEntry.Error = null;
                            displayModel.AssociatedLogEntry.ErrorResolved = false;

                            // The saved entry returned by the service replaces the local one, so
                            // later steps read the stored values.
                            displayModel.AssociatedLogEntry = await TurnoutsAndTradesService.SaveProcessLog(displayModel.AssociatedLogEntry);
                        } else {
                            // if there's an associated log entry that's not been processed, update that we've viewed that this turnout/trade item
                            if (!displayModel.AssociatedLogEntry.IsError && !displayModel.AssociatedLogEntry.IsProcessed) {
                                // FirstViewedDate is set only once; later downloads update
                                // LastViewedDate alone.
                                if (!displayModel.AssociatedLogEntry.FirstViewedDate.HasValue) {
                                    displayModel.AssociatedLogEntry.FirstViewedDate = DateTime.Now;
                                }

                                // Only entries that are neither processed nor in error get their
                                // view dates updated and saved again.
                                displayModel.AssociatedLogEntry.RodeoId = ActiveRodeo.RodeoId;
                                displayModel.AssociatedLogEntry.LastViewedDate = DateTime.Now;

                                displayModel.AssociatedLogEntry = await TurnoutsAndTradesService.SaveProcessLog(displayModel.AssociatedLogEntry);
                            }

                            // Processed state comes straight from the log entry, whether or not it
                            // was just saved.
                            displayModel.IsProcessed = displayModel.AssociatedLogEntry.IsProcessed;

                            // An entry that is marked both processed and in error shows as
                            // processed, not as an error.
                            displayModel.IsError = displayModel.AssociatedLogEntry.IsError && !displayModel.AssociatedLogEntry.IsProcessed;
                        }

                        // Both start and end take the same ProcessedDate, which is null for an
                        // unprocessed entry.
                        displayModel.ProcessedStart = displayModel.AssociatedLogEntry.ProcessedDate;
                        displayModel.ProcessedEnd = displayModel.AssociatedLogEntry.ProcessedDate;

                        displayModel.ProcessedErrorMessages = new List<string>();

                        // An error message is added only for unprocessed, unresolved errors. An
                        // empty or whitespace-only error text is shown as "Unknown Error".
                        if (!displayModel.AssociatedLogEntry.IsProcessed
                            && displayModel.AssociatedLogEntry.IsError
                            && !displayModel.AssociatedLogEntry.ErrorResolved) {
                            displayModel.ProcessedErrorMessages.Add(
                                !string.IsNullOrWhiteSpace(StringUtil.SafeTrim(displayModel.AssociatedLogEntry.Error))
                                    ? StringUtil.SafeTrim(displayModel.AssociatedLogEntry.Error)
                                    : "Unknown Error");
                        }

                        // Runs after IsProcessed, IsError and ProcessedErrorMessages are set for
                        // this item.
                        SetStatusFromLogEntry(displayModel);
                    }

                    // An item counts only if its kind is currently shown. For example, with
                    // ShowTrades false, a new trade adds nothing to newItemCnt.
                    newItemCnt = displayModels?.Count(x => x.IsNew && (ShowTurnouts || !x.IsTurnout) && (ShowTrades || !x.IsTrade) && (ShowMoves || !x.IsMove)) ?? 0;
                    // New items are excluded here, so an item is never counted as both new and
                    // unprocessed.
                    unProcessedCnt = displayModels?.Count(x => !x.IsProcessed && !x.IsNew && (ShowTurnouts || !x.IsTurnout) && (ShowTrades || !x.IsTrade) && (ShowMoves || !x.IsMove)) ?? 0;
                    TurnoutsAndTrades = new ObservableCollection<ListTurnoutTradeDisplayModel>(displayModels);

                    // save the last downloaded list date
                    try {
                        // The download date is saved, then read back and converted to local time.
                        // This sets LastTurnoutTradeDateViewed, which the next download compares
                        // against. A failure here changes only Message and does not fail the
                        // download.
                        await ApplicationSettingService.SaveRodeoLastTurnoutTradesDownloadDate(SelectedRodeo.RodeoId);

                        LastTurnoutTradeDateViewed = ApplicationSettingService.GetRodeoLastTurnoutTradeListDownload(SelectedRodeo.RodeoId).ToLocalTime();
                    } catch (Exception ex) {
                        Message = $"Could not save turnout date.";

                        LoggerService.Instance.Log(LogLevel.Fatal, ex,
                            $"Error saving the turnout date: {StringUtil.SafeTrim(ex.Message)}\r\n{ex.InnerException?.Message ?? ""}", rodeoId: RodeoId);
                    }

                    // refresh the view
                    _turnoutsAndTradesView = null;
                    
                    // Refresh and the change notification run only when the property returns a
                    // view.
                    if (TurnoutsAndTradesView != null) {
                        TurnoutsAndTradesView.Refresh();

                        NotifyOfPropertyChange(() => TurnoutsAndTradesView);
                    }

                    // SelectedItemsText is raised separately because it is announced even when no
                    // view exists.
                    NotifyOfPropertyChange(() => SelectedItemsText);
                }

                InProgress = false;
                // Reads the backing field, so a null view gives false; for example, a successful
                // download with an empty or missing view leaves HasListItems and HasResults false.
                HasListItems = result.Success && _turnoutsAndTradesView?.IsEmpty == false;
                HasResults = HasListItems;
                Heading = result.Success
                    ? $"{Operation()} Complete"
                    : $"{Operation()} not successful";

                if (result.Success) {
                    // The "no new items" wording is used only when records arrived but none are
                    // new. A download counting 0 records falls to the else branch and reports
                    // "There are 0 new items".
                    if (newRecordCnt > 0 && newItemCnt == 0) {
                        if (unProcessedCnt > 0)
                            Message = $"There are no new items to display from the server, however there are {unProcessedCnt} unprocessed items";
                        else {
                            Message = $"There are no new items to display since the last server refresh";
                        }

                        // Logged at Info level, so a quiet refresh still leaves a trace with the
                        // unprocessed count.
                        LoggerService.Instance.Log(LogLevel.Info, LogTaskType.Download, $"Showing Secretary Turnout list.  No new items from server, showing {unProcessedCnt} unprocessed items.", "TurnoutsAndTradesListView", string.Empty, null, rodeoId: RodeoId);
                    } else {
                        Message = $"There are {newItemCnt} new items since the last server refresh";

                        LoggerService.Instance.Log(LogLevel.Info, LogTaskType.Download, $"Showing Secretary Turnout list.  {newItemCnt} new items from server, there are {unProcessedCnt} unprocessed items.", "TurnoutsAndTradesListView", string.Empty, null, rodeoId: RodeoId);
                    }
                }
            } catch (Exception ex) {
                // The outer catch changes only Heading and the log; Message keeps whatever the
                // last completed step wrote.
                Heading = $"Error: {ex.Message}";
                LoggerService.Instance.Log(LogLevel.Fatal, ex,
                    $"Error calling service or displaying results for downloading new Turnouts: {StringUtil.SafeTrim(ex.Message)}\r\n{ex.InnerException?.Message ?? ""}", rodeoId: RodeoId);
            }

            // Clears the flag on both paths, including when the outer catch has run, so later
            // calls are not blocked by the re-entry guard.
            InProgress = false;
        }
    }
}
