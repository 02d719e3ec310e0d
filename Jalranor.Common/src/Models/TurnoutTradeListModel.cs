/*
 * Groups a rodeo's trades, turnouts and moves into three lists and defines the move record. A
 * MoveItemModel is either built empty or filled from a TradeItemModel: the constructor copies that
 * item's description, event, times, team, and both sides' event-entry, go and performance data.
 * The four action flags and both sides' competition and go positions come from the caller.
 */
using System;
using System.Collections.Generic;

namespace Jalranor.Common.Models {
    public class TurnoutTradeListModel : ZensavanModelBase {
        public int RodeoId { get; set; }

        public int RodeoNumber { get; set; }

        /// <summary>
        /// The three lists have no initializer, so they stay null until assigned.
        /// </summary>
        public List<TradeItemModel> Trades { get; set; }

        public List<TurnoutItemModel> Turnouts { get; set; }

        public List<MoveItemModel> Moves { get; set; }
    }

    public class MoveItemModel {
        /// <summary>
        /// Starts both added-contestant lists empty so callers can add to them without a null
        /// check; every other property keeps its default.
        /// </summary>
        public MoveItemModel() {
            AddedContestants = new List<PersonModel>();
            AddedContestantNumbers = new List<int>();
        }

        /// <summary>
        /// The four flags are stored exactly as passed, so any combination, including none or
        /// several true, is accepted. A null tradeItem throws NullReferenceException at its first
        /// read.
        /// </summary>
        public MoveItemModel(TradeItemModel tradeItem, bool isAdd, bool isDelete, bool isUpdate, bool isMove, int origCompetitionPosition, int tradeCommpetitionPosition, int origGoPosition, int tradeGoPosition) {
            IsAdd = isAdd;
            IsDelete = isDelete;
            IsUpdate = isUpdate;
            IsMove = isMove;

            Description = tradeItem.Description;
            EventId = tradeItem.EventId;
            MoveTime = tradeItem.TradeTime;
            MoveTimeUTC = tradeItem.TradeTimeUTC;

            IsTeamMove = tradeItem.IsTeamTrade;
            // TeamId and TeamNumber come from the original side only; no trade-side team value is
            // copied.
            TeamId = tradeItem.OriginalTeamId;
            TeamNumber = tradeItem.OriginalTeamNumber;

            OriginalCompetitionEventId = tradeItem.OriginalCompetitionEventId;
            // Positions come from the parameters rather than from tradeItem, so the caller decides
            // the competition and go positions on each side.
            OriginalCompetitionPosition = origCompetitionPosition;
            OriginalGoPosition = origGoPosition;
            OriginalEventEntryId = tradeItem.OriginalEventEntryId;
            OriginalGoNumber = tradeItem.OriginalGoNumber;
            OriginalPerfNumber = tradeItem.OriginalPerfNumber;
            OriginalPerfDateTime = tradeItem.OriginalPerfDateTime;

            TradeCompetitionEventId = tradeItem.TradeCompetitionEventId;
            TradeCompetitionPosition = tradeCommpetitionPosition;
            TradeGoPosition = tradeGoPosition;
            TradeEventEntryId = tradeItem.TradeEventEntryId;
            TradeGoNumber = tradeItem.TradeGoNumber;
            TradePerfNumber = tradeItem.TradePerfNumber;
            TradePerfDateTime = tradeItem.TradePerfDateTime;

            //trader details
            MemberNumber = tradeItem.OriginalMemberNumber;
            ContestantNumber = tradeItem.OriginalContestantNumber;
            MemberEndorsementTypeId = tradeItem.OriginalMemberEndorsementTypeId;
            MemberCardTypeId = tradeItem.OriginalMemberCardTypeId;
            PersonId = tradeItem.OriginalPersonId;
            Name = tradeItem.OriginalMemberName;

            //partner details
            PartnerMemberNumber = tradeItem.OriginalPartnerMemberNumber;
            PartnerContestantNumber = tradeItem.OriginalPartnerContestantNumber;
            PartnerEndorsementTypeId = tradeItem.OriginalPartnerEndorsementTypeId;
            PartnerCardTypeId = tradeItem.OriginalPartnerCardTypeId;
            // Trader and partner identity fields are all read from tradeItem's Original members.
            PartnerPersonId = tradeItem.OriginalPartnerPersonId;
            PartnerName = tradeItem.OriginalPartnerName;

            // Repeats the parameterless constructor's list setup, since this constructor does not
            // chain to it.
            AddedContestants = new List<PersonModel>();
            AddedContestantNumbers = new List<int>();
        }

        public bool IsAdd { get; set; }

        public bool IsDelete { get; set; }

        public bool IsUpdate { get; set; }

        public bool IsMove { get; set; }

        public string Description { get; set; }

        public Enum.ZensavanEventIds EventId { get; set; }

        /// <summary>
        /// AddedContestants and AddedContestantNumbers are separate lists, and nothing in this
        /// class keeps their lengths or order in step.
        /// </summary>
        public List<PersonModel> AddedContestants { get; set; }

        public List<int> AddedContestantNumbers { get; set; }

        public int MemberNumber { get; set; }

        public int ContestantNumber { get; set; }

        public int? MemberEndorsementTypeId { get; set; }

        public Enum.CardTypeIds? MemberCardTypeId { get; set; }

        public int PersonId { get; set; }

        public string Name { get; set; }

        public int PartnerMemberNumber { get; set; }

        public int PartnerContestantNumber { get; set; }

        public int? PartnerEndorsementTypeId { get; set; }

        public Enum.CardTypeIds? PartnerCardTypeId { get; set; }

        public int PartnerPersonId { get; set; }

        public string PartnerName { get; set; }

        public int? TeamId { get; set; }

        /// <summary>
        /// TeamNumber is non-nullable while TeamId is nullable, so a move with no team still holds
        /// whatever OriginalTeamNumber had, or 0 after the parameterless constructor.
        /// </summary>
        public int TeamNumber { get; set; }

        public bool IsTeamMove { get; set; }

        public int OriginalGoNumber { get; set; }

        public int TradeGoNumber { get; set; }

        public int OriginalPerfNumber { get; set; }

        public int TradePerfNumber { get; set; }

        public DateTime? OriginalPerfDateTime { get; set; }

        public DateTime? TradePerfDateTime { get; set; }

        /// <summary>
        /// MoveTime and MoveTimeUTC are non-nullable, so after the parameterless constructor both
        /// hold DateTime.MinValue until they are set.
        /// </summary>
        public DateTime MoveTime { get; set; }

        public DateTime MoveTimeUTC { get; set; }
        
        public int OriginalCompetitionEventId { get; set; }

        public int OriginalEventEntryId { get; set; }

        public int TradeCompetitionEventId { get; set; }

        public int TradeEventEntryId { get; set; }

        public int OriginalGoPosition {get; set;}

        public int TradeGoPosition {get; set;}

        public int OriginalCompetitionPosition {get; set;}

        public int TradeCompetitionPosition {get; set;}
    }
}
