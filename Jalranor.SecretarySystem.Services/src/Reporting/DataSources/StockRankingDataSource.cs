/*
 * Builds stock-ranking report rows from rides at the rodeo on an assigned animal in the chosen
 * event selections. Event selections map to event ids through selection link rows. Rides, with
 * their competition, event, stock and contractor, are loaded without tracking, along with the
 * rodeo's own stock settings. Ride fields and stock fields are projected into two private shapes
 * and then merged one row per ride in CreateRankingData.
 */
using Caliburn.Micro;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Jalranor.Common.Enum;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    public class StockRankingDataSource : IDataSource
    {
        public Type DataType => typeof(StockRankingData);

        public Task<IEnumerable> GetData(Report report, ServiceBase service)
        {
            return GetData(report);
        }

        /// <summary>
        /// One row per ride on a drawn animal in the selected events, holding the judges' marks
        /// for the animal; rides without marks are left out.
        /// </summary>
        public async Task<IEnumerable> GetData(Report report)
        {
            var uow = IoC.Get<ISecretarySystemUnitOfWork>();
            var rodeoId = (int)report.Parameters.FirstOrDefault(p => p.Name == "@RodeoId").Value;
            var eventSelectionIds = ((object[])report.Parameters.FirstOrDefault(p => p.Name == "@EventSelections").Value).Cast<EventSelectionIds>().ToArray();
            // All selection links are loaded into memory and filtered here. An empty selection
            // yields no event ids and therefore no rides.
            var links = await uow.EventSelectionLinks.AsNoTracking().ToListAsync();
            var eventIds = links.Where(l => eventSelectionIds.Contains(l.EventSelectionID)).Select(l => l.EventID).ToList();

            // The includes let the projections below read competition, event, stock and contractor
            // fields without further queries. Competition, Event and Contractor are still
            // null-checked there.
            var rides = await uow.Rides.AsNoTracking()
                .Include(r => r.CompetitionEvent.Competition)
                .Include(r => r.CompetitionEvent.Event)
                .Include(r => r.Stock.Contractor)
                .Where(r => r.RodeoId == rodeoId && r.StockId != null && eventIds.Contains(r.CompetitionEvent.EventId))
                .ToListAsync();
            // Rodeo stock rows hold per-rodeo values keyed by stock and event, and are matched in
            // memory below.
            var rodeoStock = await uow.RodeoStock.AsNoTracking().Where(s => s.RodeoId == rodeoId).ToListAsync();

            // A mark of 0 is a mark not given.
            var rideData = rides.Select(r => new RideData
            {
                StockId = r.StockId.Value,
                EventId = r.CompetitionEvent.EventId,
                CompetitionDescription = r.CompetitionEvent.Competition?.Description,
                GoNumber = r.CompetitionEvent.GoNumber.ToString(),
                GoPosition = r.GoPosition,
                LeftScore = r.LeftStock > 0 ? r.LeftStock : (decimal?)null,
                RightScore = r.RightStock > 0 ? r.RightStock : (decimal?)null,
                EventEntryId = r.EventEntryId
            }).ToList();

            // The rodeo's own name, brand, delivery and tag number of the stock win over the
            // stock's base values.
            var stockData = rides.Select(r =>
            {
                // A match needs both the stock id and the ride's event, so an animal can carry
                // different values per event. With no match, every base stock value is used and
                // TagNumber is 0.
                var rs = rodeoStock.FirstOrDefault(s => s.StockId == r.StockId && s.EventId == r.CompetitionEvent.EventId);
                return new StockData
                {
                    RodeoId = r.RodeoId,
                    EventId = r.CompetitionEvent.EventId,
                    EventOrder = r.CompetitionEvent.Event?.DisplayOrder ?? 0,
                    EventName = r.CompetitionEvent.Event?.Description,
                    EventType = r.CompetitionEvent.Event?.EventType.ToString(),
                    StockId = r.Stock.StockId,
                    Brand = string.IsNullOrEmpty(rs?.Brand) ? r.Stock.Brand : rs.Brand,
                    StockNumber = r.Stock.StockId,
                    ContractorName = r.Stock.Contractor?.Name ?? string.Empty,
                    StockName = string.IsNullOrEmpty(rs?.Name) ? r.Stock.Name : rs.Name,
                    Delivery = (rs == null || rs.DeliveryType == DeliveryType.Unassigned ? r.Stock.DeliveryType : rs.DeliveryType).ToString(),
                    TagNumber = rs?.TagNumber ?? 0
                };
            }).ToList();

            // Rows left with no score on either side are dropped.
            return rideData
                .Select(ride => CreateRankingData(
                    ride,
                    stockData.FirstOrDefault(s => s.StockId == ride.StockId)))
                .Where(w => w.LeftScore != null || w.RightScore != null)
                .ToList();
        }

        /// <summary>
        /// Ride-side fields of a report row. StockId is kept to join each ride back to its stock
        /// data.
        /// </summary>
        private class RideData
        {
            public Int32 StockId { get; set; }
            public Jalranor.Common.Enum.EventIds EventId { get; set; }
            public string CompetitionDescription { get; set; }
            public string GoNumber { get; set; }
            public Int32? GoPosition { get; set; }
            public decimal? LeftScore { get; set; }
            public decimal? RightScore { get; set; }

            /// <summary>
            /// Nullable addition gives null when either mark is missing, so marks of 21.5 and null
            /// total null rather than 21.5.
            /// </summary>
            public decimal? TotalScore
            {
                get
                {
                    return LeftScore + RightScore;
                }
            }

            public Int32? EventEntryId { get; set; }
        }

        /// <summary>
        /// Stock-side fields of a report row, built one per ride and already resolved against the
        /// rodeo's own stock values.
        /// </summary>
        private class StockData
        {
            public Int32 RodeoId { get; set; }
            public Jalranor.Common.Enum.EventIds EventId { get; set; }
            public Int32 EventOrder { get; set; }
            public string EventName { get; set; }
            public string EventType { get; set; }
            public Int32 StockId { get; set; }
            public string Brand { get; set; }
            public Int32 StockNumber { get; set; }
            public string ContractorName { get; set; }
            public string StockName { get; set; }
            public string Delivery { get; set; }
            public Int32 TagNumber { get; set; }
        }

        /// <summary>
        /// The caller finds the stock row by StockId alone. When an animal was ridden in several
        /// events, the first such row supplies the event name, order and type.
        /// </summary>
        private static StockRankingData CreateRankingData(RideData ride, StockData stock)
        {
            if (stock == null) {
                return null;
            }

            // ContractorName can be trimmed without a null check because the projection turned a
            // missing contractor into an empty string.
            return new StockRankingData()
            {
                GoPosition = ride.GoPosition,
                GoNumber = ride.GoNumber,
                TotalScore = ride.TotalScore,
                StockId = stock.StockId,
                LeftScore = ride.LeftScore,
                RightScore = ride.RightScore,
                CompetitionDescription = ride.CompetitionDescription,
                EventName = stock.EventName,
                RodeoId = stock.RodeoId,
                EventOrder = stock.EventOrder,
                EventType = stock.EventType,
                Brand = stock.Brand,
                StockNumber = stock.StockNumber,
                ContractorName = stock.ContractorName.Trim(),
                StockName = stock.StockName,
                Delivery = stock.Delivery,
                TagNumber = stock.TagNumber,
            };
        }
    }
}
