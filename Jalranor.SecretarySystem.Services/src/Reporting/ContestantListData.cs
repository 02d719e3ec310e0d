/*
 * Wraps one rodeo contestant model as a report row and reads the list columns through it. The
 * event list, name, numbers, address, turnout and circuit code all read through ContestantModel,
 * so it must be set before any of them is read. TotalFees and the two Do flags are set by the
 * caller.
 */
using System.Collections.Generic;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Services.Reporting
{
    public class ContestantListData
    {
        public RodeoContestantModel ContestantModel { get; set; }

        /// <summary>
        /// Each of the ten values is joined with commas, then any comma next to a space is removed
        /// together with that space. So if IsTD gives "TD", IsBB a single space and IsBR "BR", the
        /// result is "TD,BR".
        /// </summary>
        public string EventList => $"{ContestantModel.IsTD},{ContestantModel.IsBB},{ContestantModel.IsBR},{ContestantModel.IsGB},{ContestantModel.IsLB},{ContestantModel.IsSB},{ContestantModel.IsSR},{ContestantModel.IsSW},{ContestantModel.IsTRHD},{ContestantModel.IsTRHL}"
            .Replace(" ,", "").Replace(", ", "");

        public decimal TotalFees { get; set; }
        public Member Contestant => ContestantModel.Contestant;
        public string ContestantName => Contestant.GetInvertedName();
        public int ContestantNumber => ContestantModel.ContestantNumber;
        /// <summary>
        /// Prefix and number are separated by one space, for example "AB 1234".
        /// </summary>
        public string MemberNumber => $"{Contestant.CardType.LegacyPrefix} {Contestant.MemberNumber}";

        /// <summary>
        /// The city stands alone when the state id is Unknown. Otherwise ", " and the state code
        /// follow it. A null state id is read through GetValueOrDefault first.
        /// </summary>
        public string Address => $"{Contestant.HometownCity}{(Contestant.HometownStateId.GetValueOrDefault() != StateIds.Unknown ? ", " + Contestant.HometownState.Code : "")}";

        public bool HasTurnout => ContestantModel.HasTurnout;
        public string TurnoutCode
        {
            get
            {
                if (!HasTurnout) return "";
                // Takes the code from the first event entry that carries a turnout code id.
                return ContestantModel.EventEntryData.Find(ee => ee.TurnoutCodeId.HasValue).TurnoutData.Code;
            }
        }
        public bool DoDetailedTurnout { get; set; }
        public string DetailedTurnout
        {
            get
            {
                if (!HasTurnout) return "";
                return ContestantModel.TurnoutDesc;
            }
        }
        public bool DoCircuitCode { get; set; }
        public string CircuitCode => ContestantModel.Contestant.Circuit.Code;
    }
}
