/*
 * One contestant's standing in an event at a rodeo: points, average and what-if winnings, current
 * go and rank text. Unlike most models here, it does not derive from ZensavanModelBase.
 */
using Jalranor.Common.Enum;
using System;

namespace Jalranor.Common.Models
{
    public class RodeoStandingRecord
    {
        public string MemberNumber { get; set; }
        public string EventCd { get; set; }
        public int ServiceContestantID { get; set; }
        public ZensavanEventIds ServiceEventID { get; set; }
        public int ServiceRideID { get; set; }
        public decimal TotalPoints { get; set; }
        public decimal GoPoints { get; set; }
        public decimal AverageWinnings { get; set; }
        public decimal WhatIfAverageWinnings { get; set; }
        public int CurrentGo { get; set; }
        /// <summary>
        /// Rank and PrevRank are strings, so any ordering by them is textual.
        /// </summary>
        public string Rank { get; set; }
        public string PrevRank { get; set; }
        public int RodeoID { get; set; }
        public string AverageScore { get; set; }
        public string AveragePlace { get; set; }
        public Nullable<decimal> TotalGroundEarnings { get; set; }
    }
}
