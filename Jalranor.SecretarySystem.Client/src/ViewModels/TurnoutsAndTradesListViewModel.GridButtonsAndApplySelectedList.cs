/*
 * Sends the user's selected turnout, trade and move rows to the turnouts-and-trades service for
 * the current rodeo, and exposes three bindable flags for the grid's buttons. ApplySelectedList
 * refuses to start while another run or save is active, or when there is no rodeo or no selection.
 * It then collects every member number the rows touch, sorts the rows by time and event, and loads
 * the shared lookup lists once. Each row goes to the service with those lists, and the row's
 * outcome is copied back. Child events whose payoffs need recalculating are gathered across rows
 * and published after the loop, followed by a summary that differs when an exception stopped
 * processing.
 */
using System.Linq.Expressions;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Client.Models;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Windows;
using Jalranor.Common;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
	public partial class TurnoutsAndTradesListViewModel : ViewModelBase
	{
		#region Grid Properties
		/// <summary>
		/// Each flag setter raises a property-change notification so that bound button states
		/// update as soon as the value is assigned.
		/// </summary>
		private bool isAssignNumberWithChildEventPartnerButton;
		public bool IsAssignNumberWithChildEventPartnerButton
		{
			get { return isAssignNumberWithChildEventPartnerButton; }
			set
			{
				isAssignNumberWithChildEventPartnerButton = value;
				this.NotifyOfPropertyChange(() => IsAssignNumberWithChildEventPartnerButton);
			}
		}

		private bool isClearNumberWithPartnerButton;
		public bool IsClearNumberWithPartnerButton
		{
			get { return isClearNumberWithPartnerButton; }
			set
			{
				isClearNumberWithPartnerButton = value;
				this.NotifyOfPropertyChange(() => IsClearNumberWithPartnerButton);
			}
		}

		private bool isSelectButtonsEnabled;
		public bool IsSelectButtonsEnabled
		{
			get { return isSelectButtonsEnabled; }
			set
			{
				isSelectButtonsEnabled = value;
				this.NotifyOfPropertyChange(() => IsSelectButtonsEnabled);
			}
		}

		#endregion

		#region Public Functions

		/// <summary>
		/// This is the main method that actually calls the service layer that will process the selected turnout List Items.
		/// </summary>
		public async Task ApplySelectedList()
		{
			// Appends rather than replaces, so the progress text of the run already under way
			// stays visible.
			if (InProgress)
			{
				Message += String.Format("\r\n{0} already in progress, please wait.", Operation().ToLower());
				return;
			}

			if (SaveInProgress)
			{
				Message += String.Format("\r\nThere is already a Save in progress, please wait.");
				return;
			}

			// These two checks replace Heading and Message outright, because no run is active
			// whose text would need keeping.
			if (SelectedRodeo == null)
			{
				Heading = "Error!";
				Message = "Please select a valid rodeo before attempting to apply the selected Turnouts.";
				return;
			}

			if (SelectedCount == 0)
			{
				Heading = "Error!";
				Message = "Please select one or more Turnouts to apply.";
				return;
			}

			// Update UI
			Message = "";
			Heading = String.Format("Applying Selected Turnouts to local database...", Operation().TrimEnd('e'));
			LoggerService.Instance.Log(LogLevel.Info, LogTaskType.TurnoutTradeProcessLog,
				String.Format("Going to apply {0} selected turnouts to local database.", SelectedCount),
				"TurnoutsAndTradesListView", "", null, "", RodeoId);

			// Both flags are set before the first await, so a second call made while this one is
			// suspended is turned away by the checks above. They are reset after the catch, so an
			// exception cannot leave them set.
			DetailedResults = string.Empty;
			SaveInProgress = true;
			InProgress = true;

			// These are declared outside the try so that the catch block and the final summary can
			// still report counts, the current row and the recalculation events.
			List<ListTurnoutTradeDisplayModel> selectedList = new List<ListTurnoutTradeDisplayModel>();
			bool hasExceptions = false;
			int currentOperationNumber = 0;
			int numberOfOperations = 0;
			string newline = Environment.NewLine;
			ListTurnoutTradeDisplayModel currentItem = null;
			List<EventIds> recalcEventIds = new List<EventIds>();

			try
			{
				#region Vars To Store Up-Front Data

				// Get Member Numbers for all Turnout and Trade Items
				List<int> memberNumbers = new List<int>();
				// SelectedItems holds plain objects, and entries that are not display models are
				// skipped by the cast. Member numbers are gathered only when positive and not
				// already in the list, so the member lookup below receives each number once.
				foreach (object selectedItem in SelectedItems)
				{
					ListTurnoutTradeDisplayModel item = selectedItem as ListTurnoutTradeDisplayModel;
					if (item != null)
					{
						selectedList.Add(item);
						if (item.MemberNumber > 0 && !memberNumbers.Contains(item.MemberNumber)) memberNumbers.Add(item.MemberNumber);
						if (item.PartnerMemberNumber > 0 && !memberNumbers.Contains(item.PartnerMemberNumber)) memberNumbers.Add(item.PartnerMemberNumber);

						// The original, trade and partner numbers on the turnout, trade and move
						// sub-items are included, so that the members on both sides of a trade or
						// move are loaded up front.
						if (item.TurnoutItem != null && item.TurnoutItem.OriginalMemberNumber > 0 && !memberNumbers.Contains(item.TurnoutItem.OriginalMemberNumber)) memberNumbers.Add(item.TurnoutItem.OriginalMemberNumber);
						if (item.TurnoutItem != null && item.TurnoutItem.OriginalPartnerMemberNumber > 0 && !memberNumbers.Contains(item.TurnoutItem.OriginalPartnerMemberNumber)) memberNumbers.Add(item.TurnoutItem.OriginalPartnerMemberNumber);
						if (item.TurnoutItem != null && item.TurnoutItem.TradeMemberNumber > 0 && !memberNumbers.Contains(item.TurnoutItem.TradeMemberNumber)) memberNumbers.Add(item.TurnoutItem.TradeMemberNumber);
						if (item.TurnoutItem != null && item.TurnoutItem.TradePartnerMemberNumber > 0 && !memberNumbers.Contains(item.TurnoutItem.TradePartnerMemberNumber)) memberNumbers.Add(item.TurnoutItem.TradePartnerMemberNumber);
						if (item.TradeItem != null && item.TradeItem.OriginalMemberNumber > 0 && !memberNumbers.Contains(item.TradeItem.OriginalMemberNumber)) memberNumbers.Add(item.TradeItem.OriginalMemberNumber);
						if (item.TradeItem != null && item.TradeItem.TradeMemberNumber > 0 && !memberNumbers.Contains(item.TradeItem.TradeMemberNumber)) memberNumbers.Add(item.TradeItem.TradeMemberNumber);
						if (item.TradeItem != null && item.TradeItem.OriginalPartnerMemberNumber > 0 && !memberNumbers.Contains(item.TradeItem.OriginalPartnerMemberNumber)) memberNumbers.Add(item.TradeItem.OriginalPartnerMemberNumber);
						if (item.TradeItem != null && item.TradeItem.TradePartnerMemberNumber > 0 && !memberNumbers.Contains(item.TradeItem.TradePartnerMemberNumber)) memberNumbers.Add(item.TradeItem.TradePartnerMemberNumber);

						if (item.MoveItem != null && item.MoveItem.OriginalMemberNumber > 0 && !memberNumbers.Contains(item.MoveItem.OriginalMemberNumber)) memberNumbers.Add(item.MoveItem.OriginalMemberNumber);
						if (item.MoveItem != null && item.MoveItem.OriginalPartnerMemberNumber > 0 && !memberNumbers.Contains(item.MoveItem.OriginalPartnerMemberNumber)) memberNumbers.Add(item.MoveItem.OriginalPartnerMemberNumber);
						if (item.MoveItem != null && item.MoveItem.TradeMemberNumber > 0 && !memberNumbers.Contains(item.MoveItem.TradeMemberNumber)) memberNumbers.Add(item.MoveItem.TradeMemberNumber);
						if (item.MoveItem != null && item.MoveItem.TradePartnerMemberNumber > 0 && !memberNumbers.Contains(item.MoveItem.TradePartnerMemberNumber)) memberNumbers.Add(item.MoveItem.TradePartnerMemberNumber);

						// For moves, the related people contribute any positive member numbers not
						// already collected.
						if (item.MoveItem != null && item.MoveItem.RelatedPersonModels?.Any() == true)
						{
							IEnumerable<int> memberNumbersOfRelatedPeople = item.MoveItem.RelatedPersonModels
								.Where(x => x.MemberNumber > 0 && !memberNumbers.Contains(x.MemberNumber))
								.Select(x => x.MemberNumber);

							if (memberNumbersOfRelatedPeople != null && memberNumbersOfRelatedPeople.Any()) memberNumbers.AddRange(memberNumbersOfRelatedPeople);
						}
					}
				}

				// Sort List
				selectedList.Sort((x, y) =>
				{
					// Order by Time (Earlier first), then by Event ID (ascending)
					int a = x.Time.CompareTo(y.Time);
					// When two rows share the same time, the lower EventIdSortValue comes first.
					// Rows are processed in this order, and the cached entries are refreshed
					// between rows.
					if (a == 0) a = x.EventIdSortValue.CompareTo(y.EventIdSortValue);
					return a;
				});
				currentOperationNumber = 0;
				// This total includes rows that will be skipped as already processed, so the
				// "Operation X of Y" text counts them too.
				numberOfOperations = selectedList.Count;

				// Get List of all Event Ids
				List<EventIds> rideEventIds = EventService.GetList(null)?.Select(x => x.EventId).ToList();
				if (rideEventIds == null) rideEventIds = new List<EventIds>();

				// Pre Grab Required Data
				List<Event> allEvents = EventService.GetList(rideEventIds);
				List<CompetitionEvent> competitionEvents = await CompetitionEventService.GetByEventRodeo(RodeoId, rideEventIds);
				List<int> competitionEventIds = competitionEvents?.Select(x => x.CompetitionEventId).ToList();
				if (competitionEventIds == null) competitionEventIds = new List<int>();
				List<EventEntry> currentEventEntries = await EventEntryService.GetByCompetitionEvent(competitionEventIds);	// We require this to check for existing Event Entries (in the case of multirides, we want the original with a time, etc.)
				List<Member> existingMembers = await ContestantService.GetMembersByMemberNumber(RodeoId, memberNumbers);
				List<RodeoContestantModel> existingContestants = ContestantService.GetContestantsAtRodeo(ActiveRodeo);
				List<TeamMember> teamMembers = await TeamService.GetTeamMembersForRodeo(ActiveRodeo.RodeoId, TeamTypeIds.Event);

				// Only members actually found contribute ids, so selected numbers with no stored
				// member add nothing to the contestant event and ride result lookups.
				List<int> memberIds = existingMembers?.Select(x => x.MemberId).ToList();
				if (memberIds == null) memberIds = new List<int>();
				List<ContestantEvent> existingContestantEvents = await ContestantEventService.GetByMemberIds(ActiveRodeo.RodeoId, memberIds);
				List<RideResult> existingRideResults = await RideResultService.GetRidesForContestant(ActiveRodeo.RodeoId, memberIds, rideEventIds);
				List<TurnoutTradeProcessLog> turnoutTradeProcessLogs = await TurnoutsAndTradesService.GetProcessLogsByRodeo(ActiveRodeo.RodeoId);

				#endregion

				// Update UI
				foreach (ListTurnoutTradeDisplayModel nextItem in selectedList)
				{
					// Recorded before any await so that, if an exception occurs, the catch can
					// name the row that was being processed.
					currentItem = nextItem;
					currentOperationNumber++;
					string operationMessage = String.Format("Processing {0}", GetProcessingTurnoutOrTradeMessage(nextItem));
					Message = String.Format("Operation {0} of {1}{2}{3}", currentOperationNumber, numberOfOperations, newline, operationMessage);
					LoggerService.Instance.Log(LogLevel.Info, LogTaskType.TurnoutTradeProcessLog,
						String.Format("Processing {0}, Operation {1} of {2}.", GetProcessingTurnoutOrTradeMessage(nextItem), currentOperationNumber, numberOfOperations),
						"TurnoutsAndTradesListView", "", null, "", RodeoId);

					// clear old logs
					nextItem.ProcessedSummaryMessages.Clear();
					nextItem.ProcessedErrorMessages.Clear();
					nextItem.ProcessedLocalEventEntryIDs.Clear();

					// Rows already processed are not sent to the service and are counted as
					// successes in the final totals.
					if (nextItem.IsProcessed)
					{
						nextItem.ProcessedSuccess = true;
						nextItem.ProcessedSummaryMessages.Add(operationMessage);
						nextItem.ProcessedSummaryMessages.Add("This item is already processed, skipping...");
						Message += String.Format("{0}This item is already processed, skipping...", newline);
						continue;
					}

					// The service fills in the success flag, messages and log entry on the service
					// model, and receives the preloaded lists in place of querying them per row.
					TurnoutListServiceModel serviceModel = GetTurnoutListServiceModelFromDisplayModel(nextItem);
					await TurnoutsAndTradesService.ProcessTurnoutOrTradeOrMove(ActiveRodeo.RodeoId, serviceModel, operationMessage,
						currentEventEntries, competitionEvents, existingContestants, existingMembers, teamMembers, allEvents, existingContestantEvents, existingRideResults, turnoutTradeProcessLogs);

					// Copies the service outcome back onto the display row, because the grid and
					// the final summary read the row rather than the service model.
					nextItem.ProcessedSuccess = serviceModel.ProcessedSuccess;
					if (serviceModel.ProcessedErrorMessages?.Any() == true) nextItem.ProcessedErrorMessages.AddRange(serviceModel.ProcessedErrorMessages);
					if (serviceModel.ProcessedSummaryMessages?.Any() == true) nextItem.ProcessedSummaryMessages.AddRange(serviceModel.ProcessedSummaryMessages);

					if (serviceModel.ProcessedSuccess) LoggerService.Instance.Log(LogLevel.Info, LogTaskType.TurnoutTradeProcessLog, "Processing successful", "TurnoutsAndTradesListView", "", null, "", RodeoId);
					else LoggerService.Instance.Log(LogLevel.Error, LogTaskType.TurnoutTradeProcessLog, "Processing not successful due to error" + String.Format("{0}.", serviceModel.ProcessedErrorMessages?.Any() == true ? String.Join(", ", serviceModel.ProcessedErrorMessages) : "Unknown Error"), "TurnoutsAndTradesListView", "", serviceModel.ProcessedErrorMessages, "", RodeoId);

					// Update the Log Entry list locally to optimize for speed
					nextItem.AssociatedLogEntry = serviceModel.AssociatedLogEntry;
					// Sets the row's status from the log entry the service returned, so the
					// process logs do not have to be reloaded.
					SetStatusFromLogEntry(nextItem);

					// Trades, and moves that are neither adds nor deletes, add no recalculation
					// events. Child events are deduplicated across rows, so two turnouts in the
					// same parent event queue its children only once.
					if ((nextItem.IsMove && (nextItem.MoveItem.IsAdd || nextItem.MoveItem.IsDelete))
						|| nextItem.IsTurnout)
					{
						// All parent events are recalced by sanction code on the local machine
						// So all we have to do is tell the payout calc module to get the child
						// events to recalc
						foreach (EventIds currentEventId in EventService.GetMappedChildEvents(nextItem.EventId))
						{
							if (!recalcEventIds.Contains(currentEventId)) recalcEventIds.Add(currentEventId);
						}
					}

					// Update Local list of Event Entries, by removing what was sent, and re-getting these
					if (nextItem.ProcessedLocalEventEntryIDs != null && nextItem.ProcessedLocalEventEntryIDs.Any())
					{
						currentEventEntries.RemoveAll(x => nextItem.ProcessedLocalEventEntryIDs.Contains(x.EventEntryId));
						List<EventEntry> updatedEvents = await EventEntryService.GetList(nextItem.ProcessedLocalEventEntryIDs);
						if (updatedEvents != null && updatedEvents.Any()) currentEventEntries.AddRange(updatedEvents);
					}

					// Appends this row's messages under its progress line, separated by a blank
					// line.
					Message += String.Format("{0}{1}{2}", newline, newline, string.Join($"{newline}", GetProcessedMessages(nextItem)));

					// Tells the view to refresh so that the grid shows this row's new status
					// before the next row starts.
					NotifyOfPropertyChange(() => TurnoutsAndTradesView);
				}

				// Recalculation is requested once per distinct child event, after every row has
				// run. One payoff-update message is published per event on the UI thread.
				if (recalcEventIds.Any())
				{
					Message = "Processing Completed, Payoffs will be recalculated...";
					LoggerService.Instance.Log(LogLevel.Info, LogTaskType.TurnoutTradeProcessLog,
						String.Format("Going to do a recalc of the payouts for {0}.", string.Join(", ", recalcEventIds.Select(x => LegacyUtil.GetEventCode(x)).ToList())),
						"TurnoutsAndTradesListView", "", null, "", RodeoId);

					foreach (EventIds recalcEventId in recalcEventIds)
					{
						EventAggregator.PublishOnUIThread(new UpdateStoredPayoffDataModel(ActiveRodeo.RodeoId, recalcEventId));
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception stops the loop at the current row. Message is replaced with the
				// exception text, which the halted branch below copies into DetailedResults.
				hasExceptions = true;
				Message = String.Format("{0}\r\n{1}", ex.Message, ex.InnerException?.Message ?? "");
				LoggerService.Instance.Log(LogLevel.Error, ex, String.Format("Exception encountered processing Turnouts, on Op #{0} Member #{1} - {2}: {3}\r\n{4}", currentOperationNumber, currentItem?.MemberNumber ?? 0, GetProcessingTurnoutOrTradeMessage(currentItem) ?? "", ex.Message.SafeTrim(), ex.InnerException?.Message ?? ""), String.Format("{0}\r\n{1}", ex.Message.SafeTrim(), ex.InnerException?.Message ?? ""), RodeoId);
			}

			// Reached whether or not an exception occurred, so the in-progress guards are always
			// released.
			SaveInProgress = false;
			InProgress = false;

			// Finalize, clean up
			if (!hasExceptions)
			{
				// For example, with 5 rows, 1 already processed, 3 successes and 1 failure, the
				// heading reads "Processing of 5 operations completed.  4 Successful, 1 Errors."
				int successCount = selectedList?.Count(x => x.ProcessedSuccess) ?? 0;
				int errCount = selectedList?.Count(x => !x.ProcessedSuccess) ?? 0;

				Heading = String.Format("Processing of {0} operations completed.  {1} Successful, {2} Errors. ", numberOfOperations, successCount, errCount);
				// The detailed text lists every row's processed messages, adds the recalculated
				// events when there are any, and closes with "End".
				string finalResults = "Detailed Results:" +
				                      String.Format("{0}--------------------------------------------------------------------------", newline) +
				                      String.Format("{0}", newline) +
				                      String.Format("{0}", string.Join($"{newline}", selectedList.SelectMany(y => GetProcessedMessages(y, true)))) +
				                      (recalcEventIds.Any()
					                      ? String.Format("{0}{1}", newline, newline) +
					                        String.Format("Processing Completed, Payoffs will be recalculated for {0}", string.Join(", ", recalcEventIds.Select(x => x.ToString())))
					                      : "") +
				                      String.Format("{0}{1}End", newline, newline);
				DetailedResults = Heading + String.Format("{0}{1}{2}", newline, newline, finalResults);
				Message = "Click the View Results button to see the Detailed Results";

				// The last-processed date for the rodeo is saved only on this path. A run stopped
				// by an exception leaves the stored date unchanged.
				await ApplicationSettingService.SaveRodeoLastTurnoutTradesProcessedDate(SelectedRodeo.RodeoId);
				LoggerService.Instance.Log(LogLevel.Info, LogTaskType.TurnoutTradeProcessLog, String.Format("Completed processing selected Turnouts.  {0} operations completed, {1} successful, {2} errors.", numberOfOperations, successCount, errCount), "TurnoutsAndTradesListView", "", null, "", RodeoId);
			}
			else
			{
				// These counts cover the whole selected list, including rows after the failing
				// operation that were not reached in this run. For example, a failure on operation
				// 3 of 5 still counts rows 4 and 5.
				int successCount = selectedList?.Count(x => x.ProcessedSuccess) ?? 0;
				int errCount = selectedList?.Count(x => !x.ProcessedSuccess) ?? 0;
				Heading = String.Format("Processing of {0} operations halted due to Error on operation #{1}.  {2} Successful, {3} Errors. ", numberOfOperations, currentOperationNumber, successCount, errCount);
				DetailedResults = Heading + String.Format("{0}{1}{2}", newline, newline, Message);
				Message = "Click the View Results button to see the Detailed Results";

				LoggerService.Instance.Log(LogLevel.Info, LogTaskType.TurnoutTradeProcessLog, String.Format("Processing of {0} Turnout operations halted due to Exception on operation #{1}: {2} successful, {3} errors.", numberOfOperations, currentOperationNumber, successCount, errCount), "TurnoutsAndTradesListView", "", null, "", RodeoId);
			}
			// Runs on both paths, so the View Results button always has text to show after a run
			// that got past the opening checks.
			HasResults = true;
			ShowMessages();
		}
		#endregion
	}
}
