/*
 * Computes a rodeo's fee and contestant figures for each organization by combining queries over
 * UnitOfWork's fees, fee configurations, contestant events and event entries. GetRodeoFinancials
 * is the entry point: it collects gross counts, draw-out counts and Procom fee amounts through the
 * private helpers, then derives adjusted counts by subtraction. When the highest Procom fee
 * configured for the GB and PoleBending events differs from the highest configured for all
 * Jalranor events, those members and their draw-outs are split out as a separate TR group.
 * GetEventsWithFeesForContestant is a separate lookup of the events one member has entered.
 */
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services
{
    public class RodeoFinancialService : ServiceBase, IRodeoFinancialService
    {
        /// <summary>
        /// The model is filled in a fixed order because later fields subtract earlier ones, so the
        /// TR gross and draw-out figures must be set before the Jalranor figures are reduced by
        /// them.
        /// </summary>
        public async Task<RodeoFinancialModel> GetRodeoFinancials(int rodeoId)
        {
            var model = new RodeoFinancialModel();

            model.GrossJalranorContestants = await GetGrossContestants(rodeoId, null, OrganizationIds.JALRANOR);
            model.GrossTRContestants = 0;
            model.JalranorFee = await GetJalranorFeeAmount(rodeoId, null, OrganizationIds.JALRANOR);
            // This is the highest Procom fee configured for the GB and PoleBending events only. If
            // it equals the overall highest, no TR split is made and every TR field stays 0.
            model.TrJalranorFee = await GetJalranorFeeAmount(rodeoId, new List<EventIds> { EventIds.GB, EventIds.PoleBending }, OrganizationIds.JALRANOR);

            if (model.JalranorFee != model.TrJalranorFee)
            {
                // These are members with an unrefunded Procom fee of exactly the TR amount in any
                // Jalranor event. Only membership is tested below, so repeated ids do no harm.
                var trMemberIds = await GetContestantsByProcomFee(rodeoId, model.TrJalranorFee, OrganizationIds.JALRANOR);

                // Keeps only those members who also entered GB or PoleBending at this rodeo, so a
                // member paying that amount for some other event is not counted as TR.
                var trContestants = await UnitOfWork.ContestantEvents
                    .Where(r =>
                        r.RodeoId == rodeoId &&
                        (r.EventId == EventIds.GB || r.EventId == EventIds.PoleBending) &&
                        trMemberIds.Contains(r.MemberId))
                    .Select(r => r.MemberId)
                    .Distinct()
                    .OrderBy(r => r)
                    .ToListAsync();

                // This counts distinct members, as the gross figure does, so a member entered in
                // both BarrelHorse and Poles adds one.
                model.GrossTRContestants = trContestants.Count();
            }

            // Example: 40 gross Jalranor members with 6 of them in the TR group leaves 34.
            model.GrossJalranorContestants = model.GrossJalranorContestants - model.GrossTRContestants;
            model.GrossWpraContestants = await GetGrossContestants(rodeoId, null, OrganizationIds.WPRA);

            model.JalranorDrawOuts = await GetDrawOuts(rodeoId, null, OrganizationIds.JALRANOR);
            model.TotalTRdrawouts = 0;

            if (model.TrJalranorFee != model.JalranorFee)
            {
                // Uses the same draw-out rule, limited to GB and PoleBending entries. Because an
                // event list is passed, GetDrawOuts skips its extra GB and PoleBending step here.
                model.TotalTRdrawouts = await GetDrawOuts(rodeoId, new List<EventIds> { EventIds.GB, EventIds.PoleBending }, OrganizationIds.JALRANOR);
                model.JalranorDrawOuts = model.JalranorDrawOuts - model.TotalTRdrawouts;
            }

            model.WpraDrawOuts = await GetDrawOuts(rodeoId, null, OrganizationIds.WPRA);

            // Example: 34 gross Jalranor contestants with 4 draw-outs gives 30 adjusted.
            model.AdjustedJalranorContestants = model.GrossJalranorContestants - model.JalranorDrawOuts;
            model.AdjustedTRContestants = 0;

            if (model.TrJalranorFee != model.JalranorFee)
            {
                model.AdjustedTRContestants = model.GrossTRContestants - model.TotalTRdrawouts;
            }

            // Unlike the counts, this is a money total: the sum of unrefunded Procom fees in
            // Jalranor events.
            model.AdjustedTotalJALRANOR = await GetProcomAmount(rodeoId, OrganizationIds.JALRANOR);
            model.AdjustedWpraContestants = model.GrossWpraContestants - model.WpraDrawOuts;
            model.WpraFee = await GetJalranorFeeAmount(rodeoId, null, OrganizationIds.WPRA);
            // This total covers every Procom fee for the rodeo, across organizations and including
            // refunds.
            model.TotalProComFeesDue = await GetTotalProComFeesDue(rodeoId);

            return model;
        }

        /// <summary>
        /// Gets a list of events the specified contestant has participated in at the specified rodeo.
        /// </summary>
        /// <param name="rodeoId">Rodeo</param>
        /// <param name="contestantId">Contestant</param>
        public async Task<List<EventIds>> GetEventsWithFeesForContestant(int rodeoId, int contestantId)
        {
            // An entry counts when it has no turnout code, or when its turnout does not adjust
            // payoff.
            var entries = await UnitOfWork.EventEntries
                .Include(e => e.CompetitionEvent)
                .Include(e => e.CompetitionEvent.Competition)
                .Include(e => e.TurnoutData)
                .Include(e => e.CompetitionEvent.Event)
                .Include(e => e.EventTeam)
                .Where(e =>
                    e.RodeoId == rodeoId &&
                    e.MemberId == contestantId &&
                    (e.TurnoutCodeId == null || !e.TurnoutData.AdjustsPayoff))
                .ToListAsync();

            // A member with several entries for the same event yields that event once.
            return entries.Select(x => x.EventId).Distinct().ToList();
        }
        #region PRIVATE
        private async Task<decimal> GetProcomAmount(int rodeoId, OrganizationIds organizationId)
        {
            // The nullable cast lets an empty set sum to null, which becomes 0.
            return await UnitOfWork.Fees
                .Where(f =>
                    f.RodeoId == rodeoId &&
                    f.FeeCodeId == FeeCodeIds.Procom &&
                    !f.Refunded &&
                    f.Event.OrganizationId == organizationId)
                .SumAsync(s => (decimal?)s.Amount) ?? 0;
        }

        private async Task<decimal> GetTotalProComFeesDue(int? rodeoId)
        {
            // Returns 0 without querying when the Local collection of Fees is empty.
            if (UnitOfWork.Fees.Local.Count == 0)
            {
                return 0;
            }
            // The casts compare the enum values as integers.
            return await UnitOfWork.Fees.Where(f => f.RodeoId == rodeoId && (int)f.FeeCodeId == (int)FeeCodeIds.Procom).Select(f => f.Amount).SumAsync();

        }

        /// <summary>
        /// Returns one id per matching fee, so a member with such fees in two events appears twice.
        /// </summary>
        private async Task<List<int>> GetContestantsByProcomFee(int? rodeoId, decimal fee, OrganizationIds organizationId)
        {
            return await UnitOfWork.Fees
                .Where(f =>
                    f.RodeoId == rodeoId &&
                    f.FeeCodeId == FeeCodeIds.Procom &&
                    f.Event.OrganizationId == organizationId && f.Amount == fee && f.Refunded == false)
                .Select(s => s.MemberId).ToListAsync();
        }

        /// <summary>
        /// Candidates are members with a go-round 1 entry in the organization whose turnout code is
        /// in the filter. The method returns how many of them pass one of the checks below, and
        /// each member is counted at most once.
        /// </summary>
        private async Task<int> GetDrawOuts(int? rodeoId, List<EventIds> eventIds, OrganizationIds organizationId)
        {
            // The list holds no null, so an entry without a turnout code never matches it.
            var jalranorContestantFilter = new List<TurnoutCodeIds?>
            {
                TurnoutCodeIds.NoTurnOut,
                TurnoutCodeIds.TurnedOut,
                TurnoutCodeIds.Exempt
            };

            // Members with a refunded Procom fee at this rodeo in any organization. A member in
            // more than one event must be in this list to be counted.
            var turnOuts = await UnitOfWork.Fees
                .Where(f => f.RodeoId == rodeoId && f.FeeCodeId == FeeCodeIds.Procom && f.Refunded == true)
                .Select(m => m.MemberId)
                .Distinct()
                .ToListAsync();

            var uniqueMembers = UnitOfWork.EventEntries
                .Where(m =>
                    m.RodeoId == rodeoId &&
                    m.CompetitionEvent.Event.OrganizationId == organizationId && m.CompetitionEvent.GoNumber == 1 &&
                    jalranorContestantFilter.Contains(m.TurnoutCodeId));

            if (eventIds != null)
            {
                uniqueMembers = uniqueMembers.Where(q => eventIds.Contains(q.CompetitionEvent.EventId));
            }

            // Member ids are nullable here, which is why .Value is used below.
            var uniqueMemberIds = await uniqueMembers.Select(q => q.MemberId).Distinct().ToListAsync();

            var activeContestants = 0;

            var memberIds = new Hashtable();

            foreach (var turnedOutMemberId in uniqueMemberIds)
            {
                // The number of this organization's events the member is entered in at the rodeo.
                var participationCount =
                    await UnitOfWork.ContestantEvents.CountAsync(c =>
                        c.RodeoId == rodeoId &&
                        c.Event.OrganizationId == organizationId &&
                        c.MemberId == turnedOutMemberId);

                // A member entered in a single event is counted without the refund check.
                if (participationCount == 1)
                {
                    activeContestants++;
                    continue;
                }

                // Unlike participationCount, this counts filtered go-round 1 entries in every
                // organization and event.
                var entryCount =
                    await UnitOfWork.EventEntries.CountAsync(c =>
                        c.RodeoId == rodeoId &&
                        c.MemberId == turnedOutMemberId &&
                        c.CompetitionEvent.GoNumber == 1 &&
                        jalranorContestantFilter.Contains(c.TurnoutCodeId));

                // Example: a member entered in 3 events, with 3 such entries and a refunded fee,
                // is counted. With only 2 entries the member falls through to the step below.
                if (entryCount == participationCount && turnOuts.Contains(turnedOutMemberId.Value))
                {
                    activeContestants++;
                    continue;
                }

                // This step runs only for whole-organization counts. A listed BarrelHorse or Poles
                // entry each adds one to the entry count before it is compared again, unless a listed
                // go-round 1 entry of that event is already in the entry count. For example, 3 events
                // with 2 matching entries and one BarrelHorse entry listed only in go-round 2 gives
                // 3 == 3, so the member counts.
                if (eventIds == null)
                {
                    var barrelHorseCount = await UnitOfWork.EventEntries.CountAsync(c =>
                        c.RodeoId == rodeoId &&
                        c.MemberId == turnedOutMemberId &&
                        c.CompetitionEvent.EventId == EventIds.GB &&
                        jalranorContestantFilter.Contains(c.TurnoutCodeId) &&
                        !UnitOfWork.EventEntries.Any(g => g.RodeoId == rodeoId && g.MemberId == turnedOutMemberId && g.CompetitionEvent.GoNumber == 1 &&
                            g.CompetitionEvent.EventId == EventIds.GB && jalranorContestantFilter.Contains(g.TurnoutCodeId)));

                    if (barrelHorseCount > 0)
                    {
                        memberIds[turnedOutMemberId] = participationCount;
                        entryCount = entryCount + 1;

                        if (entryCount == participationCount && turnOuts.Contains(turnedOutMemberId.Value))
                        {
                            activeContestants++;
                            continue;
                        }
                    }

                    // This check runs even after a GB increment that did not reach a match, so
                    // both increments can add up. For example, participation 4 with 2 entries
                    // becomes 3 after GB and then 4 after PoleBending, and the member counts.
                    var polesCount = await UnitOfWork.EventEntries.CountAsync(c =>
                        c.RodeoId == rodeoId &&
                        c.MemberId == turnedOutMemberId &&
                        c.CompetitionEvent.EventId == EventIds.PoleBending &&
                        jalranorContestantFilter.Contains(c.TurnoutCodeId) &&
                        !UnitOfWork.EventEntries.Any(g => g.RodeoId == rodeoId && g.MemberId == turnedOutMemberId && g.CompetitionEvent.GoNumber == 1 &&
                            g.CompetitionEvent.EventId == EventIds.PoleBending && jalranorContestantFilter.Contains(g.TurnoutCodeId)));

                    if (polesCount > 0)
                    {
                        memberIds[turnedOutMemberId] = participationCount;
                        entryCount = entryCount + 1;

                        if (entryCount == participationCount && turnOuts.Contains(turnedOutMemberId.Value))
                        {
                            activeContestants++;
                        }
                    }
                }
            }
            return activeContestants;
        }

        private async Task<decimal> GetJalranorFeeAmount(int? rodeoId, List<EventIds> eventIds, OrganizationIds organizationId)
        {
            // Finds the highest Procom amount configured for the organization's events at the
            // rodeo, optionally narrowed to the given events. The nullable cast makes an empty set
            // give 0.
            var query = UnitOfWork.EventFeeConfigurations
                .Where(r => r.RodeoId == rodeoId &&
                    r.FeeCodeId == FeeCodeIds.Procom &&
                    r.Event.OrganizationId == organizationId);

            if (eventIds != null)
            {
                query = query.Where(q => eventIds.Contains(q.EventId));
            }

            return await query
                .Select(e => (decimal?)e.Amount)
                .MaxAsync() ?? 0;
        }

        private async Task<int> GetGrossContestants(int? rodeoId, List<EventIds> eventIds, OrganizationIds organizationId)
        {
            var query = UnitOfWork.Fees
                .Where(f =>
                    f.RodeoId == rodeoId &&
                    f.FeeCodeId == FeeCodeIds.Procom &&
                    f.Event.OrganizationId == organizationId);

            if (eventIds != null)
            {
                query = query.Where(q => eventIds.Contains(q.EventId));
            }

            var memberIds = new List<int>();

            // Loads every matching fee, refunded ones included, then removes duplicate member ids
            // in memory. For example, fees for member 5 in two events and member 7 in one give 2.
            foreach (var fee in query.ToList())
            {
                if (!memberIds.Contains(fee.MemberId))
                {
                    memberIds.Add(fee.MemberId);
                }
            }

            return memberIds.Count;
        }
        #endregion
    }
}
