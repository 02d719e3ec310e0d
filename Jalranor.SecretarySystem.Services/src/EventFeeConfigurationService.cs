using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.Common;
using Jalranor.Common.Data;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Services
{
    /// <summary>
    /// Defines the event payoff configuration service and all related tasks, logic
    /// </summary>
    public partial class EventFeeConfigurationService : ServiceBase, IEventFeeConfigurationService
    {
        /// <summary>
        /// Saves the supplied event fee configuration
        /// </summary>
        public async Task Save(EventFeeConfigurationModel model)
        {
            try
            {
                // Every later step loops over the card types, so an empty list would save nothing.
                // It is rejected up front instead.
                Ensure.ArgumentNotNull(model, "model");
                Ensure.ArgumentNotNull(model.CardTypes, "CardTypes");
                Ensure.IsTrue(model.CardTypes.Count > 0, "Count");

                // A Wild Horse Race save also writes the same fees for Long Go. Both events get
                // their own records, fee updates and turnout refunds.
                var eventIds = new List<EventIds>();
                eventIds.Add(model.EventId);

                //The Event Fee screen doesn't include entries for long-go, so we need to do the same update for Long-go
                if (model.EventId == EventIds.WildHorseRace)
                {
                    eventIds.Add(EventIds.LongGo);
                }

                var svcEvents = new EventConfigurationService();

                var uow = UnitOfWork;

                foreach (var eventId in eventIds)
                {
                    // Reset for each event, so the day money update runs at most once per event,
                    // however many card type and level pairs are looped.
                    var dayMoneyUpdated = false;
                    var existingConfigs = await uow.EventFeeConfigurations
                        .Where(e => e.RodeoId == model.RodeoId && e.FeeCodeId == model.FeeCodeId && e.EventId == eventId)
                        .ToListAsync();

                    // The count comes from the model's event, not the loop's event. The Long Go
                    // pass therefore uses the Wild Horse Race count.
                    int longGoCount = await svcEvents.GetLongGoCount(model.RodeoId, model.EventId);

                    foreach (var cardTypeId in model.CardTypes)
                    {
                        // Farm Producer levels are skipped, so no configuration or fee update is
                        // made for them.
                        var cardLevels = model.CardLevels.Where(cardLevelId => cardLevelId != CardLevelIds.FarmProducer);
                        foreach (var cardLevelId in cardLevels)
                        {
                            LoggerService.Instance.Audit($"Saving event fee configuration for event {eventId} and card type {cardTypeId}", model, model.RodeoId);

                            // For day money fees the lookup ignores card type and level. After the
                            // first pair adds the single card-free record, every later pair finds
                            // it and updates it instead of adding a duplicate.
                            var item = GetEventFeeConfigurationItems(model.FeeCodeId, existingConfigs, cardTypeId, cardLevelId).FirstOrDefault();
                            // An amount of zero deletes an existing record. If no record exists,
                            // the next branch still adds one with a zero amount.
                            if (item != null && model.Amount == 0)
                            {
                                //Remove the record
                                uow.EventFeeConfigurations.Remove(item);

                                //Remove the entries for the remaining goes as well, i.e. where the go number is > 1
                                var removeEntries = GetEventFeeConfigurationItems(model.FeeCodeId, existingConfigs, cardTypeId, cardLevelId).Where(w => w.GoNumber > 1);
                                // These are the per-go copies made when the record was added, so
                                // they are removed along with the go 1 record.
                                uow.EventFeeConfigurations.RemoveRange(removeEntries);
                            }
                            else if(item == null)
                            {
                                //Add this entry - it doesn't exist yet
                                item = new EventFeeConfiguration
                                {
                                    RodeoId = model.RodeoId,
                                    CardTypeId = (model.FeeCodeId != FeeCodeIds.DayMoney) ? cardTypeId : (CardTypeIds?)null,
                                    CardLevelId = (model.FeeCodeId != FeeCodeIds.DayMoney) ? cardLevelId : (CardLevelIds?)null,
                                    FeeCodeId = model.FeeCodeId,
                                    EventId = eventId,
                                    Amount = model.Amount,
                                    Refundable = model.IsRefundable,
                                    GoNumber = (model.FeeCodeId == FeeCodeIds.DayMoney) ? 1 : 0,
                                    StockFeeForShortGo = model.StockFeeForShortGo,
                                    StockFeeForShortGoAmount = model.StockFeeForShortGoAmount,
                                    StockFeeAppToggle = model.StockFeeAppToggle
                                };

                                // Added to the in-memory list as well as the context, so later
                                // lookups in this loop see it before anything is saved.
                                existingConfigs.Add(item);
                                uow.EventFeeConfigurations.Add(item);

                                //When there are multiple long goes, we create copies of the entry for the remaining goes.
                                //The Go's start at 2 (go 1 is the above item).
                                if (longGoCount > 1)
                                {
                                    // Create the entries for the sub-goes, i.e. The rest of the Go entries
                                    var itemEnum = Enumerable.Range(2, longGoCount - 1).Select(s =>
                                    {
                                        // The range is evaluated lazily, once, when AddRange
                                        // enumerates it. Each copy is taken from the item as it
                                        // stands then. Example: a long go count of 4 yields copies
                                        // for goes 2, 3 and 4. A count of 2 yields go 2.
                                        var goItem = item.Copy<EventFeeConfiguration, EventFeeConfiguration>(true);
                                        goItem.GoNumber = s;
                                        return goItem;
                                    });

                                    uow.EventFeeConfigurations.AddRange(itemEnum);
                                }
                            }
                            else
                            {
                                // An existing record is updated in place. Its per-go copies are
                                // not touched by this branch.
                                item.Amount = model.Amount;
                                item.Refundable = model.IsRefundable;
                                item.StockFeeForShortGo = model.StockFeeForShortGo;
                                item.StockFeeForShortGoAmount = model.StockFeeForShortGoAmount;
                                item.StockFeeAppToggle = model.StockFeeAppToggle;
                            }

                            if (model.FeeCodeId == FeeCodeIds.DayMoney)
                            {
                                if (!dayMoneyUpdated)
                                {
                                    // Day money is the stall amount times the number of long goes.
                                    // Example: 50 with 3 long goes passes 150.
                                    await UpdateDayMoneyFeeAmounts(uow, model.RodeoId, eventId, model.Amount * longGoCount);
                                    dayMoneyUpdated = true;
                                }
                            }
                            else
                            {
                                // Existing member fees for this card type and level are repriced,
                                // or created for entered contestants.
                                await UpdateFeeAmounts(uow, cardTypeId, cardLevelId, eventId, model);
                            }
                        }
                    }
                }
                // Saved before the refunds run, so turnout refunds work from the new amounts and
                // records.
                await uow.SaveChangesAsync();

                foreach (var eventId in eventIds)
                {
                    // Run for every event that was saved, including Long Go when it was added
                    // above.
                    await ApplyTurnoutRefunds(uow, model.RodeoId, eventId);
                }
            }
            catch (Exception ex)
            {
                // Logged here and rethrown, so the caller still sees the failure. Nothing is saved
                // if the failure happens before SaveChangesAsync.
                HandleException(ex);
                throw;
            }
        }

        private static async Task UpdateFeeAmounts(ISecretarySystemUnitOfWork uow, CardTypeIds cardTypeId, CardLevelIds cardLevelId, EventIds eventId, EventFeeConfigurationModel efcModel)
        {
            // Both the fee and its member must belong to this rodeo. The member's card type and
            // level pick out which fees this configuration prices.
            var fees = await uow.Fees.Select(f => new { f, m = f.Member }).Where(
                h => h.f.EventId == eventId &&
                h.f.FeeCodeId == efcModel.FeeCodeId &&
                h.f.RodeoId == efcModel.RodeoId &&
                h.m.RodeoId == efcModel.RodeoId &&
                h.m.CardTypeId == cardTypeId &&
                h.m.CardLevelId == cardLevelId)
                .Select(h => h.f)
                .ToListAsync();

            //If no entry is found and we are setting an amount, create a fee
            if (!fees.Any())
            {
                // New fees are only created for a positive amount. Parking fees are never created
                // here. Stock fees are only created when the stock fee toggle is on.
                if(efcModel.Amount > 0 && efcModel.FeeCodeId != FeeCodeIds.ParkingFee && (efcModel.FeeCodeId != FeeCodeIds.StockCharge || (efcModel.FeeCodeId == FeeCodeIds.StockCharge && efcModel.StockFeeAppToggle)))
                {
                    //Create an entry
                    var contestants = await uow.ContestantEvents
                        .Select(e => new { e, m = e.Member }).Where(h => h.e.EventId == eventId &&
                        h.e.RodeoId == efcModel.RodeoId &&
                        h.m.RodeoId == efcModel.RodeoId &&
                        h.m.CardTypeId == cardTypeId &&
                        h.m.CardLevelId == cardLevelId)
                        .Select(h => h.e)
                        .ToListAsync();

                    if (contestants.Any())
                    {
                        // Creates one fee for each matching contestant event, so a member entered
                        // more than once gets one fee for each entry.
                        var newFees = contestants.Select(x => new Fee
                        {
                            Amount = efcModel.Amount,
                            MemberId = x.MemberId,
                            RodeoId = efcModel.RodeoId,
                            FeeCodeId = efcModel.FeeCodeId,
                            EventId = eventId,
                            CreatedTime = DateTime.Now,
                            CreatedBy = "New EventFeeConfig",
                            ZensavanId = 0
                        }).ToList();
                        uow.Fees.AddRange(newFees);
                    }
                }
            }
            else
            {
                //Update the fees we have on file with the latest pricing
                fees.Where(x => x.GoType != GoType.Short && x.GoType != GoType.StockShort).ToList().ForEach(x => x.Amount = efcModel.Amount);
                if(efcModel.StockFeeAppToggle && efcModel.StockFeeForShortGo)
                {
                    // A missing short go amount becomes zero.
                    fees.Where(x => x.GoType == GoType.StockShort || x.GoType == GoType.Short).ToList().ForEach(x => x.Amount = efcModel.StockFeeForShortGoAmount.GetValueOrDefault());
                }

                var items = fees.Select(t => t.FeeId).ToList();

                // Payments of type 1 linked to these fees are repriced to the full configured
                // amount. Negative ones stay negative and positive ones stay positive. Zero
                // payments are left as they are. This uses the base amount even for fees that were
                // set to the short go amount above.
                uow.Payments.Where(p => p.PaymentType == PaymentType.Adjustment && items.Contains(p.AssociatedFeeId ?? 0) && p.Amount < 0).ToList().ForEach(y => { y.Amount = efcModel.Amount * -1; });
                uow.Payments.Where(p => p.PaymentType == PaymentType.Adjustment && items.Contains(p.AssociatedFeeId ?? 0) && p.Amount > 0).ToList().ForEach(y => { y.Amount = efcModel.Amount; });
            }
        }


        /// <summary>
        /// Reprices the rodeo's day money fees for the event to the given amount.
        /// </summary>
        private static async Task UpdateDayMoneyFeeAmounts(ISecretarySystemUnitOfWork uow, int rodeoId, EventIds eventId, decimal amount)
        {
            var fees = await uow.Fees.Where(f => f.RodeoId == rodeoId && f.EventId == eventId && f.FeeCodeId == FeeCodeIds.DayMoney).ToListAsync();
            fees.ForEach(f => f.Amount = amount);
        }

        /// <summary>
        /// Find the fee configuration item(s) in the input enumerable that have the correct criteria
        /// we pass into this function
        /// </summary>
        private static IEnumerable<EventFeeConfiguration> GetEventFeeConfigurationItems(FeeCodeIds feeCodeId, IEnumerable<EventFeeConfiguration> eventFees, CardTypeIds cardTypeId, CardLevelIds cardLevelId)
        {
            // Day money configurations are stored without a card type or level, so only card-free
            // records match.
            if (feeCodeId == FeeCodeIds.DayMoney)
            {
                return eventFees.Where(e => !e.CardTypeId.HasValue && !e.CardLevelId.HasValue);
            }
            else
            {
                return eventFees.Where(e => e.CardTypeId == cardTypeId && e.CardLevelId == cardLevelId);
            }
        }

        /// <summary>
        /// When a turnout code or less that flat rate is present for one or more events
        /// for a member, we need to refund the event fees
        /// </summary>
        /// <param name="uow">An instance of the unit of work to use</param>
        /// <param name="rodeoId">The rodeo ID we are saving the members to</param>
        /// <param name="eventId">The event ID</param>
        public async Task ApplyTurnoutRefunds(ISecretarySystemUnitOfWork uow, int rodeoId, EventIds eventId)
        {
            // Refunds go through the fee maintenance service, one call per qualifying entry.
            var feeSvc = new FeeMaintenanceService();

            var compEvents = await uow.CompetitionEvents.Where(c => c.EventId == eventId && c.RodeoId == rodeoId).ToListAsync();

            foreach(var compEvent in compEvents)
            {
                // Only entries with a turnout code are loaded. Their turnout data is included so
                // the payoff flag can be read.
                var entries = await uow.EventEntries
                    .Where(e => e.CompetitionEventId == compEvent.CompetitionEventId && e.RodeoId == rodeoId && e.TurnoutCodeId != null)
                    .Include(e => e.TurnoutData)
                    .ToListAsync();

                foreach (var entry in entries)
                {
                    // Entries with no member, or whose turnout code does not adjust payoff, are
                    // skipped.
                    if(entry.MemberId != null && entry.TurnoutData.AdjustsPayoff)
                    {
                        await feeSvc.RefundEventFees(new RefundEventFeesModel
                        {
                            RodeoId = rodeoId,
                            MemberId = entry.MemberId.Value,
                            TurnoutCodeId = entry.TurnoutCodeId.Value,
                            EventId = eventId,
                            RefundFee = true,
                            GoNumber = entry.GoNumber.ToString()
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Gets the event fee configuration for the supplied 
        /// ids - if card levels are included, we only return records that
        /// match card level, otherwise it returns all records that match the 
        /// rodeo id, event id and card type
        /// </summary>
        public async Task<List<EventFeeConfiguration>> GetAll(int rodeoId, EventIds eventId, List<CardTypeIds> cardTypes, List<CardLevelIds> cardLevels = null)
        {
            try
            {
                // A null list of card levels means no level filter. An empty list matches nothing.
                var includeCardLevel = cardLevels != null;

                // Card-free records are cast from null, so they are left to the second query.
                var allCardFees = await UnitOfWork.EventFeeConfigurations.Where(e =>
                    e.RodeoId == rodeoId && e.EventId == eventId && cardTypes.Contains((CardTypeIds)e.CardTypeId) &&
                    (!includeCardLevel || cardLevels.Contains((CardLevelIds)e.CardLevelId))).ToListAsync();

                // Fees configured without a card type apply where no card specific fee exists for the same fee code
                var cardFees = await UnitOfWork.EventFeeConfigurations.Where(e =>
                    e.RodeoId == rodeoId && e.EventId == eventId && e.CardTypeId == null &&
                    (!includeCardLevel || e.CardLevelId == null)).ToListAsync();

                // A card-free fee is added only when no card-specific fee has the same fee code.
                // Example: if card fees exist for codes A and B and card-free fees exist for B and
                // C, only C is added.
                allCardFees.AddRange(cardFees.Where(d => allCardFees.All(c => c.FeeCodeId != d.FeeCodeId)));

                return allCardFees;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }

        /// <summary>
        /// Gets the per-go day money configuration for the specified event
        /// </summary>
        public async Task<List<EventFeeConfiguration>> GetDayMoneyConfigForEvent(int rodeoId, EventIds eventId)
        {
            try
            {
                // Only the day money records, one per go; the per-go copies of other fees are left out.
                var dayMoneyEntries = await UnitOfWork.EventFeeConfigurations.Include(q => q.Event)
                    .Where(e => e.RodeoId == rodeoId && e.EventId == eventId && e.FeeCodeId == FeeCodeIds.DayMoney && e.GoNumber > 0).ToListAsync();
                return dayMoneyEntries;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
        }

        //Should Update a day money item for a single go
        public async Task UpdateConfigForEvent(List<EventFeeConfiguration> configs)
        {
            // Each config is upserted and saved on its own. A failure partway through leaves the
            // earlier items saved.
            foreach (var item in configs)
            {
                LoggerService.Instance.Audit($"Updating event fee config for event {item.EventId}", configs, null);
                //get uow
                var uow = UnitOfWork;
                //update
                uow.EventFeeConfigurations.AddOrUpdate(item);
                //saveChanges
                await uow.SaveChangesAsync();
            }
        }
    }
}
