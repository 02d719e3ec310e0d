/*
 * Lists the fee and purse configuration of each configured event of a rodeo. Event configurations
 * come from IEventConfigurationService and fee rows from EventFeeConfigurations. Both are fetched
 * once; the local Fee function then searches the fee list in memory for each event and fee code.
 */
using System;
using System.Collections;
using System.Linq;
using Jalranor.Common.Enum;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Entity;
using System.Collections.Generic;
using System.Data.Entity;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Services.Contracts;

namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    /// <summary>
    /// Fee and purse configuration rows of the rodeo configuration report, one per configured
    /// event in display order.
    /// </summary>
    public class RodeoConfigurationEventDataSource : IDataSource
    {
        public Type DataType => typeof(RodeoConfigurationEventData);

        public Task<IEnumerable> GetData(Report report, ServiceBase service)
        {
            return GetData(report);
        }

        public async Task<IEnumerable> GetData(Report report)
        {
            // @RodeoId must be present; a missing parameter makes the unboxing to int throw.
            var rodeoId = (int)report.Parameters.FirstOrDefault(p => p.Name == "@RodeoId")?.Value;
            var configs = IoC.Get<IEventConfigurationService>().GetEventConfigForRodeo(rodeoId, true);
            // All of the rodeo's fee rows are loaded in a single query, so Fee filters a list
            // instead of querying once per event and code.
            var fees = await IoC.Get<ISecretarySystemUnitOfWork>().EventFeeConfigurations.AsNoTracking()
                .Where(f => f.RodeoId == rodeoId)
                .ToListAsync();

            // A fee set per card type or go shows its highest amount; a fee not configured shows 0.
            decimal Fee(EventIds eventId, FeeCodeIds feeCodeId) =>
                fees.Where(f => f.EventId == eventId && f.FeeCodeId == feeCodeId).Select(f => f.Amount).DefaultIfEmpty().Max();

            // For example, two Entry rows of 50 and 75 for an event give an EntryFee of 75.
            // DefaultIfEmpty is what stops Max from throwing when an event has no row for a code.
            // The purse, percent and go columns are copied straight from the configuration.
            return configs
                .OrderBy(c => c.Event.DisplayOrder)
                .Select(c => new RodeoConfigurationEventData
                {
                    Event = c.Event.Description,
                    Gos = c.GoCount,
                    EntryFee = Fee(c.EventId, FeeCodeIds.Entry),
                    StockFee = Fee(c.EventId, FeeCodeIds.StockCharge),
                    ProComFee = Fee(c.EventId, FeeCodeIds.Procom),
                    DayFee = Fee(c.EventId, FeeCodeIds.DayMoney),
                    AdminPercent = c.DeductionPercent,
                    CommitteePurse = c.CommitteePurse,
                    SponsorPurse = c.SponsorPurse,
                    FinalsPurse = c.FinalsAmount,
                    CompMoney = c.AdditionalCompensation,
                    GroundFee = Fee(c.EventId, FeeCodeIds.GBGroundFee)
                })
                .ToList();
        }
    }
}
