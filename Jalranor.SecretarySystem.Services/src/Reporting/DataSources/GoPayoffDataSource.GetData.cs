/*
 * Builds the single payoff summary row for a rodeo's event selection. The payoff purse calculation
 * service returns one fee detail per linked event. These are combined into one with the fee type's
 * + operator, and the first detail supplies EventId. The competition events of the linked events
 * then give the finals flag and the number of gos.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;

namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    public partial class GoPayoffDataSource
    {
        /// <summary>
        /// The payoff summary row of the selected event: entries, fees and purse as the payoff
        /// calculation works them out, merged over every event linked to the selection (both
        /// team roping events, for example).
        /// </summary>
        public async Task<IEnumerable> GetData(Report report)
        {
            // @RodeoId is required; a missing parameter throws when its Value is read.
            var rodeoId = (int)report.Parameters.FirstOrDefault(p => p.Name == "@RodeoId").Value;
            var eventSelectionId = (EventSelectionIds?)report.Parameters.FirstOrDefault(p => p.Name == "@EventSelectionId")?.Value;
            var uow = IoC.Get<ISecretarySystemUnitOfWork>();

            var eventIds = await uow.EventSelectionLinks
                .Where(l => l.EventSelectionID == eventSelectionId)
                .Select(l => l.EventID)
                .ToListAsync();
            var feeDetails = await IoC.Get<IPayoffPurseCalculationService>().GetFeeDetailForEvents(rodeoId, eventIds);
            var fee = feeDetails.FirstOrDefault();
            // No fee details gives an empty report, so the fields below can read fee without null
            // checks.
            if (fee == null)
            {
                return new List<GoPayoffData>();
            }

            // The first detail is the starting value, and Skip(1) keeps it from being added twice.
            foreach (var f in feeDetails.Skip(1))
            {
                fee += f;
            }

            // Only go number and type are needed. Gos are counted once across all linked events,
            // so go 1 of two events counts as one go.
            var competitionEvents = await uow.CompetitionEvents.AsNoTracking()
                .Where(c => c.RodeoId == rodeoId && eventIds.Contains(c.EventId))
                .Select(c => new { c.GoNumber, c.GoType })
                .ToListAsync();

            return new List<GoPayoffData>
            {
                new GoPayoffData
                {
                    // IsFinals is "Yes" when any go of the linked events is a final or
                    // championship go. TotalPayoff and TotalCalculatedPurse carry the same value.
                    EventId = fee.EventId,
                    FeeAdjustments = fee.FeeAdjustments,
                    Fees = fee.PerEntryFee,
                    TotalFees = fee.EntryFees,
                    IsFinals = competitionEvents.Any(c => c.GoType == GoType.Final || c.GoType == GoType.ChampionShip) ? "Yes" : "No",
                    NumberOfGos = competitionEvents.Select(c => c.GoNumber).Distinct().Count(),
                    Drops = fee.FeeAdjustmentCount,
                    Entries = fee.EntryCount,
                    InitialEntries = fee.InitialEntries,
                    GoPrize = fee.TotalGoPrize,
                    TotalLessPercent = fee.TotalLessPercent,
                    TotalPayoff = fee.TotalCalculatedPurse,
                    SponsorPurse = fee.SponsorPurse,
                    PurseMoney = fee.PurseMoney,
                    TotalPurse = fee.TotalPurse,
                    UnclaimedDayMoney = fee.UnclaimedDayMoney,
                    TotalCalculatedPurse = fee.TotalCalculatedPurse,
                    DeductionPercent = fee.DeductionPercent,
                    Percent = fee.Percent
                }
            };
        }
    }
}
