/*
 * Reads and maintains competitions, their per-event sections (CompetitionEvent rows), the flows
 * that link sections, and bracket-based flow overrides, all through the UnitOfWork inherited from
 * ServiceBase. Read methods filter by rodeo, event, go number or bracket and return entities or
 * mapped models. Write methods add, update or remove tracked entities and then call
 * SaveChangesAsync; the flow and override save methods report failure as false instead of
 * throwing. Each flow link carries a ChildType of Source, Through or Destination, and that tag
 * decides how the header, entry-count and explanation methods read a flow. ExplainEventAdvancement
 * combines flows, overrides and sections into a text report, using the private switch helpers at
 * the end to name enum values.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Extensions;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Services
{
    public class CompetitionService : ServiceBase, ICompetitionService
    {
        public List<CompetitionEditModel> GetCompetitionsForRodeo(int activeRodeoId)
        {
            // The first ToList loads the entities so that Copy runs in memory on each one; Entity
            // Framework cannot translate a call to an extension method like Copy into SQL.
            return UnitOfWork.Competitions.Where(i => i.RodeoId == activeRodeoId).ToList().Select(c => c.Copy<Competition, CompetitionEditModel>(true)).ToList();
        }

        public async Task<List<Competition>> GetCompetitionsForRodeoAsync(int activeRodeoId)
        {
            // A rodeo id of zero or below returns an empty list without querying the database.
            if (activeRodeoId <= 0)
            {
                return new List<Competition>();
            }

            return await UnitOfWork.Competitions.Where(i => i.RodeoId == activeRodeoId).ToListAsync();
        }

        public async Task<List<CompetitionEvent>> GetCompetionsForRodeoEvent(int activeRodeoId, EventIds eventId)
        {
            // Include loads each section's Competition with the same query, so callers can read it
            // without further round trips.
            return await UnitOfWork.CompetitionEvents.Where(i => i.RodeoId == activeRodeoId && i.EventId == eventId).Include(c => c.Competition).ToListAsync();
        }

        public async Task<List<Competition>> GetCompetitionsWithoutEvent(int activeRodeoId, EventIds eventId)
        {
            // Loads the sections that already exist for this event so their competitions can be
            // excluded.
            List<CompetitionEvent> compEvents = await GetCompetionsForRodeoEvent(activeRodeoId, eventId);
            // ceIds is a deferred projection over the list already in memory. It is enumerated
            // when the next query is built and becomes an IN list in the SQL.
            IEnumerable<int> ceIds = compEvents.Select(s => s.CompetitionId);
            // Returns the rodeo's competitions that have no section for the event. Example: if the
            // event has sections only in competitions 3 and 5, every other competition of the
            // rodeo is returned.
            return await UnitOfWork.Competitions.Where(c => c.RodeoId == activeRodeoId && !ceIds.Contains(c.CompetitionId)).ToListAsync();
        }

        public List<CompetitionEvent> CompetitionForRodeoEvent(int activeRodeoId, List<EventIds> eventIds, int competitionId)
        {
            // eventIds becomes an IN list, so an empty list matches no rows and the result is
            // empty.
            return UnitOfWork.CompetitionEvents.Where(i => i.RodeoId == activeRodeoId && eventIds.Contains(i.EventId) && i.CompetitionId == competitionId).Include(x => x.Competition).ToList();
        }

        public List<CompetitionEvent> CompetitionsForRodeoEventGo(int activeRodeoId, List<EventIds> eventIds, int goNumber)
        {
            // Matches on go number across all listed events and loads both Competition and Event
            // for every section found.
            return UnitOfWork.CompetitionEvents.Where(i => i.RodeoId == activeRodeoId && eventIds.Contains(i.EventId) && i.GoNumber == goNumber).Include(c => c.Competition).Include(c => c.Event).ToList();
        }

        public async Task<List<CompetitionEvent>> SectionsForCompetition(int competitionId, EventIds eventId, int goNumber)
        {
            // Has no rodeo filter; the competition id alone scopes the sections to one rodeo.
            return await UnitOfWork.CompetitionEvents.Where(i => i.CompetitionId == competitionId && i.EventId == eventId && i.GoNumber == goNumber).Include(c => c.Competition).ToListAsync();
        }

        /// <summary>
        /// Returns the largest Entries value among source event flows of this flow for the event,
        /// not a sum. Sections with BracketId 0 count as part of every bracket. Max on an empty
        /// sequence throws, so the Any check makes "no matching flows" come back as 0.
        /// </summary>
        public int EntryCountForBracket(int activeRodeoId, int eventId, int bracketId, int flowId)
        {
            var retVal = 0;
            var uow = UnitOfWork;
            // The join pairs each flow link with its section, so the bracket and event filters
            // test the section while Entries is read from the link. Example: for bracketId 2,
            // Source links with Entries 4 (bracket 2) and 6 (bracket 0) give 6.
            var entryCount = from cef in uow.CompetitionEventFlows
                             join ce in uow.CompetitionEvents
                             on cef.CompetitionEventId equals ce.CompetitionEventId
                             where cef.CompetitionFlowId == flowId && cef.ChildType == EventFlowChildType.Source && (ce.BracketId == bracketId || ce.BracketId == 0) && ce.EventId == (EventIds)eventId
                             select cef.Entries;
            // entryCount is still an unexecuted query, so Any and Max each send a separate query
            // to the database.
            if (entryCount.Any())
            {
                retVal = entryCount.Max();
            }
            return retVal;
        }

        public List<EventEntry> GetEventEntriesForBracket(int rodeoId, EventIds eventId, int bracketId)
        {
            // Entries are kept when their turnout data does not adjust payoff or when
            // TurnoutCodeId is null. An entry is left out only when it has a turnout code and
            // AdjustsPayoff is true.
            return UnitOfWork.EventEntries
                .Include(e => e.Member)
                .Where(e => e.RodeoId == rodeoId
                    && e.CompetitionEvent.EventId == eventId
                    && e.CompetitionEvent.BracketId == bracketId
                    && (!e.TurnoutData.AdjustsPayoff || e.TurnoutCodeId == null))
                .ToList();
        }

        public async Task<List<CompetitionFlowHeaderModel>> CompetitionFlowsForRodeo(int activeRodeoId, List<EventIds> eventIds)
        {
            // One header row per event flow link whose section belongs to the rodeo and one of
            // the events. The source and destination go types are the earliest go types among
            // the flow's Source and Destination sections.
            var flowData = await UnitOfWork.CompetitionEventFlows
                .Where(cef => cef.CompetitionEvent.RodeoId == activeRodeoId && eventIds.Contains(cef.CompetitionEvent.EventId))
                .Include(cef => cef.CompetitionFlow)
                .Include(cef => cef.CompetitionEvent.Competition)
                .ToListAsync();
            // Builds the rows in memory from flowData. For each row, the go types are found by
            // scanning flowData again for rows with the same flow id. DefaultIfEmpty substitutes
            // the row's own section go type, so Min does not throw when the flow has no Source or
            // no Destination links. Min compares enum members by their underlying values. The
            // null-conditional Competition access gives a null name and a sequence of 0 when no
            // competition is loaded. Rows are sorted by flow number and then by competition
            // sequence.
            List<CompetitionFlowHeaderModel> retVal = flowData
                .Select(s => new CompetitionFlowHeaderModel
                {
                    RodeoId = s.CompetitionFlow.RodeoId,
                    FlowNumber = s.CompetitionFlow.FlowNumber,
                    CompetitionFlowId = s.CompetitionFlowId,
                    CompetitionChildType = s.ChildType,
                    SourceGoType = flowData.Where(f => f.CompetitionFlowId == s.CompetitionFlowId && f.ChildType == EventFlowChildType.Source).Select(f => f.CompetitionEvent.GoType).DefaultIfEmpty(s.CompetitionEvent.GoType).Min(),
                    DestinationGoType = flowData.Where(f => f.CompetitionFlowId == s.CompetitionFlowId && f.ChildType == EventFlowChildType.Destination).Select(f => f.CompetitionEvent.GoType).DefaultIfEmpty(s.CompetitionEvent.GoType).Min(),
                    CompetitionEventFlowId = s.CompetitionEventFlowId,
                    CompetitionEventId = s.CompetitionEventId,
                    CompetitionName = s.CompetitionEvent.Competition?.Description,
                    BracketNumber = s.CompetitionEvent.BracketId,
                    Entries = s.Entries,
                    Order = s.CompetitionFlow.FillOrder,
                    Placement = s.CompetitionFlow.PlacementType,
                    CompetitionEventIds = new List<int> { s.CompetitionEventId },
                    CompetitionId = s.CompetitionEvent.CompetitionId,
                    GoNumber = s.CompetitionEvent.GoNumber,
                    Sequence = s.CompetitionEvent.Competition?.SequenceNumber ?? 0,
                    BackToBack = s.CompetitionFlow.BackToBack
                })
                .OrderBy(s => s.FlowNumber).ThenBy(s => s.Sequence)
                .ToList();
            return retVal;
        }

        public List<CompetitionFlowHeaderModel> CompetitionFlowOverridesForRodeo(int activeRodeoId, List<EventIds> eventIds)
        {
            // Each group that finds sections on both sides adds one Source row and then one
            // Destination row for each distinct destination bracket.
            var retVal = new List<CompetitionFlowHeaderModel>();

            //Query database to get added instances
            var allOverrides = UnitOfWork.CompetitionEventFlowOverrides.Where(cef => cef.RodeoId == activeRodeoId && eventIds.Contains(cef.EventId ?? 0));
            //Setup gouping based off of bracket
            var groupedByDestinationOverride = allOverrides.GroupBy(cef => new { cef.SourceBracketId, cef.FlowNumber }, c => c).OrderBy(s => s.Key).ToList();
            // Groups are keyed on (SourceBracketId, FlowNumber), so one group holds the overrides
            // that send one source bracket through one flow number, possibly to several
            // destination brackets.
            foreach (var orGroup in groupedByDestinationOverride)
            {
                // Every member shares the group key, so this sequence repeats one source bracket
                // id. It is enumerated again inside the queries below as an IN list.
                var sourceBracketIds = orGroup.Select(c => c.SourceBracketId);
                // Destination bracket ids can differ within a group, which is why destination
                // sections are gathered from several brackets.
                var destinationBracketIds = orGroup.Select(c => c.DestinationBracketId);
                var or = new CompetitionFlowHeaderModel();
                // The two section queries run once per group, so database round trips grow with
                // the number of groups.
                var sourceCEs = UnitOfWork.CompetitionEvents.Where(c => c.RodeoId == activeRodeoId && sourceBracketIds.Contains(c.BracketId) && eventIds.Contains(c.EventId)).ToList();
                var destCEs = UnitOfWork.CompetitionEvents.Where(c => c.RodeoId == activeRodeoId && destinationBracketIds.Contains(c.BracketId) && eventIds.Contains(c.EventId)).ToList();
                // All members share the key's SourceBracketId, so this takes the first override's
                // FlowNumber. A null FlowNumber becomes 0 through GetValueOrDefault.
                var FlowNum = orGroup.FirstOrDefault(r => r.SourceBracketId == sourceBracketIds.First())?.FlowNumber ?? orGroup.First().FlowNumber;
                // A group whose source or destination brackets match no sections of the listed
                // events produces no rows at all.
                if (sourceCEs.Any() && destCEs.Any())
                {
                    // Min runs over the loaded list and picks the go type with the smallest
                    // underlying value among the matched sections.
                    or.SourceGoType = sourceCEs.Min(s => s.GoType);
                    or.DestinationGoType = destCEs.Min(s => s.GoType);
                    // One Source row stands for all source sections of the group.
                    // CompetitionEventIds carries them all, while the single-id fields take the
                    // first source section.
                    or.CompetitionChildType = EventFlowChildType.Source;
                    or.FlowNumber = FlowNum.GetValueOrDefault();
                    or.RodeoId = orGroup.First().RodeoId;
                    // These rows are built from overrides rather than from stored flow records, so
                    // both flow ids are 0.
                    or.CompetitionFlowId = 0;
                    or.CompetitionEventFlowId = 0;
                    or.CompetitionEventId = sourceCEs.First().CompetitionEventId;
                    or.GoNumber = sourceCEs.First().GoNumber;
                    or.CompetitionEventIds = sourceCEs.Select(s => s.CompetitionEventId).ToList();
                    or.CompetitionId = sourceCEs.First().CompetitionId;
                    or.BracketNumber = sourceCEs.First().BracketId;
                    // Overrides carry no entry count, so Entries is 0 on every synthesized row.
                    or.Entries = 0;
                    or.Order = orGroup.First().FillOrder;
                    or.Placement = orGroup.First().PlacementType;
                    retVal.Add(or);
                    // Example: destination sections in brackets 4, 4 and 5 give two Destination
                    // rows, with BracketNumber 4 and 5.
                    var distinctBracketNumbers = destCEs.Select(c => c.BracketId).Distinct();
                    foreach (var distinctCombinedBracketId in distinctBracketNumbers)
                    {
                        or = new CompetitionFlowHeaderModel();
                        // When the earliest destination go type is Jalranor, the source type is
                        // reported as Jalranor as well. Otherwise the real earliest source go type
                        // is used.
                        or.SourceGoType = destCEs.Min(s => s.GoType) == GoType.Jalranor ? GoType.Jalranor : sourceCEs.Min(s => s.GoType);
                        or.DestinationGoType = destCEs.Min(s => s.GoType);
                        or.CompetitionChildType = EventFlowChildType.Destination;
                        or.FlowNumber = FlowNum.GetValueOrDefault();
                        or.RodeoId = orGroup.First().RodeoId;
                        or.CompetitionFlowId = 0;
                        or.CompetitionEventFlowId = 0;
                        // The single-id fields take the first destination section overall, not the
                        // first one in this bracket. With brackets 4 and 5, both rows carry the
                        // same CompetitionEventId, GoNumber and CompetitionId and differ only in
                        // BracketNumber.
                        or.CompetitionEventId = destCEs.First().CompetitionEventId;
                        or.GoNumber = destCEs.First().GoNumber;
                        // Each Destination row lists every destination section of the group,
                        // whatever its bracket.
                        or.CompetitionEventIds = destCEs.Select(s => s.CompetitionEventId).ToList();
                        or.CompetitionId = destCEs.First().CompetitionId;
                        or.BracketNumber = distinctCombinedBracketId;
                        or.Entries = 0;
                        or.Order = orGroup.First().FillOrder;
                        or.Placement = orGroup.First().PlacementType;
                        retVal.Add(or);
                    }
                }
            }
            return retVal;
        }

        public async Task<List<CompetitionFlow>> CompetitionFlowsForRodeo(int activeRodeoId, int eventId)
        {
            // A flow is returned when it belongs to the rodeo and at least one of its links points
            // at a section of this event. The Include is not filtered, so every link of the flow
            // and its section is loaded, including links for other events.
            return await UnitOfWork.CompetitionFlows.Include(c => c.CompetitionEventFlows.Select(x => x.CompetitionEvent)).Where(cf => cf.CompetitionEventFlows.Any(c => (c.CompetitionEvent.EventId == (EventIds)eventId) && cf.RodeoId == activeRodeoId)).ToListAsync();
        }

        public List<CompetitionFlow> CompetitionFlowsForRodeo(int activeRodeoId, int eventId, GoType goType)
        {
            // Same as the async overload, with an added requirement that the matching section has
            // the given go type. All of the flow's links are still loaded.
            return UnitOfWork.CompetitionFlows.Include(c => c.CompetitionEventFlows.Select(x => x.CompetitionEvent)).Where(cf => cf.RodeoId == activeRodeoId && cf.CompetitionEventFlows.Any(c => c.CompetitionEvent.EventId == (EventIds)eventId && c.CompetitionEvent.GoType == goType)).ToList();
        }

        public async Task<CompetitionFlow> GetCompetitionFlow(int flowId)
        {
            // Loads the flow's links but not their sections, and returns null when no flow has
            // this id.
            return await UnitOfWork.CompetitionFlows.Where(f => f.CompetitionFlowId == flowId).Include(f => f.CompetitionEventFlows).FirstOrDefaultAsync();
        }

        public async Task<List<CompetitionEventFlowOverride>> CompetitionFlowOverridesForRodeo(int activeRodeoId, int eventId)
        {
            // EventId is nullable on overrides; an override with no event never equals the cast
            // value, so it is not returned.
            return await UnitOfWork.CompetitionEventFlowOverrides.Where(cf => cf.RodeoId == activeRodeoId && cf.EventId == (EventIds)eventId).ToListAsync();
        }

        public Competition GetCompetition(int competitionId)
        {
            // Returns null when no competition has this id.
            return UnitOfWork.Competitions.FirstOrDefault(i => i.CompetitionId == competitionId);
        }

        public async Task<CompetitionEditModel> AddOrUpdateAsync(CompetitionEditModel competition)
        {
            // A null model or a rodeo id of zero or below returns null without any save.
            if (competition == null || competition.RodeoId <= 0)
            {
                return null;
            }

            var uow = UnitOfWork;
            Competition entity;
            // A positive id means update: the stored entity is loaded and the model's values are
            // copied onto it. SingleOrDefaultAsync throws if more than one row matches.
            if (competition.CompetitionId > 0)
            {
                entity = await uow.Competitions.SingleOrDefaultAsync(c => c.CompetitionId == competition.CompetitionId);
                competition.Copy(entity, true);
            }
            else
            {
                // A new competition goes after the rodeo's current highest sequence number. The
                // cast to decimal? makes MaxAsync return null for a rodeo with no competitions,
                // and ?? 0 then gives the first competition sequence 1. Example: sequences 1, 2
                // and 3 give the new competition 4.
                entity = competition.Copy<CompetitionEditModel, Competition>(true);
                var comps = uow.Competitions.Where(c => c.RodeoId == competition.RodeoId);
                var sequenceNumber = await comps.MaxAsync(c => (decimal?)c.SequenceNumber) ?? 0;
                // Collects every competition that shares the current highest sequence number; more
                // than one id is possible when sequence numbers repeat.
                var competitionIds = await comps.Where(c => c.SequenceNumber == sequenceNumber).Select(c => c.CompetitionId).ToListAsync();
                await uow.CompetitionEvents.Where(ce => competitionIds.Contains(ce.CompetitionId)).ToListAsync();
                entity.SequenceNumber = sequenceNumber + 1;
                uow.Competitions.Add(entity);
            }

            // One save covers both paths. The returned model is mapped from the saved entity
            // rather than being the model that was passed in.
            await uow.SaveChangesAsync();
            return entity.Copy<Competition, CompetitionEditModel>(true);
        }

        private async Task AddEventData(CompetitionEditModel competition, Competition entity, ISecretarySystemUnitOfWork uow, IReadOnlyCollection<CompetitionEvent> competitionEvents)
        {
            // Flow numbers continue from the highest FlowNumber in the whole table, not only this
            // rodeo's, and each event takes the next one. Example: a highest value of 12 gives 13
            // to the first event, 14 to the next, and so on.
            var flowNumber = await uow.CompetitionFlows.MaxAsync(f => f.FlowNumber) + 1;
            //get how many events there are
            var events = Enum.GetValues(typeof(EventIds));
            // Creates one section and one flow for each event value, so adding an EventIds member
            // changes how many rows this creates.
            foreach (EventIds id in events)
            {
                // Unknown is not a real event, so no section or flow is created for it.
                if (id == EventIds.Unknown)
                {
                    continue;
                }

                // The new section takes its go number, go type and rodeo from the model and its
                // competition from the saved entity, so entity.CompetitionId must already be set
                // before this is called.
                var ce = new CompetitionEvent
                {
                    EventId = id,
                    CompetitionId = entity.CompetitionId,
                    GoNumber = competition.GoNumber,
                    GoType = competition.GoType,
                    RodeoId = competition.RodeoId,
                };
                uow.CompetitionEvents.Add(ce);
                // Each event gets its own flow, carrying the advancement, fill, placement and
                // top-N settings from the model.
                var flow = new CompetitionFlow
                {
                    RodeoId = entity.RodeoId,
                    FlowNumber = flowNumber++,
                    AdvancementType = competition.AdvancementType,
                    FillOrder = competition.FillOrder,
                    PlacementType = competition.PlacementType,
                    BackToBack = competition.BackToBack,
                    AdvanceTopN = competition.AdvanceTopN,
                    AdvanceValue = competition.AdvanceValue
                };
                //need to save now, after first save ID will be avaialble.
                uow.CompetitionFlows.Add(flow);

                //adds all of the competition events for all brackets
                foreach (var compEvent in competitionEvents.Where(e => e.EventId == id))
                {
                    // Source links point every existing section of this event at the new flow, with
                    // AdvanceTopN as their entry count.
                    uow.CompetitionEventFlows.Add(new CompetitionEventFlow
                    {
                        CompetitionEventId = compEvent.CompetitionEventId,
                        CompetitionFlow = flow,
                        Entries = competition.AdvanceTopN,
                        ChildType = EventFlowChildType.Source
                    });
                }

                // This save gives the new section its CompetitionEventId. The Destination link
                // below copies that id, so without this save it would still hold the default
                // value.
                await uow.SaveChangesAsync();

                //This adds the one to the new competition
                uow.CompetitionEventFlows.Add(new CompetitionEventFlow
                {
                    CompetitionEventId = ce.CompetitionEventId,
                    CompetitionFlow = flow,
                    Entries = competition.AdvanceTopN,
                    ChildType = EventFlowChildType.Destination
                });

                // The Destination link ties the new section to the same flow, so each event ends
                // with its existing sections as Sources and the new section as the Destination.
                // Each event costs two saves.
                await uow.SaveChangesAsync();
            }
        }

        public async Task DeleteAsync(int competitionId)
        {
            // The audit line is written before the lookup, so it is logged even when no
            // competition has this id.
            LoggerService.Instance.Audit($"Deleting competition {competitionId}");

            var uow = UnitOfWork;
            // A missing id is ignored without error and nothing is saved.
            var competition = await uow.Competitions.SingleOrDefaultAsync(c => c.CompetitionId == competitionId);
            if (competition != null)
            {
                uow.Competitions.Remove(competition);
                await uow.SaveChangesAsync();
            }
        }

        public Task<List<Competition>> GetCompetitionsForContestantAsync(int rodeoId, int memberId)
        {
            // Distinct returns each competition once even when the member has several entries in
            // it; the result is then sorted by sequence number.
            return UnitOfWork.EventEntries.Include(e => e.CompetitionEvent).Include(e => e.CompetitionEvent.Competition).Where(e => e.MemberId == memberId && e.RodeoId == rodeoId).Select(e => e.CompetitionEvent.Competition).Distinct().OrderBy(c => c.SequenceNumber).ToListAsync();
        }


        /// <summary>
        /// This is for adding competitions to a car or recording a car so that it can't be duplicated.
        /// </summary>
        /// <param name="rodeoId"></param>
        /// <param name="memberId"></param>
        /// <param name="eventIds"></param>
        /// <returns></returns>
        public async Task<List<Models.CompetitionModel>> GetNonCompetedCompetitionsForContestant(int rodeoId, int memberId, List<EventIds> eventIds)
        {

            // This gets all CompEvents for the performer/rodeo.
            var CompEvts = UnitOfWork.EventEntries
                .Include(e => e.CompetitionEvent).Where(e => e.MemberId == memberId && e.RodeoId == rodeoId && eventIds.Contains(e.CompetitionEvent.EventId)).Select(e=>e.CompetitionEvent.CompetitionEventId).ToList();
            // This gets all Go sections of the competition that has been done already.
            var RideCE = UnitOfWork.Rides.Where(x => CompEvts.Contains(x.CompetitionEventId ?? 0) && x.MemberId == memberId && x.RodeoId == rodeoId).Select(x => x.CompetitionEventId).ToList();
            // this gets a list of CE that don't have a value.
            var validCompEvts = CompEvts.Where(x => !RideCE.Contains(x)).ToList();
            
            // Three queries run in turn: the member's section ids, the ones that already have
            // rides, and then the entries in the remaining sections. Example: entries in sections
            // 10, 11 and 12 with a ride only in 11 return models for 10 and 12. There is no
            // Distinct, so a competition appears once for each remaining entry.
            return await UnitOfWork.EventEntries.Include(e => e.CompetitionEvent).Include(e => e.CompetitionEvent.Competition).Where(e => validCompEvts.Contains(e.CompetitionEventId ?? 0) && e.RodeoId == rodeoId && e.MemberId == memberId)
                .Select(e => new Models.CompetitionModel
                {
                    CompetitionId = e.CompetitionEvent.Competition.CompetitionId,
                    GoNumber = e.CompetitionEvent.GoNumber,
                    CompetitionType = e.CompetitionEvent.Competition.CompetitionType,
                    SequenceNumber = e.CompetitionEvent.Competition.SequenceNumber,
                    CompetitionNumber = e.CompetitionEvent.Competition.CompetitionNumber,
                    RodeoId = e.CompetitionEvent.Competition.RodeoId,
                    StartDate = e.CompetitionEvent.Competition.StartDate,
                    Description = e.CompetitionEvent.Competition.Description
                })
                .OrderBy(c => c.SequenceNumber).ToListAsync();
        }

        public Task<List<Competition>> GetCompetitionsForContestantAsync(int rodeoId, int memberId, List<EventIds> eventIds)
        {
            // Unlike the two-argument overload, there is no Distinct, so a competition repeats
            // once for each matching entry the member has in it.
            return UnitOfWork.EventEntries
                .Include(e => e.CompetitionEvent).Include(e => e.CompetitionEvent.Competition)
                .Where(e => e.MemberId == memberId && e.RodeoId == rodeoId && eventIds.Contains(e.CompetitionEvent.EventId))
                .Select(e => e.CompetitionEvent.Competition)
                .OrderBy(c => c.SequenceNumber).ToListAsync();
        }

        public async Task DeleteCompetitionFlow(int competitionFlowId)
        {
            LoggerService.Instance.Audit($"Deleting competition flow {competitionFlowId}");

            var uow = UnitOfWork;
            // Removes only the flow row itself; this method does not remove its links itself. A
            // missing id does nothing.
            var competitionFlow = await uow.CompetitionFlows.SingleOrDefaultAsync(c => c.CompetitionFlowId == competitionFlowId);
            if (competitionFlow != null)
            {
                uow.CompetitionFlows.Remove(competitionFlow);
                await uow.SaveChangesAsync();
            }
        }

        public async Task DeleteCompetitionEventFlows(int competitionFlowId)
        {
            LoggerService.Instance.Audit($"Deleting competition event flows for CompetitionFlowId {competitionFlowId}");

            var uow = UnitOfWork;
            // Loads every link of the flow, whatever its child type, and removes each one.
            List<CompetitionEventFlow> competitionEventFlows = await uow.CompetitionEventFlows.Where(c => c.CompetitionFlowId == competitionFlowId).ToListAsync();
            if (competitionEventFlows != null)
            {
                foreach (var ce in competitionEventFlows)
                {
                    uow.CompetitionEventFlows.Remove(ce);
                }
                // An empty list still reaches SaveChangesAsync, which then has nothing to write.
                await uow.SaveChangesAsync();
            }
        }

        public async Task DeleteCompetitionEventFlowOverride(int competitionEventFlowOverrideId)
        {
            LoggerService.Instance.Audit($"Deleting competition flow override {competitionEventFlowOverrideId}");

            var uow = UnitOfWork;
            // A missing id is ignored and nothing is saved.
            var ceFlow = await uow.CompetitionEventFlowOverrides.SingleOrDefaultAsync(c => c.CompetitionEventFlowOverrideId == competitionEventFlowOverrideId);
            if (ceFlow != null)
            {
                uow.CompetitionEventFlowOverrides.Remove(ceFlow);
                await uow.SaveChangesAsync();
            }
        }

        public async Task<bool> SaveCompetitionFlow(List<CompetitionFlow> models)
        {
            var repo = UnitOfWork;
            foreach (var model in models)
            {
                // The lookup by id comes first; the flow-number lookup is used only when no flow
                // has the model's id.
                var comFlow = repo.CompetitionFlows.FirstOrDefault(c => c.CompetitionFlowId == model.CompetitionFlowId);
                if (comFlow == null)
                {
                    //sometimes the id is negative from the client that we assign, so we should search for the flow number as well if we don't find the id.  This will happen a lot on new saves.
                    comFlow = repo.CompetitionFlows.FirstOrDefault(c => c.FlowNumber == model.FlowNumber && c.RodeoId == model.RodeoId);
                }
                // add is true only when neither the id nor the (FlowNumber, RodeoId) lookup finds
                // a stored flow.
                var add = comFlow == null;
                LoggerService.Instance.Audit(add ? "Add Competition flow" : $"Saving Competition flow {model.CompetitionFlowId}");
                if (add)
                {
                    // DbSet.Add marks the model and every entity it references as added, so the
                    // model's CompetitionEventFlows are inserted with it.
                    repo.CompetitionFlows.Add(model);
                }
                else
                {
                    comFlow.AdvancementType = model.AdvancementType;
                    comFlow.PlacementType = model.PlacementType;
                    comFlow.FillOrder = model.FillOrder;
                    comFlow.AdvanceValue = model.AdvanceValue;
                    // FlowNumber is overwritten as well, so a flow found by id can be renumbered
                    // by this save.
                    comFlow.FlowNumber = model.FlowNumber;
                    comFlow.AdvanceTopN = model.AdvanceTopN;
                    comFlow.BackToBack = model.BackToBack;
                    // Incoming links are always added as new rows pointed at the matched flow's
                    // id. None of the flow's current links are updated or removed here.
                    foreach (var flow in model.CompetitionEventFlows)
                    {
                        flow.CompetitionFlowId = comFlow.CompetitionFlowId;
                        // This catch only covers errors raised by Add itself. Failures when
                        // writing to the database surface in the save below.
                        try
                        {
                            repo.CompetitionEventFlows.Add(flow);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }
                    }
                }
            }

            // A single save covers every model in the list. On failure the error is logged and
            // false is returned instead of throwing.
            try
            {
                await repo.SaveChangesAsync();
            }
            catch (Exception e)
            {
                LoggerService.Instance.Error(e);
                return false;
            }

            return true;
        }

        public async Task<bool> SaveCompetitionEventFlowOverride(List<CompetitionEventFlowOverride> models)
        {
            var repo = UnitOfWork;
            foreach (var model in models)
            {
                // An id of zero or below means new, so client-assigned negative ids are inserted.
                var add = model.CompetitionEventFlowOverrideId <= 0;
                LoggerService.Instance.Audit(add ? "Add Competition flow override" : $"Saving Competition flow override {model.CompetitionEventFlowOverrideId}");
                if (add)
                {
                    repo.CompetitionEventFlowOverrides.Add(model);
                }
                else
                {
                    // RodeoId and EventId are not among the copied fields, so an update never
                    // moves an override to another rodeo or event.
                    var comEventFlow = repo.CompetitionEventFlowOverrides.FirstOrDefault(c => c.CompetitionEventFlowOverrideId == model.CompetitionEventFlowOverrideId);
                    if (comEventFlow != null)
                    {
                        comEventFlow.AdvancementType = model.AdvancementType;
                        comEventFlow.PlacementType = model.PlacementType;
                        comEventFlow.FillOrder = model.FillOrder;
                        comEventFlow.AdvanceValue = model.AdvanceValue;
                        comEventFlow.FlowNumber = model.FlowNumber;
                        comEventFlow.AdvanceTopN = model.AdvanceTopN;
                        comEventFlow.BackToBack = model.BackToBack;
                        comEventFlow.Position = model.Position;
                        comEventFlow.DestinationPosition = model.DestinationPosition;
                        comEventFlow.DestinationBracketId = model.DestinationBracketId;
                        comEventFlow.DestinationTotalEntries = model.DestinationTotalEntries;
                        comEventFlow.SourceBracketId = model.SourceBracketId;
                    }
                    else
                    {
                        // Returns false without saving, so changes already made to the context for
                        // earlier models in the list are not written by this call.
                        LoggerService.Instance.Audit($"Could not find competitionFlowOverride with id {model.CompetitionEventFlowOverrideId}");
                        return false;
                    }
                }
            }

            try
            {
                // Every added and updated override is written in this one save; a failure is
                // logged and reported as false.
                await repo.SaveChangesAsync();
            }
            catch (Exception e)
            {
                LoggerService.Instance.Error(e);
                return false;
            }

            return true;
        }

        public async Task SaveCompetitionEventFlow(int mainCompEventId, int newCompEventId)
        {
            var uow = UnitOfWork;
            // If the new section already has a Source link, nothing is added, so calling this
            // twice does not create a duplicate.
            if (await uow.CompetitionEventFlows.FirstOrDefaultAsync(c => c.CompetitionEventId == newCompEventId && c.ChildType == EventFlowChildType.Source) != null)
            {
                //it already exists
                return;
            }

            // Takes the main section's first Source link; when it has none, there is nothing to
            // clone and the method returns without saving.
            var ce = uow.CompetitionEventFlows.FirstOrDefault(c => c.CompetitionEventId == mainCompEventId && c.ChildType == EventFlowChildType.Source);
            if (ce == null)
            {
                return;
            }

            //we want to clone this into the one for this competitionEvent.
            var newObj = uow.CompetitionEventFlows.Create();
            // The clone points the new section at the same flow, with the same entry count and
            // child type. Example: a Source link of flow 8 with Entries 6 becomes a second Source
            // link of flow 8 with Entries 6 for the new section.
            newObj.Entries = ce.Entries;
            newObj.CompetitionEventId = newCompEventId;
            newObj.CompetitionFlowId = ce.CompetitionFlowId;
            newObj.ChildType = ce.ChildType;
            uow.CompetitionEventFlows.Add(newObj);
            try
            {
                // Save errors are logged and not rethrown, so the caller cannot tell whether the
                // link was stored.
                await uow.SaveChangesAsync();
            }
            catch (Exception e)
            {
                LoggerService.Instance.Error(e);
            }
        }

        /// <summary>
        /// This is the complicated explain stuff that generates the logic for the advancement view.
        /// </summary>
        /// <param name="rodeoId"></param>
        /// <param name="competitionEventId"></param>
        /// <returns></returns>
        public async Task<string> ExplainEventAdvancement(int rodeoId, int competitionEventId)
        {
            var repo = UnitOfWork;

            // Event and Competition are loaded because the report reads the section's Performance
            // and its bracket.
            var ce = await repo.CompetitionEvents.Include(e => e.Event).Include(p => p.Competition).FirstOrDefaultAsync(c => c.CompetitionEventId == competitionEventId);
            if (ce == null)
            {
                return "Unknown competition event.";
            }

            //obtain all the flows for the eventId on our CompetitionEvent
            var flows = await repo.CompetitionFlows.Where(f => f.RodeoId == rodeoId && f.CompetitionEventFlows.Any(c => c.CompetitionEvent.EventId == ce.EventId)).Include(f => f.CompetitionEventFlows).Include("CompetitionEventFlows.CompetitionEvent").ToListAsync();

            //And obtain sections and overrides that could lead to our CompetitionEvent
            var allOverrides = await repo.CompetitionEventFlowOverrides.Where(cef => cef.RodeoId == rodeoId && cef.EventId == ce.EventId).ToListAsync();

            //We should be able to use the competitionEvent via its competition StartDate
            var competitionEvents = (await repo.CompetitionEvents.Where(x => x.RodeoId == rodeoId && x.EventId == ce.EventId).Include(x => x.Competition).ToListAsync())
                                                                 // Order them in chronological order
                                                                 .OrderBy(e => e.Competition.SequenceNumber).ToList();

            // These collect the flows and overrides that the report below describes.
            var retFlows = new List<CompetitionFlow>();
            var retOverrides = new List<CompetitionEventFlowOverride>();

            // A flow is reported when the section is one of its Sources, or when it falls in time
            // between one of its Source sections and one of its Through sections. Flows where the
            // section is only a Destination are skipped.
            foreach (var cf in flows)
            {
                // In these flows, Source rows are where the flow starts, Through rows mark the last
                // section in its scope, and Destination rows are where contestants go.
                var sourceCEFs = cf.CompetitionEventFlows.Where(f => f.ChildType == EventFlowChildType.Source).ToList();
                var thruCEFs = cf.CompetitionEventFlows.Where(f => f.ChildType == EventFlowChildType.Through).ToList();
                var destCEFs = cf.CompetitionEventFlows.Where(f => f.ChildType == EventFlowChildType.Destination).ToList();
                if (!destCEFs.Any(d => d.CompetitionEventId == competitionEventId))
                {
                    var passes = false;
                    // Being a Source of the flow is enough to include it, with no time check.
                    if (sourceCEFs.Any(s => s.CompetitionEventId == competitionEventId))
                    {
                        //This one is source so we can pass this. (Actually this theory holds true (mostly) only if there is nothing before first in the line.)
                        passes = true;
                    }
                    else if (sourceCEFs.Any() && thruCEFs.Any())
                    {
                        //Flows csn only go one way in time, they start somewhere and end somewhere.
                        foreach (var src in sourceCEFs)
                        {
                            foreach (var thru in thruCEFs)
                            {
                                // Only sections of this rodeo and event are in competitionEvents,
                                // so links to any other section are skipped by the null check
                                // below.
                                var srcE = competitionEvents.FirstOrDefault(e => e.CompetitionEventId == src.CompetitionEventId);
                                var thruE = competitionEvents.FirstOrDefault(e => e.CompetitionEventId == thru.CompetitionEventId);
                                if (srcE == null || thruE == null)
                                {
                                    continue;
                                }
                                var destE = competitionEvents.FirstOrDefault(e => e.CompetitionEventId == competitionEventId);
                                // The section must start on or after the Source competition, on or
                                // before the Through competition, and be at the same or a later
                                // go. Example: Source on the first day in go 1, Through on the
                                // third day, and this section on the second day in go 2 passes.
                                if (destE != null && destE.Competition.StartDate >= srcE.Competition.StartDate && destE.Competition.StartDate <= thruE.Competition.StartDate && destE.GoNumber >= srcE.GoNumber)
                                {
                                    passes = true;
                                    break;
                                }
                            }
                            // The inner break only leaves the Through loop, so this second break
                            // is needed to stop scanning the remaining Source links.
                            if (passes)
                            {
                                break;
                            }
                        }
                    }

                    if (passes)
                    {
                        retFlows.Add(cf);
                    }
                }
            }

            foreach (var adv in allOverrides)
            {
                //Our conditions are if we are either the source bracket then we add it, if we are the total count, we add it.
                if (adv.SourceBracketId.HasValue)
                {
                    if (ce.BracketId.HasValue)
                    {
                        if (adv.SourceBracketId.Value == ce.BracketId.Value)
                        {
                            retOverrides.Add(adv);
                        }
                    }
                }
            }

            // When nothing matches, a fixed message is returned instead of an empty report.
            if (!retFlows.Any() && !retOverrides.Any())
            {
                return "This step does not lead to any further steps.";
            }

            var sb = new StringBuilder();

            sb.AppendLine($"Advancement Rules involving {ce.Performance}:");

            foreach (var cm in retFlows)
            {
                sb.AppendLine();
                var sourceCEFs = cm.CompetitionEventFlows.Where(f => f.ChildType == EventFlowChildType.Source).ToList();
                var thruCEFs = cm.CompetitionEventFlows.Where(f => f.ChildType == EventFlowChildType.Through).ToList();
                // The scope line appears only when the flow has both Source and Through links, and
                // it uses the first link of each.
                if (sourceCEFs.Any() && thruCEFs.Any())
                {
                    var ceSource = competitionEvents.FirstOrDefault(e => e.CompetitionEventId == sourceCEFs.First().CompetitionEventId);
                    var ceThru = competitionEvents.FirstOrDefault(e => e.CompetitionEventId == thruCEFs.First().CompetitionEventId);
                    // When the Source and Through sections are the same section, the scope names
                    // it once instead of as a range.
                    if (ceSource != null && ceThru != null && (ceSource.CompetitionEventId == ceThru.CompetitionEventId))
                    {
                        sb.AppendLine($"Scope: {ceSource.Performance}");
                    }
                    else
                    {
                        // A side not found among this event's sections is shown as "Unknown".
                        sb.AppendLine($"Scope: {ceSource?.Performance ?? "Unknown"} Through {ceThru?.Performance ?? "Unknown"}");
                    }
                }

                sb.AppendLine($"Rule: {GetAdvancementTypeRule(cm.AdvancementType)}");
                // AllOthers always prints its own target line. Any other type prints a Top line
                // only when AdvanceTopN is positive.
                if (cm.AdvancementType == BracketAdvanceType.AllOthers)
                {
                    sb.AppendLine("- Target: All Other Contestants Not Placed");
                }
                else if (cm.AdvanceTopN > 0)
                {
                    sb.AppendLine($"- Target: Top {cm.AdvanceTopN}");
                }

                // For WinningsExceed, AdvanceValue is the amount to exceed. For any other type, a
                // positive AdvanceValue is shown as a count to skip, one less than the value.
                // Example: AdvanceValue 3 prints "Skip: First 2 Contestants".
                if (cm.AdvanceValue > 0 && cm.AdvancementType == BracketAdvanceType.WinningsExceed)
                {
                    sb.AppendLine($"- Target: Winnings Exceed Amount of {cm.AdvanceValue}");
                }
                else if (cm.AdvanceValue > 0)
                {
                    sb.AppendLine($"- Skip: First {cm.AdvanceValue - 1} Contestants");
                }
                sb.AppendLine($"- Place By: {GetPlacementRuleType(cm.PlacementType)}");
                sb.AppendLine($"- Order By: {GetOrderRuleType(cm.FillOrder)}");

                // Destination links whose section is not among this event's sections are left out
                // of the list without a placeholder.
                var destCEFs = cm.CompetitionEventFlows.Where(cef => cef.ChildType == EventFlowChildType.Destination).ToList();
                sb.AppendLine("- Advances to:");
                foreach (var dest in destCEFs)
                {
                    var evFlow = competitionEvents.FirstOrDefault(e => e.CompetitionEventId == dest.CompetitionEventId);
                    if (evFlow != null)
                    {
                        sb.AppendLine($"  - {evFlow.Performance}");
                    }
                }
            }


            foreach (var ovr in retOverrides)
            {
                sb.AppendLine();
                sb.AppendLine($"Scope: Bracket {ovr.SourceBracketId}");
                sb.AppendLine($"Rule (Override): {GetAdvancementTypeRule(ovr.AdvancementType)}");
                if (ovr.AdvancementType == BracketAdvanceType.AllOthers)
                {
                    sb.AppendLine("- Target: All Other Contestants Not Placed");
                }
                else
                {
                    // Position is printed even when it has no value, which interpolates as empty
                    // text; the To Position line appears only when Position has a value.
                    sb.AppendLine($"- From Position: {ovr.Position}");
                    if (ovr.Position.HasValue)
                    {
                        sb.AppendLine($"- To Position: {ovr.DestinationPosition}");
                    }
                }

                sb.AppendLine($"- Place By: {GetPlacementRuleType(ovr.PlacementType)}");
                sb.AppendLine($"- Order By: {GetOrderRuleType(ovr.FillOrder)}");
                if (ovr.DestinationBracketId.HasValue)
                {
                    // Destinations are every section of this event in the override's destination
                    // bracket, found by bracket id rather than through flow links.
                    var destCEFs = competitionEvents.Where(e => e.BracketId == ovr.DestinationBracketId.Value).ToList();
                    sb.AppendLine("- Advances to:");
                    foreach (var dest in destCEFs)
                    {
                        sb.AppendLine($"  - {dest.Performance}");
                    }
                }
            }

            // Lines are built with AppendLine, so each rule is separated from the next by a blank
            // line.
            return sb.ToString();
        }

        private string GetOrderRuleType(OrderOfFillType flowFillOrder)
        {

            // Any fill order other than the two named ones is shown as "Unknown".
            switch (flowFillOrder)
            {
                case OrderOfFillType.TopToBottom:
                    return "Top to Bottom";
                case OrderOfFillType.BottomToTop:
                    return "Bottom to Top";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// Time based can either be Riding Time based or Timed Event Time based
        /// </summary>
        /// <param name="flowPlacementType"></param>
        /// <returns></returns>
        private string GetPlacementRuleType(PlacementType flowPlacementType)
        {
            // Values without a case here, including any added to PlacementType later, are shown as
            // "Unknown".
            switch (flowPlacementType)
            {
                case PlacementType.BasedOnGoRiding:
                    return "NFR Riding Event Order";
                case PlacementType.BasedOnGoTimed:
                    return "NFR Timed Event Order";
                case PlacementType.Place:
                    return "Place";
                case PlacementType.PreviousPosition:
                    return "Previous Position";
                default:
                    return "Unknown";
            }
        }

        private string GetAdvancementTypeRule(BracketAdvanceType flowAdvancementType)
        {
            // Converts the advancement type into the rule text used for both flows and overrides.
            // Unlisted values are shown as "Unknown".
            switch (flowAdvancementType)
            {
                case BracketAdvanceType.AllOthers:
                    return "All Other Contestants";
                case BracketAdvanceType.TopNAverage:
                    return "Top N By Average Score";
                case BracketAdvanceType.TopNMoney:
                    return "Top N By Money";
                case BracketAdvanceType.TeamWorldStandings:
                    return "Team World Standings: NFR";
                case BracketAdvanceType.TeamWorldAndRodeoStandings:
                    return "Team World and Rodeo Standings: NFR";
                case BracketAdvanceType.WinningsExceed:
                    return "Winnings Exceed Amount";
                case BracketAdvanceType.WorldAndRodeoStandings:
                    return "World and Rodeo Standings: NFR";
                case BracketAdvanceType.WorldStandings:
                    return "World Standings: NFR";
                default:
                    return "Unknown";
            }
        }
    }
}
