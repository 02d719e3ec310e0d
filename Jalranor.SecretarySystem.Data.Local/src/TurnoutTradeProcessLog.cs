/*
 * Records one logged turnout or trade action for a rodeo and tracks how it was handled. Each row
 * holds a snapshot of the acting member and partner, plus a mirrored Trade set for the member and
 * partner on the other side, with go, performance and position for each side. These identity
 * fields are copied values rather than foreign keys, so they keep what was recorded even if the
 * source rows change later. The closing flags and dates track when the row was viewed, processed
 * or failed.
 */
using Jalranor.Common.Enum;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    public class TurnoutTradeProcessLog
    {
        /// <summary>
        /// Every property carries an explicit Column name equal to its own name, so renaming a
        /// property in code leaves the stored column name unchanged.
        /// </summary>
        [Key(), DatabaseGenerated(DatabaseGeneratedOption.Identity), Column("TurnoutTradeProcessLogId")]
        public int TurnoutTradeProcessLogId { get; set; }

        /// <summary>
        /// DatabaseGenerated None means code supplies this value; ForeignKey names the Rodeo
        /// navigation at the end of the class.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.None), ForeignKey("Rodeo"), Column("RodeoId")]
        public int RodeoId { get; set; }

        /// <summary>
        /// Mapped as datetime2, which holds the full .NET DateTime range, including
        /// DateTime.MinValue, unlike SQL Server datetime; the other datetime2 columns follow the
        /// same rule.
        /// </summary>
        [Column("ActualLegacyDate", TypeName = "datetime2")]
        public DateTime? ActualLegacyDate { get; set; }

        [Column("ActionType")]
        public TurnoutTradeProcessLogActionType ActionType { get; set; }

        /// <summary>
        /// Required and at most 255 characters, so validation rejects a null value or a longer one.
        /// </summary>
        [Required(), StringLength(255), Column("Description")]
        public string Description { get; set; }

        /// <summary>
        /// Nullable, so an action need not belong to one event; IsTeamAction marks team actions.
        /// </summary>
        [Column("EventId")]
        public EventIds? EventId { get; set; }

        [Column("IsTeamAction")]
        public bool IsTeamAction { get; set; }

        /// <summary>
        /// Go, PerfNumber and PerfPosition are not nullable and stay 0 when unset.
        /// </summary>
        [Column("Go")]
        public int Go { get; set; }

        [Column("PerfNumber")]
        public int PerfNumber { get; set; }

        [StringLength(255), Column("PerfDescription")]
        public string PerfDescription { get; set; }

        [Column("PerfPosition")]
        public int PerfPosition { get; set; }

        /// <summary>
        /// Member fields: the prefix is limited to one character, and the number, card type,
        /// contestant and person ids are all nullable.
        /// </summary>
        [Column("MemberNumber")]
        public int? MemberNumber { get; set; }

        [StringLength(1), Column("MemberPrefix")]
        public string MemberPrefix { get; set; }

        [Column("MemberCardTypeId")]
        public int? MemberCardTypeId { get; set; }

        [Column("MemberContestantNo")]
        public int? MemberContestantNo { get; set; }

        [StringLength(255), Column("MemberName")]
        public string MemberName { get; set; }

        [Column("MemberZensavanPersonId")]
        public int? MemberZensavanPersonId { get; set; }

        [Column("PartnerNumber")]
        public int? PartnerNumber { get; set; }

        [StringLength(1), Column("PartnerPrefix")]
        public string PartnerPrefix { get; set; }

        [Column("PartnerCardTypeId")]
        public int? PartnerCardTypeId { get; set; }

        [Column("PartnerContestantNo")]
        public int? PartnerContestantNo { get; set; }

        [StringLength(255), Column("PartnerName")]
        public string PartnerName { get; set; }

        [Column("PartnerZensavanPersonId")]
        public int? PartnerZensavanPersonId { get; set; }

        /// <summary>
        /// The Trade fields mirror the member and partner fields above for the other side of a
        /// trade.
        /// </summary>
        [Column("TradeGo")]
        public int TradeGo { get; set; }

        [Column("TradePerfNumber")]
        public int TradePerfNumber { get; set; }

        [StringLength(255), Column("TradePerfDescription")]
        public string TradePerfDescription { get; set; }

        [Column("TradePerfPosition")]
        public int TradePerfPosition { get; set; }

        [Column("TradeMemberNumber")]
        public int? TradeMemberNumber { get; set; }

        [StringLength(1), Column("TradeMemberPrefix")]
        public string TradeMemberPrefix { get; set; }

        [Column("TradeMemberCardTypeId")]
        public int? TradeMemberCardTypeId { get; set; }

        [Column("TradeMemberContestantNo")]
        public int? TradeMemberContestantNo { get; set; }

        [StringLength(255), Column("TradeMemberName")]
        public string TradeMemberName { get; set; }

        [Column("TradeMemberZensavanPersonId")]
        public int? TradeMemberZensavanPersonId { get; set; }

        [Column("TradePartnerNumber")]
        public int? TradePartnerNumber { get; set; }

        [StringLength(1), Column("TradePartnerPrefix")]
        public string TradePartnerPrefix { get; set; }

        [Column("TradePartnerCardTypeId")]
        public int? TradePartnerCardTypeId { get; set; }

        [Column("TradePartnerContestantNo")]
        public int? TradePartnerContestantNo { get; set; }

        [StringLength(255), Column("TradePartnerName")]
        public string TradePartnerName { get; set; }

        [Column("TradePartnerZensavanPersonId")]
        public int? TradePartnerZensavanPersonId { get; set; }

        /// <summary>
        /// Old and new turnout ids are kept side by side, and both are nullable.
        /// </summary>
        [Column("TurnoutId")]
        public int? TurnoutId { get; set; }

        [Column("NewTurnoutId")]
        public int? NewTurnoutId { get; set; }

        /// <summary>
        /// The column name marks this value as UTC, but nothing here converts it or checks its
        /// DateTime kind.
        /// </summary>
        [Column("TurnoutDateUTC", TypeName = "datetime2")]
        public DateTime? TurnoutDateUTC { get; set; }

        [Column("PartnerPlanId")]
        public int? PartnerPlanId { get; set; }

        [StringLength(255), Column("PartnerPlanDesc")]
        public string PartnerPlanDesc { get; set; }

        /// <summary>
        /// Team id and number for each side; all four are nullable.
        /// </summary>
        [Column("TeamId")]
        public int? TeamId { get; set; }

        [Column("TeamNumber")]
        public int? TeamNumber { get; set; }

        [Column("TradeTeamId")]
        public int? TradeTeamId { get; set; }

        [Column("TradeTeamNumber")]
        public int? TradeTeamNumber { get; set; }

        /// <summary>
        /// Both viewed dates are nullable and stay empty until set.
        /// </summary>
        [Column("FirstViewedDate", TypeName = "datetime2")]
        public DateTime? FirstViewedDate { get; set; }

        [Column("LastViewedDate", TypeName = "datetime2")]
        public DateTime? LastViewedDate { get; set; }

        /// <summary>
        /// IsProcessed with ProcessedDate, and IsError with ErrorDate and ErrorResolved, are
        /// separate columns; nothing here keeps a flag and its date in step.
        /// </summary>
        [Column("IsProcessed")]
        public bool IsProcessed { get; set; }

        [Column("ProcessedDate", TypeName = "datetime2")]
        public DateTime? ProcessedDate { get; set; }

        [Column("IsError")]
        public bool IsError { get; set; }

        [Column("ErrorDate", TypeName = "datetime2")]
        public DateTime? ErrorDate { get; set; }
        
        [Column("ErrorResolved")]
        public bool ErrorResolved { get; set; }

        /// <summary>
        /// Error text of up to 1500 characters.
        /// </summary>
        [StringLength(1500), Column("Error")]
        public string Error { get; set; }
        /// <summary>
        /// Navigation bound by the ForeignKey attribute on RodeoId.
        /// </summary>
        public virtual Rodeo Rodeo { get; set; }
    }
}
