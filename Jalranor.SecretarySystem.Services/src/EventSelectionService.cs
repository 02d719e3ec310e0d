/*
 * Builds the per-rodeo list of event selections in display order and saves reordered display
 * positions. Each selection's events are the rodeo's event configurations whose event is linked to
 * that selection; selections with none are dropped. Display position comes from an override row
 * when one exists, else from the selection's own order. UpdateEventOrder writes those positions
 * back as override rows, which the next list load then picks up.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Services
{
    public partial class EventSelectionService : ServiceBase, IEventSelectionService
    {
        /// <summary>
        /// The event selections that have events configured in the rodeo, each with those events,
        /// in display order; an override row's order wins over the selection's own.
        /// </summary>
        public async Task<List<EventSelectionModel>> GetEventSelectionListAsync(int rodeoId)
        {
            var uow = this.UnitOfWork;
            // Selections and overrides are read once into memory; the events are then queried once
            // per selection.
            var selections = await uow.EventSelections.ToListAsync();
            var overrides = await uow.EventSelectionOverrides.ToListAsync();

            var models = new List<EventSelectionModel>();
            foreach (var selection in selections)
            {
                var events = await GetEventConfigurationsForEventSelection(selection.EventSelectionID, rodeoId);
                if (!events.Any())
                {
                    continue;
                }

                // If one selection has several overrides, the first one found is used.
                models.Add(new EventSelectionModel
                {
                    EventSelection = selection,
                    Events = events,
                    OverrideOrderBy = overrides.FirstOrDefault(o => o.EventSelectionID == selection.EventSelectionID)?.DisplayOrder ?? selection.DisplayOrder
                });
            }

            // OrderBy is stable, so selections with equal order keep the sequence they were loaded
            // in.
            return models.OrderBy(m => m.OverrideOrderBy).ToList();
        }

        public async Task<EventSelectionModel> GetEventSelectionForRodeo(int rodeoId, EventSelectionIds eventId)
        {
            var eventSelections = await this.GetEventSelectionListAsync(rodeoId);
            // Null when the selection has no events configured in the rodeo, since the list omits
            // it.
            return eventSelections?.FirstOrDefault(w => w.EventSelection.EventSelectionID == eventId);
        }

        public async Task UpdateEventOrder(List<EventSelectionModel> events)
        {
            LoggerService.Instance.Audit("Updating event order", events);
            var uow = this.UnitOfWork;
            foreach (EventSelectionModel model in events)
            {
                // Insert when the selection has no override yet; otherwise update the existing
                // row's order.
                if (!uow.EventSelectionOverrides.Where(x => x.EventSelectionID == model.EventSelection.EventSelectionID).Any())
                {
                    uow.EventSelectionOverrides.Add(new EventSelectionOverride { DisplayOrder = model.OverrideOrderBy, EventSelectionID = model.EventSelection.EventSelectionID });
                }
                else
                {
                    var overrideToUpdate = uow.EventSelectionOverrides.Where(x => x.EventSelectionID == model.EventSelection.EventSelectionID).First();
                    overrideToUpdate.DisplayOrder = model.OverrideOrderBy;
                }
            }

            // The adds and the changes to tracked overrides are saved together in this single
            // call.
            await uow.SaveChangesAsync();
        }

        #region Private Methods
        private Task<List<EventConfiguration>> GetEventConfigurationsForEventSelection(EventSelectionIds evtSelId, int rodeoId)
        {
            var uow = this.UnitOfWork;
            // Left as a query, so it becomes a subquery of the statement below instead of a
            // separate round trip.
            var eventIds = uow.EventSelectionLinks.Where(w => w.EventSelectionID == evtSelId).Select(i => i.EventID);

            return uow.EventConfigurations.Where(r => eventIds.Contains(r.EventId) && r.RodeoId == rodeoId).Include(e => e.Event).ToListAsync();
        }

        #endregion
    }
}
