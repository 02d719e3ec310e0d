using System;
using System.Collections;
using System.Linq;
using Jalranor.Common.Enum;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Entity;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    /// <summary>
    /// Fee configuration rows, one per event per go round, skipping events without a
    /// first-performance fee.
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
            var rodeoId = (int)report.Parameters.FirstOrDefault(p => p.Name == "@RodeoId")?.Value;
            var returnData = new List<RodeoConfigurationEventData>();
            // Fixed at five rounds; the average-value event gets only round one.
            var rounds = new[] { 1, 2, 3, 4, 5 };

            var rawData = await ServiceBase.GetFeesData(rodeoId);

            // Sorted by display order so events and rows come out in report order.
            var fees = rawData.OrderBy(e => e.DisplayOrder).ToList();

            foreach (var eventVal in fees.Select(x => x.EventSelectionId).Distinct())
            {
                // When an other-add payout exists, the add-pay fee is zeroed first, so every copy
                // made below becomes 0.
                if (fees.FirstOrDefault(x => x.EventSelectionId == eventVal && x.FeeCodeId == FeeCodeIds.OtherAddPayout) != null)
                {
                    // First throws if OtherAddPayout exists without an Addpay fee for the same
                    // event.
                    fees.First(x => x.EventSelectionId == eventVal && x.FeeCodeId == FeeCodeIds.Addpay).EntryFee = 0;
                }

                if (fees.FirstOrDefault(x => x.EventSelectionId == eventVal && x.FeeCodeId == FeeCodeIds.Addpay) != null)
                {
                    // This add-pay amount is copied to the cinch payout and welcome ticket fees,
                    // and to other-add payout only while that is still zero.
                    decimal addFee = fees.First(x => x.EventSelectionId == eventVal && x.FeeCodeId == FeeCodeIds.Addpay).EntryFee;

                    if (fees.FirstOrDefault(x => x.EventSelectionId == eventVal && x.FeeCodeId == FeeCodeIds.CinchAddPayout) != null)
                    {
                        fees.First(x => x.EventSelectionId == eventVal && x.FeeCodeId == FeeCodeIds.CinchAddPayout).EntryFee = addFee;
                    }

                    if (fees.FirstOrDefault(x => x.EventSelectionId == eventVal && x.FeeCodeId == FeeCodeIds.WelcomeTicketFee) != null)
                    {
                        fees.First(x => x.EventSelectionId == eventVal && x.FeeCodeId == FeeCodeIds.WelcomeTicketFee).EntryFee = addFee;
                    }

                    if (fees.FirstOrDefault(x => x.EventSelectionId == eventVal && x.FeeCodeId == FeeCodeIds.OtherAddPayout && x.EntryFee == 0) != null)
                    {
                        fees.First(x => x.EventSelectionId == eventVal && x.FeeCodeId == FeeCodeIds.OtherAddPayout).EntryFee = addFee;
                    }
                }

                // Events with no first-performance fee are left off the report.
                if (fees.FirstOrDefault(x => x.EventSelectionId == eventVal && x.FeeCodeId == FeeCodeIds.Perf1) == null)
                {
                    continue;
                }

                // First throws when the event has a Perf1 fee but no Entry fee.
                var fee = fees.First(x => x.EventSelectionId == eventVal && x.FeeCodeId == FeeCodeIds.Entry);

                var row = new RodeoConfigurationEventData
                {
                    Name = fee.EventName,
                    EntryFee = fee.EntryFee,
                    TotalAddMoney = fee.TotalAddPayFee,
                    TotalPerformances = fee.PerformanceMultiplier,
                    EventName = fee.EventName,
                    TotalFlatNumbers = fee.EntryMultiplier,
                    EventDisplayOrder = fee.DisplayOrder,
                    AAFee = fee.AAFee,
                    AAPoints = fee.AddAAAmount,
                    FlatFee = fee.FlatFee,
                    TenPercentAdd = fee.TenPercentAddPay,
                    AvgAmount = fee.AvgAmount
                };

                foreach (var round in rounds)
                {
                    // Later rounds never apply to the average-value event.
                    if (round != 1 && eventVal == EventSelectionIds.AverageValue)
                    {
                        break;
                    }

                    // Each round gets its own copy so the per-round fee processing does not alter
                    // the shared row.
                    var roundRow = row.Copy<RodeoConfigurationEventData, RodeoConfigurationEventData>(true);
                    roundRow.GoNumber = round;
                    await ServiceBase.ProcompPrintFee(roundRow);
                    returnData.Add(roundRow);
                }
            }

            return returnData;
        }
    }
}
