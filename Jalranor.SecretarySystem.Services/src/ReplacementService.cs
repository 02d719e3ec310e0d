/*
 * Handles swapping one contestant for another in a team event and finding who may stand in.
 * Candidates come either from a cloud API or from a local query over members and their contestant
 * events, with trade partners filtered out. Replace threads one unit of work through its helpers.
 * New event entries, any new team, the contestant event and the history row are added to that unit
 * of work and committed by a single SaveChangesAsync at the end. Fees are the exception: they go
 * through FeeMaintenanceService one at a time.
 */
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Enums = Jalranor.Common.Enum;
using System.Data.Entity;
using System.Data.SqlClient;
using Jalranor.Common;
using Jalranor.Common.Logging;
using System.Net.Http;
using Newtonsoft.Json;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Services
{
    public partial class ReplacementService : ServiceBase, IReplacementService
    {

        /// <summary>
        /// Read-only rule message for the header/heeler role check; each get returns the same fixed
        /// text.
        /// </summary>
        public string SameRopingEvent
        {
            get { return "-R6.4.1 Only headers can replace a headers and heelers can replace a heelers"; }
        }
        /// <summary>
        /// Read-only rule message for the limit on replacements in the second and later go rounds;
        /// each get returns the same fixed text.
        /// </summary>
        public string MessageMoreThanTwoReplacementsInSubsequentGos
        {
            get { return "-R6.4.6 - Contestant limited to TWO 2nd or subsequent go round replacements."; }
        }

        /// <summary>
        /// Stores the collaborating services. Replace uses the team, event entry and competition
        /// event services. CreateFees uses the fee configuration and fee maintenance services. The
        /// candidate query uses TeamService for trades.
        /// </summary>
        public ReplacementService(ITradeService tradeService, ITeamService teamService, IEventFeeConfigurationService eventFeeConfigurationService,
                                    IFeeMaintenanceService feeMaintenanceService, ICompetitionEventService competitionEventService, IEventEntryService eventEntryService, IRideResultService rideResultService)
        {
            TradeService = tradeService;
            TeamService = teamService;
            EventFeeConfigurationService = eventFeeConfigurationService;
            FeeMaintenanceService = feeMaintenanceService;
            CompetitionEventService = competitionEventService;
            EventEntryService = eventEntryService;
            RideResultService = rideResultService;
        }
        public ITradeService TradeService { get; }
        public ITeamService TeamService { get; }
        public IEventFeeConfigurationService EventFeeConfigurationService { get; }
        public IFeeMaintenanceService FeeMaintenanceService { get; }
        public ICompetitionEventService CompetitionEventService { get; }
        public IEventEntryService EventEntryService { get; }
        public IRideResultService RideResultService { get; }

        /// <summary>
        /// With showAll the local database query answers, and hasRides, EventId and
        /// originalMemberId matter only on that path. Otherwise the cloud API is asked for
        /// candidates for the rodeo, optionally narrowed to one event. Both paths return the list
        /// ordered by last name, then first name.
        /// </summary>
        public async Task<IEnumerable<ContestantEvent>> GetEligibleTeammateEntries(int rodeoId, bool hasRides = false, Enums.EventIds? EventId = null, int originalMemberId = 0, bool showReplacements = false, bool showAll = false)
        {
            IEnumerable<ContestantEvent> validTeammateEntries;

            if (showAll)
            {
                var allMembers = GetAllEligibleTeammateEntries(rodeoId, hasRides, EventId, originalMemberId);
                return await allMembers;
            }
            // The client is disposed when the block ends, so the body must be fully read inside
            // it.
            using (HttpClient client = Communication.GetClient(Communication.ClientCloud))
            {
                HttpResponseMessage response;

                // Interpolating the enum puts its name in the query string, for example
                // eventId=TRHD, not its numeric value.
                if (EventId == null)
                {
                    response = await client.GetAsync($"api/ReplacementService?rodeoId={rodeoId}");
                }
                else
                {
                    response = await client.GetAsync($"api/ReplacementService?rodeoId={rodeoId}&eventId={EventId}");
                }
                // ToList fills the sequence once here, so the sort below works on an in-memory
                // list and does not re-read the response.
                validTeammateEntries = await response.Content.ReadAsAsync<IEnumerable<ContestantEvent>>();
                validTeammateEntries = validTeammateEntries.ToList();
            }

            return validTeammateEntries.OrderBy(vte => vte.LastName).ThenBy(vte => vte.FirstName);
        }

        /// <summary>
        /// Reads candidates from the local database. It excludes the original member, applies the
        /// card-type and card-level rules in the query, then drops anyone the original member
        /// already has a trade with in this rodeo.
        /// </summary>
        public async Task<IEnumerable<ContestantEvent>> GetAllEligibleTeammateEntries(int rodeoId, bool hasRides = false, Enums.EventIds? eventId = null, int originalMemberId = 0)
        {
            List<ContestantEvent> validTeammateEntries;

            // When no eventId is given, non-Gold/Silver candidates must have an entry in one of
            // these five events.
            var validEventIds = new List<Enums.EventIds>
            {
                Enums.EventIds.TRHD,
                Enums.EventIds.TRHL,
                Enums.EventIds.GB,
                Enums.EventIds.PoleBending,
                Enums.EventIds.LB
            };
            var membersWithRides = new List<int>();
            List<TradeHistory> availibleTrades;
            List<int> membersInTrades;

            // The inner join on originalMemberId returns no rows unless that member exists. When
            // the original member's card type is StickAndReinsState, a candidate must either have
            // a contestant event and card type StickAndReinsWill, or have no contestant event and
            // card type StickAndReinsState. A member appears once per matching contestant event,
            // so Gold and Silver members can appear several times.
            var uow = UnitOfWork;
            {
                // Gold and Silver members may have no contestant entry in this rodeo; other levels
                // must have an entry whose event matches, so for them the event filters below act
                // as inner-join conditions. The rows are read first and the ContestantEvent models
                // are built from them in memory, as EF cannot construct an entity in a query.
                validTeammateEntries = (from row in await (from m in uow.Members
                                               join um in uow.Members on originalMemberId equals um.MemberId
                                               join ce in uow.ContestantEvents
                                               on m.MemberId equals ce.MemberId into mj
                                               from ce in mj.DefaultIfEmpty()
                                               where m.MemberId != originalMemberId &&
                    (um.CardTypeId != Enums.CardTypeIds.StickAndReinsState || ((ce.MemberId != null && m.CardTypeId == Enums.CardTypeIds.StickAndReinsWill) || (ce.MemberId == null && m.CardTypeId == Enums.CardTypeIds.StickAndReinsState))) &&
                                                   (((m.CardLevelId == Enums.CardLevelIds.CardGold ||
                                                   m.CardLevelId == Enums.CardLevelIds.CardSilver))
                                                       ? true
                                                       : (eventId == null)
                                                           ? (ce.RodeoId == rodeoId && validEventIds.Contains(ce.EventId.Value))
                                                           : (ce.RodeoId == rodeoId && ce.EventId == eventId)) &&
                                                   (((m.CardLevelId == Enums.CardLevelIds.CardGold ||
                                                   m.CardLevelId == Enums.CardLevelIds.CardSilver))
                                                       ? true
                                                       : (eventId == null)
                                                           ? validEventIds.Contains(ce.EventId.Value)
                                                           : (ce.EventId == eventId))
                                               select new { m, ce }).ToListAsync()
                                               let m = row.m
                                               let ce = row.ce
                                               select new ContestantEvent()
                                               {
                                                   // A member with no contestant event gets a null
                                                   // EventId and a ContestantNumber of 0.
                                                   CardLevelId = m.CardLevelId,
                                                   MemberId = m.MemberId,
                                                   Member = m,
                                                   EventId = (ce == null) ? null : ce.EventId,
                                                   FirstName = m.FirstName,
                                                   LastName = m.LastName,
                                                   CardLastName = m.CardLastName,
                                                   CardFirstName = m.CardFirstName,
                                                   CardTypeId = m.CardTypeId,
                                                   ContestantNumber = (ce == null)
                                                                           ? 0
                                                                           : ce.ContestantNumber
                                               }).ToList();
                // Trades involving the original member in this rodeo; the other party in each
                // trade is removed from the candidates.
                availibleTrades = this.TeamService.GetTradesForContestant(rodeoId, originalMemberId);

                if (availibleTrades != null && availibleTrades.Any())
                {
                    // Each trade names the other party as destination when the original member is
                    // the source, else as source; Value throws if that side is null.
                    membersInTrades = availibleTrades.Select(t => ((t.SourceMemberId == originalMemberId) ? t.DestinationMemberId : t.SourceMemberId).Value).ToList();
                    // The original member is added to the exclusion list as well, so they can
                    // never be offered as their own replacement.
                    membersInTrades.Add(originalMemberId);
                    validTeammateEntries = validTeammateEntries.Where(vte => membersInTrades.Contains(vte.MemberId) == false).ToList();
                }
            }
            // Same ordering as the API path: last name, then first name.
            return validTeammateEntries.OrderBy(vte => vte.LastName).ThenBy(vte => vte.FirstName);
        }

        /// <summary>
        /// Puts newMember in originalMember's place for competitionEventId. The new member gets
        /// copies of the original entries, and the other team member gets copies of their entries
        /// in the child competition event, all under the new team. It may add a contestant event
        /// and fees, and writes a history row. Any exception is logged and rethrown, and nothing in
        /// the unit of work is saved in that case.
        /// </summary>
        public async Task Replace(Member originalMember, int competitionEventId, Member newMember, int rodeoId, int otherTeamMemberId, int competitionId, int? newTeamId)
        {
            try
            {
                LoggerService.Instance.Audit($"Replacing member {originalMember.MemberId} with new member {newMember.MemberId} for competitionEventId {competitionEventId}", null, rodeoId);

                var uow = UnitOfWork;
                var originalMemberId = originalMember.MemberId;
                // If no entries come back for the original member, the method returns before
                // anything is added or saved.
                var entries = await GetEventEntriesForContestantCompetitionAsync(originalMemberId, competitionEventId, uow, false);
                if (entries == null || !entries.Any())
                {
                    return;
                }

                // The first entry's event decides which event is used for the contestant event,
                // the ride check and the fees.
                var eventId = entries.First().CompetitionEvent.EventId;

                var contestantEvents = await GetContestantEventsForContestant(newMember.MemberId, rodeoId, uow);

                // The old team id goes into the history row; a null TeamId becomes 0.
                int teamId = entries.First().TeamId.GetValueOrDefault();

                TeamMember teamMemberToRetain = null;

                // A caller-supplied newTeamId is used as is. Otherwise an existing team of the new
                // member and the other member is reused, or a new one is built.
                if (!newTeamId.HasValue)
                {
                    Team result = TeamService.AreMembersTeammates(rodeoId, newMember.MemberId, otherTeamMemberId);
                    if (result == null)
                    {
                        // Passing the shared uow means CreateTeam does not save; the team is
                        // committed with everything else at the end.
                        teamMemberToRetain = await CreateTeam(newMember.MemberId, eventId, otherTeamMemberId, rodeoId, uow);
                        newTeamId = teamMemberToRetain.TeamId;
                    }
                    else
                    {
                        newTeamId = result.TeamId;
                    }
                }

                // Each copied entry keeps the original's positions and stock, and its Original*
                // fields are set one past the current maxima. The original entry's
                // CompetitionPosition also moves past the maximum. For example, maxima of go 4 and
                // competition 10 give OriginalGoPosition 5 and OriginalCompetitionPosition 11, and
                // the old entry moves to CompetitionPosition 11.
                foreach (var entry in entries)
                {
                    (int goPosition, int competitionPosition) = await EventEntryService.GetMaxPositions(entry.CompetitionEvent);
                    var entryModel = new EventEntry
                    {
                        MemberId = newMember.MemberId,
                        TeamId = newTeamId,
                        CompetitionEventId = entry.CompetitionEventId,
                        CompetitionPosition = entry.CompetitionPosition,
                        GoPosition = entry.GoPosition,
                        RodeoId = entry.RodeoId,
                        StockId = entry.StockId,
                        OriginalCompetitionPosition = competitionPosition + 1,
                        OriginalGoPosition = goPosition + 1,
                        OriginalCompetitionEventId = entry.OriginalCompetitionEventId
                    };
                    uow.EventEntries.Add(entryModel);
                    entry.CompetitionPosition = competitionPosition + 1;
                }

                // Takes the first child competition event other than competitionEventId. If none
                // exists, child is null and the next line throws, which the catch logs and
                // rethrows.
                var child = (await CompetitionEventService.GetChildCompetitionEventsAsync(rodeoId, await CompetitionEventService.GetCompetitionEvent(competitionEventId))).Where(x => x.CompetitionEventId != competitionEventId).FirstOrDefault();
                var entriesForOtherTeamMember = await GetEventEntriesForContestantCompetitionAsync(otherTeamMemberId, child.CompetitionEventId, uow, false);
                // Same position handling as above, applied to the other team member's entries so
                // they join newTeamId.
                foreach (var entry in entriesForOtherTeamMember)
                {
                    (int goPosition, int competitionPosition) = await EventEntryService.GetMaxPositions(entry.CompetitionEvent);
                    var entryModel = new EventEntry
                    {
                        MemberId = otherTeamMemberId,
                        TeamId = newTeamId,
                        CompetitionEventId = entry.CompetitionEventId,
                        CompetitionPosition = entry.CompetitionPosition,
                        GoPosition = entry.GoPosition,
                        RodeoId = entry.RodeoId,
                        StockId = entry.StockId,
                        OriginalCompetitionPosition = competitionPosition + 1,
                        OriginalGoPosition = goPosition + 1,
                        OriginalCompetitionEventId = entry.OriginalCompetitionEventId
                    };
                    uow.EventEntries.Add(entryModel);
                    entry.CompetitionPosition = competitionPosition + 1;
                }

                // Requires the new member to have at least one contestant event in this rodeo,
                // because their contestant number is taken from the first one.
                if (!contestantEvents.Any(c => c.EventId == eventId))
                {
                    var contestantNumber = contestantEvents.First().ContestantNumber;
                    CreateContestantEvent(newMember, entries.First(x => x.CompetitionEvent != null).CompetitionEvent.EventId, rodeoId, contestantNumber, uow);
                }

                // Whether the original member already has rides in this event in this rodeo.
                var rideResults = uow.Rides.Where(t => t.MemberId == originalMember.MemberId && t.RodeoId == rodeoId
                                                                && t.CompetitionEvent.EventId == eventId).Any();

                // Fees are charged only when some entry has turnout data that adjusts payoff and
                // the original member has no rides in the event.
                if (entries.Any(e => e.TurnoutData != null && e.TurnoutData.AdjustsPayoff) && !rideResults)
                {
                    await CreateFees(eventId, newMember, rodeoId);
                }

                // Create history
                var history = BuildHistory(originalMember, competitionEventId, newMember, rodeoId, teamId, (int)newTeamId);
                // The history row is added last, so it is saved in the same SaveChangesAsync as
                // the entries it describes.
                uow.ReplacementHistories.Add(history);

                // The single commit point for everything added through uow in this method.
                await uow.SaveChangesAsync();
            }
            catch (Exception e)
            {
                LoggerService.Instance.Error(e);
                // A bare throw rethrows the same exception with its original stack trace after
                // logging.
                throw;
            }
        }

        /// <summary>
        /// If the new member has a team in this rodeo, removes them from it when the team has no
        /// ride results. With clearEventEntry set, it also marks their entries for that team for
        /// removal, except entries that have rides. Entry removals are only staged in uow, so the
        /// caller must save it.
        /// </summary>
        private async Task ClearTeamForReplacementMember(Member newMember, int rodeoId, ISecretarySystemUnitOfWork uow, bool clearEventEntry = true)
        {
            Team team = TeamService.GetTeamForMember(rodeoId, newMember.MemberId);
            if (team == null)
            {
                return;
            }
            var fullTeam = await TeamService.GetTeamMembersForTeam(team.TeamId);
            // First throws if the member's own team does not list them.
            var teamMember = fullTeam.First(t => t.MemberId == newMember.MemberId);
            var rideResult = await RideResultService.GetByTeam(team.TeamId);
            if (!rideResult.Any())
            {
                LoggerService.Instance.Audit($"Removing teamMember from team due to replacement", newMember, rodeoId);
                await TeamService.RemoveTeamMember(teamMember.TeamMemberId);
            }

            if (clearEventEntry)
            {
                LoggerService.Instance.Audit($"Removing events for team member due to replacement", newMember, rodeoId);
                var eventEntries = uow.EventEntries.Where(e => e.MemberId == newMember.MemberId
                                                              && e.RodeoId == rodeoId
                                                              && e.TeamId == team.TeamId);
                var rides = uow.Rides.Where(r => r.RodeoId == rodeoId);

                var eeIds = eventEntries.Select(e => e.EventEntryId).ToList();
                // Ids of this member's entries that have rides in the rodeo; those entries are
                // kept.
                var ids = rides.Where(r => eeIds.Contains(r.EventEntryId.Value)).Select(r => r.EventEntryId).ToList();
                uow.EventEntries.RemoveRange(eventEntries.Where(e => !ids.Contains(e.EventEntryId)));
            }
        }

        public Task Undo2(ReplacementHistory history)
        {
            return Task.Factory.StartNew(() =>
            {
            });
        }

        /// <summary>
        /// Builds a team with two members for the rodeo. The other member gets the opposite roping
        /// event (TRHL when eventId is TRHD, otherwise TRHD), and the new member gets eventId. The
        /// sequence number is 1 for TRHD and 2 for anything else. For eventId TRHL, the other
        /// member is TRHD with sequence 1 and the new member is TRHL with sequence 2. The new
        /// member's TeamMember is returned.
        /// </summary>
        public async Task<TeamMember> CreateTeam(int memberId, Enums.EventIds eventId, int otherTeamMemberId, int rodeoId, ISecretarySystemUnitOfWork uowIn)
        {
            ISecretarySystemUnitOfWork uow;
            // With no unit of work supplied, the method uses its own and saves it itself; with one
            // supplied, saving is left to the caller.
            if (uowIn == null)
            {
                uow = UnitOfWork;
            }
            else
            {
                uow = uowIn;
            }

            Team team = uow.Teams.Create();
            team.TeamTypeId = Enums.TeamTypeIds.Event;
            team.RodeoId = rodeoId;
            // The team number is one past the highest in this rodeo, e.g. 7 becomes 8; the rodeo's
            // first team is 1.
            team.Number = (await uow.Teams.Where(t => t.RodeoId == rodeoId).MaxAsync(t => (int?)t.Number) ?? 0) + 1;
            // The name follows the number, for example "Team 8".
            team.Name = "Team " + team.Number;
            uow.Teams.Add(team);
            var teamId = team.TeamId;

            TeamMember teamMember = uow.TeamMembers.Create();
            teamMember.MemberId = otherTeamMemberId;
            teamMember.EventId = eventId == Enums.EventIds.TRHD ? Enums.EventIds.TRHL : Enums.EventIds.TRHD;
            teamMember.SequenceNumber = teamMember.EventId == Enums.EventIds.TRHD ? 1 : 2;
            teamMember.TeamId = teamId;
            uow.TeamMembers.Add(teamMember);
            teamMember = uow.TeamMembers.Create();
            teamMember.MemberId = memberId;
            teamMember.EventId = eventId;
            teamMember.SequenceNumber = teamMember.EventId == Enums.EventIds.TRHD ? 1 : 2;
            teamMember.TeamId = teamId;
            uow.TeamMembers.Add(teamMember);

            // Only the method's own unit of work is saved here.
            if (uowIn == null)
            {
                await uow.SaveChangesAsync();
                teamId = uow.Teams.Max(t => t.TeamId);
            }

            return teamMember;
        }

        /// <summary>
        /// Adds a contestant event for the new member with the given contestant number. It is only
        /// staged; the caller's SaveChangesAsync writes it.
        /// </summary>
        private void CreateContestantEvent(Member newMember, Enums.EventIds competitionEventEventId, int rodeoId, int contestantNumber, ISecretarySystemUnitOfWork uow)
        {
            // Create new contestant event
            var contestantEvent = uow.ContestantEvents.Create();
            contestantEvent.MemberId = newMember.MemberId;
            contestantEvent.EventId = competitionEventEventId;
            contestantEvent.RodeoId = rodeoId;
            contestantEvent.ContestantNumber = contestantNumber;
            uow.ContestantEvents.Add(contestantEvent);
        }

        /// <summary>
        /// Charges the new member the configured fees for the event. It throws when the member has
        /// no card level or no fee configuration matches. It does nothing if the member already has
        /// any fee for this event. Otherwise each fee is added separately through
        /// FeeMaintenanceService, outside the caller's unit of work.
        /// </summary>
        private async Task CreateFees(Enums.EventIds eventId, Member newMember, int rodeoId)
        {
            if (!newMember.CardLevelId.HasValue)
            {
                throw new Exception("Card level not defined for member (ID:" + newMember.MemberId + ").");
            }

            // Complimentary cards are priced as Contestant cards; every other card type is looked
            // up as itself.
            Enums.CardTypeIds cardTypeId = (newMember.CardTypeId == Enums.CardTypeIds.Complimentary) ? Enums.CardTypeIds.Contestant : newMember.CardTypeId;
            List<Enums.CardTypeIds> cardTypeIds = new List<Enums.CardTypeIds> { cardTypeId };
            List<Enums.CardLevelIds> cardLevelIds = new List<Enums.CardLevelIds> { newMember.CardLevelId.Value };
            var fees = await EventFeeConfigurationService.GetAll(rodeoId, eventId, cardTypeIds, cardLevelIds);

            if (!fees.Any())
            {
                throw new Exception("No applicable fees were found. MemberId: " + newMember.MemberId + " EventId: " + eventId);
            }

            var userFees = await FeeMaintenanceService.GetFeesForContestant(rodeoId, newMember.MemberId, false);
            if (userFees.Fees.Any(f => f.EventId == eventId))
            {
                return;
            }
            // Membership-share fees are never charged here, and an NSSA fee is skipped when the
            // member already has one.
            foreach (var fee in fees.Where(x => x.FeeCodeId != Enums.FeeCodeIds.MembershipShareCompetitionEvent))
            {
                // Skip NSSA Fee
                if (fee.FeeCodeId == Enums.FeeCodeIds.NSSA && userFees != null)
                {
                    if (userFees.Fees.Any(f => f.FeeCodeId == Enums.FeeCodeIds.NSSA))
                    {
                        continue;
                    }
                }
                var feeEntity = new Fee
                {
                    MemberId = newMember.MemberId,
                    Amount = fee.Amount,
                    EventId = eventId,
                    FeeCodeId = fee.FeeCodeId,
                    RodeoId = rodeoId
                };
                await FeeMaintenanceService.AddFee(feeEntity);
            }
        }

        /// <summary>
        /// Removes the replacement contestant rows for the listed members in one rodeo. That rodeo
        /// is taken from the first item, so an empty list throws, and items from other rodeos only
        /// contribute their member ids.
        /// </summary>
        public async Task DeleteReplacements(List<ContestantEvent> contestantEvents)
        {
            var uow = UnitOfWork;
            var rodeoId = contestantEvents.First().RodeoId;
            var memberIds = new List<int>();
            foreach (var ce in contestantEvents)
            {
                memberIds.Add(ce.MemberId);
            }
            var replacementContestants = uow.ReplacementContestants.Where(r => memberIds.Contains(r.MemberId) && r.RodeoId == rodeoId);
            uow.ReplacementContestants.RemoveRange(replacementContestants);

            await uow.SaveChangesAsync();
        }

        /// <summary>
        /// All contestant events the member holds in this rodeo, read through the caller's unit of
        /// work.
        /// </summary>
        private Task<List<ContestantEvent>> GetContestantEventsForContestant(int memberId, int rodeoId, ISecretarySystemUnitOfWork uow)
        {
            return uow.ContestantEvents.Where(c => c.MemberId == memberId && c.RodeoId == rodeoId).ToListAsync();
        }
    }
}
