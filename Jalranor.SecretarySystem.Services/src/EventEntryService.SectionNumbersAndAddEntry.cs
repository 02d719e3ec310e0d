/*
 * Moves event entries into section-specific competition events, adds or updates a single event
 * entry, and finds competition events whose entries differ from their original placement. Each
 * method takes the UnitOfWork once and does all its reads and writes through that one instance.
 * The first two commit with a single SaveChangesAsync. AddEventEntry then publishes a payoff
 * update and reloads the entry's competition event. GetNonMatchingOriginalCEs only reads.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Data.Contracts;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Services
{
    public partial class EventEntryService : ServiceBase, IEventEntryService
    {
        /// <summary>
        /// For each section in the model, finds the rodeo's competition event with that section
        /// number and points the section's listed entries at it. If no event has that number, a
        /// copy of the section-0 event is made. For example, with only section 0 stored and model
        /// sections 0 and 2, section 2 gets a copy of section 0 numbered 2.
        /// </summary>
        public async Task UpdateSectionNumbersAsync(SectionListModel model)
        {
            try
            {
                var uow = UnitOfWork;
                var competitionEvents = await uow.CompetitionEvents
                                                 .Where(c => c.RodeoId == model.RodeoId)
                                                 .ToListAsync();
                var eventEntryIds = model.Sections.SelectMany(s => s.EventEntries).Select(e => e.EventEntryId);
                // The entries are loaded in one query by id. Ids that match no stored entry are
                // skipped below.
                var eventEntries = await uow.EventEntries.Where(ee => eventEntryIds.Contains(ee.EventEntryId)).ToListAsync();

                foreach (var sectionModel in model.Sections)
                {
                    var newCe = competitionEvents.FirstOrDefault(c => c.SectionNumber == sectionModel.SectionNumber);

                    foreach (var entryModel in sectionModel.EventEntries)
                    {
                        // The event is created inside the entry loop, so a section with no entries
                        // creates none. Once created, newCe is reused for the rest of that
                        // section's entries.
                        if (newCe == null)
                        {
                            newCe = competitionEvents.FirstOrDefault(ce => ce.SectionNumber == 0)
                                                     .Copy<CompetitionEvent, CompetitionEvent>(true);
                            newCe.SectionNumber = sectionModel.SectionNumber;
                            uow.CompetitionEvents.Add(newCe);
                        }

                        var eventEntry = eventEntries.FirstOrDefault(e => e.EventEntryId == entryModel.EventEntryId);
                        if (eventEntry != null)
                        {
                            // The navigation property is set rather than the id, so a newly added
                            // event gets its key on save before the entry refers to it.
                            eventEntry.CompetitionEvent = newCe;
                        }
                    }
                }

                // One save commits the new events and the moved entries together.
                await uow.SaveChangesAsync();
            }
            catch (Exception e)
            {
                LoggerService.Instance.Error(e, model);
                // The error is logged with the model, then rethrown unchanged to the caller.
                throw;
            }
        }

        /// <summary>
        /// Upserts an entry. It first matches by id, then by member, competition position and
        /// competition event, and creates a new entity only when neither matches. The incoming
        /// values are then copied onto whichever entity was found.
        /// </summary>
        public async Task<EventEntry> AddEventEntry(EventEntry eventEntry, int rodeoId, bool recalculatePayoff = true, bool turnedoutContestant = false)
        {
            LoggerService.Instance.Audit("Adding event entry", eventEntry, rodeoId);

            // double check if this is already in the DB
            var eventEntryId = eventEntry.EventEntryId;
            var uow = UnitOfWork;
            var ee = uow.EventEntries.FirstOrDefault(e => e.EventEntryId == eventEntryId);
            if (ee == null)
            {
                ee = uow.EventEntries.FirstOrDefault(e => e.MemberId == eventEntry.MemberId &&
                                                          e.CompetitionPosition == eventEntry.CompetitionPosition &&
                                                          e.CompetitionEventId == eventEntry.CompetitionEventId);
                if (ee == null)
                {
                    ee = new EventEntry();
                }
            }

            ee.CompetitionEventId = eventEntry.CompetitionEventId;
            ee.MemberId = eventEntry.MemberId;
            ee.CompetitionPosition = eventEntry.CompetitionPosition;
            ee.RodeoId = eventEntry.RodeoId;
            ee.TeamId = eventEntry.TeamId;
            ee.GoPosition = eventEntry.GoPosition;
            // The original event is taken from the incoming original value, or the current event
            // when none is given.
            ee.OriginalCompetitionEventId = eventEntry.OriginalCompetitionEventId ?? eventEntry.CompetitionEventId;
            ee.OriginalCompetitionPosition = eventEntry.OriginalCompetitionPosition;
            ee.OriginalGoPosition = eventEntry.OriginalGoPosition;
            // The turnout code is kept only for a turned-out contestant and cleared otherwise.
            // StockId is overwritten only in that case, so an existing value survives otherwise.
            ee.TurnoutCodeId = turnedoutContestant ? eventEntry.TurnoutCodeId : (Jalranor.Common.Enum.TurnoutCodeIds?)null;
            if (turnedoutContestant)
            {
                ee.StockId = eventEntry.StockId;
            }

            // Only an entity created above has id 0, so only it is added. A matched entity is
            // already tracked and is saved as modified.
            if (ee.EventEntryId == 0)
            {
                uow.EventEntries.Add(ee);
            }

            await uow.SaveChangesAsync();

            if (recalculatePayoff)
            {
                // Published after the save so the recalculation sees the stored entry; when the
                // navigation property is not loaded the event id falls back to EventIds.Unknown.
                EventAggregator.PublishOnUIThread(new UpdateStoredPayoffDataModel(rodeoId, ee.CompetitionEvent?.EventId ?? EventIds.Unknown));
            }

            // CompetitionEventId must have a value here, or .Value throws after the entry is
            // already saved. Read through this unit, which keeps tracking the entry.
            var competitionEventId = ee.CompetitionEventId.Value;
            // Includes Event and Competition so callers get them loaded on the returned entry.
            ee.CompetitionEvent = await uow.CompetitionEvents.Include(e => e.Event).Include(e => e.Competition).FirstOrDefaultAsync(c => c.CompetitionEventId == competitionEventId);

            return ee;
        }

        /// <summary>
        /// Returns the ids from compEvtIds of this rodeo's unsectioned competition events that hold
        /// at least one entry with no original event or with a changed event or position. For
        /// example, compEvtIds {5, 7} and a query result of {7, 9} give {7}.
        /// </summary>
        public Task<List<int>> GetNonMatchingOriginalCEs(List<int> compEvtIds, int rodeoId)
        {
            var uow = UnitOfWork;
            var result = (from ee in uow.EventEntries
                          join ce in uow.CompetitionEvents on ee.CompetitionEventId equals ce.CompetitionEventId into ceGroup
                          from ce in ceGroup.DefaultIfEmpty()
                          where ee.RodeoId == rodeoId &&
                                (ee.OriginalCompetitionEventId == null || ee.CompetitionEventId != ee.OriginalCompetitionEventId ||
                                 ee.CompetitionPosition != ee.OriginalCompetitionPosition) &&
                                // A competition event not split into sections: the only one of its
                                // event, performance and go.
                                uow.CompetitionEvents.Count(s => s.RodeoId == ce.RodeoId && s.CompetitionId == ce.CompetitionId &&
                                                                 s.EventId == ce.EventId && s.GoNumber == ce.GoNumber) == 1
                          select ce.CompetitionEventId).Distinct().ToList();

            // The query has already run synchronously through ToList, so the result is wrapped in
            // a completed task.
            return Task.FromResult(compEvtIds.Intersect(result).ToList());
        }
    }
}
