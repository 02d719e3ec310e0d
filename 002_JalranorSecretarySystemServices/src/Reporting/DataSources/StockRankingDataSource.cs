using Caliburn.Micro;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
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

        public async Task<IEnumerable> GetData(Report report)
        {
            var uow = IoC.Get<ISecretarySystemUnitOfWork>();
            var rodeoId = (int)report.Parameters.FirstOrDefault(p => p.Name == "@RodeoId").Value;
            var showStockRidesOnly = (bool)report.Parameters.FirstOrDefault(p => p.Name == "@ShowStockRidesOnly").Value;
            // When "@ShowAllCompetitionEvents" is true only competition events are selected,
            // otherwise all; the selection is the opposite of the parameter name.
            var competitionEvents = (bool)report.Parameters.FirstOrDefault(p => p.Name == "@ShowAllCompetitionEvents").Value ? Common.Enum.EventSelectionIds.CompetitionEvent : Common.Enum.EventSelectionIds.All;
            // leftRide and rightRide are ride sequence numbers; leftScore and rightScore are score
            // codes that decide whether a voided score is kept.
            var leftRide = (int)report.Parameters.FirstOrDefault(p => p.Name == "@pLeftRide").Value;
            var leftScore = (int)report.Parameters.FirstOrDefault(p => p.Name == "@pLeftScore").Value;
            var rightRide = (int)report.Parameters.FirstOrDefault(p => p.Name == "@pRightRide").Value;
            var rightScore = (int)report.Parameters.FirstOrDefault(p => p.Name == "@pRightScore").Value;

            var eventEntries = await uow.EventEntries.GetEventEntries(competitionEventSelectionId: competitionEvents, stockId: null, rodeoId: rodeoId);

            // Each entry becomes one row holding the scores of the two chosen rides; EventEntryId
            // links it to reride history below.
            var rideData = eventEntries.Select(ee => new RideData() {
                StockId = ee.CompetitionEvent.Stock.StockId,
                EventId = ee.CompetitionEvent.Event.EventId,
                CompetitionDescription = ee.CompetitionEvent.Description, 
                GoNumber = ee.CompetitionEvent.Go.GoNumber,
                GoPosition = ee.GoPosition,
                LeftScore = ee.GetRideScore(leftRide),
                RightScore = ee.GetRideScore(rightRide),
                EventEntryId = ee.EventEntryId
            }).ToList();

            if (showStockRidesOnly)
            {
                // Only stock rides need be considered

                rideData = rideData
                    .Where(r => r.EventId.IsStockEvent())
                    .ToList();
            }

            // Have to check subsequent rides for reride results which are not stored
            // in RerideHistory.

            var rerideHistory = await uow.RerideHistory.GetRerideHistoryForRodeo(rodeoId);

            // Reride rows whose entry has no ride row, for example after the stock-only filter,
            // are dropped. VoidScore is the score recorded on the reride row for the voided entry,
            // or null.
            var rerides = rerideHistory
                .Select(r => new 
                {
                    r.VoidedEventEntryId,
                    r.EventEntryId,
                    r.OriginalSequenceNbr,
                    r.SequenceNbr,
                    Ride = rideData.FirstOrDefault(ride => ride.EventEntryId == r.EventEntryId),
                    VoidScore = (decimal?)rerideHistory.FirstOrDefault(r1 => r1.EventEntryId == r.VoidedEventEntryId)?.Score
                })
                .Where(r => r.Ride != null)
                .ToList();

            foreach (var reride in rerides)
            {
                // Populate the rerideData with the ride information for
                // rides which have the void.

                if (reride.Ride.EventEntryId == reride.VoidedEventEntryId)
                {
                    // These flags show whether the reride moved a score off the left or right ride
                    // sequence.
                    var wasLeftRide = reride.OriginalSequenceNbr == leftRide;
                    var thisIsLeftRide = reride.SequenceNbr == leftRide;
                    var wasRightRide = reride.OriginalSequenceNbr == rightRide;
                    var thisIsRightRide = reride.SequenceNbr == rightRide;

                    // The following is required to ensure that a reride -> void -> reride
                    // sequence doesn't wipe out the voided score.

                    if (wasLeftRide && !thisIsLeftRide)
                    {
                        // Score codes 4 to 7 keep the voided score on the report; any other code
                        // blanks it.
                        if (leftScore >= 4 && leftScore <= 7)
                        {
                            reride.Ride.LeftScore = reride.VoidScore;
                        }
                        else
                        {
                            reride.Ride.LeftScore = null;
                        }
                    }

                    if (wasRightRide && !thisIsRightRide)
                    {
                        if (rightScore >= 4 && rightScore <= 7)
                        {
                            reride.Ride.RightScore = reride.VoidScore;
                        }
                        else
                        {
                            reride.Ride.RightScore = null;
                        }
                    }
                }

                // Empty out the ride score if the ride score is still a voided score
                // or if the ride was scratched for some other reason.

                if (reride.Ride.LeftScore >= 0 && reride.Ride.LeftScore <= 3)
                {
                    reride.Ride.LeftScore = null;
                }

                if (reride.Ride.RightScore >= 0 && reride.Ride.RightScore <= 3)
                {
                    reride.Ride.RightScore = null;
                }
            }

            var stockData = eventEntries.Select(r => new StockData() {
                RodeoId = r.CompetitionEvent.RodeoId,
                EventId = r.CompetitionEvent.Event.EventId,
                EventOrder = r.CompetitionEvent.Event.EventOrder,
                EventName = r.CompetitionEvent.Event.EventName,
                EventType = r.CompetitionEvent.Event.EventCode,
                StockId = r.CompetitionEvent.Stock.StockId,
                Brand = r.CompetitionEvent.Stock.Brand,
                StockNumber = r.CompetitionEvent.Stock.StockNumber,
                ContractorName = r.CompetitionEvent.Stock.Contractor.FullName,
                StockName = r.CompetitionEvent.Stock.StockName,
                Delivery = r.CompetitionEvent.Stock.Delivery,
                TagNumber = r.CompetitionEvent.Stock.TagNumber
            }).ToList();

            // Rows with no matching stock give null from CreateRankingData, and the filter below
            // then throws on them. Rows left with no score on either side are dropped.
            return rideData
                .Select(ride => CreateRankingData(
                    ride,
                    stockData.FirstOrDefault(s => s.StockId == ride.StockId)))
                .Where(w => w.LeftScore != null || w.RightScore != null)
                .ToList();
        }

        /// <summary>
        /// One ride row per event entry, with the left and right scores chosen by the report
        /// parameters.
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
            /// Null when either score is null, so a ride with one blank side has no total.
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
        /// Returns null when no stock matches the ride. ContractorName must not be null because it
        /// is trimmed.
        /// </summary>
        private static StockRankingData CreateRankingData(RideData ride, StockData stock)
        {
            if (stock == null) {
                return null;
            }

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
