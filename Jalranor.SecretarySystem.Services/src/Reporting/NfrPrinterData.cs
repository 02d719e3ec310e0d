/*
 * Flattens one go-round result and its matching aggregate result into a single printable row. The
 * constructor copies both sources. The display values are then derived on read: the contestant
 * name, the draw text, a score formatted by event, and money totals that combine go, added and
 * aggregate amounts.
 */
using Jalranor.Common.Enum;
using System.Collections.Generic;

namespace Jalranor.SecretarySystem.Services.Reporting
{
    public class NfrPrinterData
    {

        /// <summary>
        /// Both arguments must be non-null, since fields are read from each. The go's PlaceString
        /// stays in PlaceString, while the aggregate's goes to AggregatePlaceString.
        /// </summary>
        public NfrPrinterData(GoRoundData item, GoAggregateData aggregateItem)
        {
            RodeoId = item.RodeoId;
            EventEntryId = item.EventEntryId;
            EventType = item.EventType;
            GoPosition = item.GoPosition;
            Place = item.Place;
            TeamId = item.TeamId;
            LegacyPrefix = item.LegacyPrefix;
            MemberNumber = item.MemberNumber;
            ContestantNumber = item.ContestantNumber;
            // A tag number of 0 becomes an empty brand rather than "0", so Draw then starts with a
            // space.
            Brand = item.TagNumber == 0 ? "" : item.TagNumber.ToString();
            StockName = item.StockName;
            ContractorInitials = item.ContractorInitials;
            TotalScore = item.TotalScore;
            TotalTime = item.TotalTime;
            PayoffMoney = item.PayoffMoney;
            GroundMoney = item.GroundMoney;
            TeamOrder = item.TeamOrder;
            FirstName = item.FirstName;
            LastName = item.LastName;
            NickName = item.NickName;
            MemberId = item.MemberId;
            EventId = item.EventId;
            SortPosition = item.SortPosition;
            PlaceString = item.PlaceString;
            AggregatePlace = aggregateItem.AggregatePlace;
            AggregateMoney = aggregateItem.AggregateMoney;
            AggregateGround = aggregateItem.AggregateGround;
            AddedWinnings = aggregateItem.AddedWinnings;
            BaseWorldEarnings = aggregateItem.BaseWorldEarnings;
            WorldPlace = aggregateItem.WorldPlace;
            SummaryScore = aggregateItem.SummaryScore;
            NumberScores = aggregateItem.NumberScores;
            AggregatePlaceString = aggregateItem.PlaceString;
        }
        public int RodeoId { get; set; }
        public int EventEntryId { get; set; }
        public EventType EventType { get; set; }
        public int GoPosition { get; set; }
        public int? Place { get; set; }
        public int TeamId { get; set; }
        public string LegacyPrefix { get; set; }
        public int MemberNumber { get; set; }
        /// <summary>
        /// Prefix and member number are joined by one space.
        /// </summary>
        public string CardNumber => $"{LegacyPrefix} {MemberNumber}";
        public int? ContestantNumber { get; set; }

        public string Contestant
        {
            get
            {
                // The nickname is shown in parentheses only when it is set and differs from the
                // first name: "First (Nick) Last". Otherwise the result is "First Last".
                if (!string.IsNullOrEmpty(NickName) && NickName != FirstName)
                {
                    return $"{FirstName} ({NickName}) {LastName}";
                }
                return $"{FirstName} {LastName}";
            }
        }

        public string Brand { get; set; }
        public string StockName { get; set; }
        public string ContractorInitials { get; set; }

        public string Draw => $"{Brand} {StockName} {ContractorInitials}";
        public decimal? TotalScore { get; set; }
        public decimal? TotalTime { get; set; }
        public string Score
        {
            get
            {
                // LB is checked before the event type and uses N2, so 8.456 shows as "8.46". Other
                // timed events use F1, giving "8.5". Riding uses 0.##, so 82.50 shows as "82.5"
                // and 82 as "82". A null value prints as an empty string.
                if (EventId == EventIds.LB)
                {
                    return $"{TotalTime:N2}";
                }
                switch (EventType)
                {
                    case EventType.Timed:
                        return $"{TotalTime:F1}";
                    case EventType.Riding:
                        return $"{TotalScore:0.##}";
                    default:
                        return "";
                }
            }
        }
        public decimal PayoffMoney { get; set; }
        public decimal GroundMoney { get; set; }
        /// <summary>
        /// Go payoff plus go ground money.
        /// </summary>
        public decimal TotalMoney => PayoffMoney + GroundMoney;
        public int TeamOrder { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string NickName { get; set; }
        public int MemberId { get; set; }
        public EventIds EventId { get; set; }
        public int SortPosition { get; set; }
        public string PlaceString { get; set; }
        public int? AggregatePlace { get; set; }
        public decimal AggregateMoney { get; set; }
        public decimal? AggregateGround { get; set; }
        public decimal AddedWinnings { get; set; }
        /// <summary>
        /// Payoff, added winnings and aggregate money plus aggregate ground, with null counted as
        /// 0. Go ground money is counted only in TotalMoney. For example, 1000 + 200 + 500 + null
        /// gives 1700.
        /// </summary>
        public decimal RodeoEarnings => PayoffMoney + AddedWinnings + AggregateMoney + AggregateGround.GetValueOrDefault();
        public decimal BaseWorldEarnings { get; set; }
        /// <summary>
        /// Base world earnings plus this rodeo's earnings, for example 50000 + 1700 = 51700.
        /// </summary>
        public decimal WorldEarnings => BaseWorldEarnings + RodeoEarnings;
        public string WorldPlace { get; set; }
        public string SummaryScore { get; set; }
        public int NumberScores { get; set; }
        /// <summary>
        /// Aggregate money plus aggregate ground (null as 0), returned as a double.
        /// </summary>
        public double FakeAggregateMoney { get => (double)AggregateMoney + (double)AggregateGround.GetValueOrDefault(); }
        public string AggregatePlaceString { get; set; }
        /// <summary>
        /// SummaryScore "245.5" with NumberScores 3 gives "245.5/3".
        /// </summary>
        public string SummaryScoreString => SummaryScore + "/" + NumberScores.ToString();
    }
}
