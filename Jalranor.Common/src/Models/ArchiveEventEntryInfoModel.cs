/*
 * Carries one archived event entry, combining its current and original placement with contestant,
 * team, card, stock and turnout details. The static FillFromReader copies the current row of an
 * IDataReader into an existing instance by column name, so the reader must already be positioned
 * on a row. Nullable columns turn DBNull into null or a zero default, while the other columns are
 * cast directly.
 */
using System;
using System.Data;
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
    public class ArchiveEventEntryInfoModel
    {
        public int ZensavanPersonId { get; set; }
        public int? ContestantNumber { get; set; }
        public ZensavanEventIds? EventId { get; set; }
        public string EventCode { get; set; }
        public int CompetitionId { get; set; }
        public GoType GoType { get; set; }
        public int GoNumber { get; set; }
        public CompetitionType CompetitionType { get; set; }
        public decimal SequenceNumber { get; set; }
        /// <summary>
        /// The Orig members describe the entry's original placement. FillFromReader stores 0, 0m or
        /// CompetitionType.Unknown for them when the column is null, so zero stands for no original
        /// value.
        /// </summary>
        public ZensavanEventIds? OrigEventId { get; set; }
        public string OrigEventCode { get; set; }
        public int OrigCompetitionId { get; set; }
        public GoType OrigGoType { get; set; }
        public int OrigGoNumber { get; set; }
        public CompetitionType OrigCompetitionType { get; set; }
        public decimal OrigSequenceNumber { get; set; }
        public int GoPosition { get; set; }
        public int CompetitionPosition { get; set; }
        public int OriginalGoPosition { get; set; }
        public int OriginalCompetitionPosition { get; set; }
        public string LegacyPrefix { get; set; }
        public int MemberNumber { get; set; }
        public int? TeamId { get; set; }
        public int? TeamNumber { get; set; }
        public string CreditCode { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string HometownCity { get; set; }
        public int? HometownStateId { get; set; }
        public string HometownStateCode { get; set; }
        public int ArchiveCardTypeId { get; set; }
        public int ArchiveCardLevelId { get; set; }
        public string CircuitCode { get; set; }
        public int MemberId { get; set; }
        public int? StockId { get; set; }
        public string Brand { get; set; }
        public string Initials { get; set; }
        public int? TurnoutCodeId { get; set; }
        public string TurnoutCode { get; set; }

        /// <summary>
        /// Mutates the given item rather than returning a new one. Columns cast without a DBNull
        /// check must be non-null and of exactly the cast type, since unboxing a DBNull or a
        /// different numeric type such as long throws InvalidCastException.
        /// </summary>
        public static void FillFromReader(ArchiveEventEntryInfoModel item, IDataReader reader)
        {
            item.ZensavanPersonId = (int)reader["ZensavanPersonId"];
            // Nullable ints map DBNull to an empty int?, so a null ContestantNumber stays null
            // rather than becoming 0.
            item.ContestantNumber = reader["ContestantNumber"] == DBNull.Value ? new int?() : (int)reader["ContestantNumber"];
            // Casting through int? keeps a DBNull-free value as a nullable enum; the value is not
            // checked against defined ZensavanEventIds members.
            item.EventId = reader["EventId"] == DBNull.Value ? default(ZensavanEventIds?) : (ZensavanEventIds?)(int?)reader["EventId"];
            item.EventCode = reader["EventCode"] == DBNull.Value ? null : (string)reader["EventCode"];
            item.CompetitionId = (int)reader["CompetitionId"];
            item.GoType = (GoType)(int)reader["GoType"];
            item.GoNumber = (int)reader["GoNumber"];
            // Unboxes the column straight to CompetitionType, so the boxed value must have the
            // enum's underlying type; GoType above goes through an int unbox first.
            item.CompetitionType = (CompetitionType)reader["CompetitionType"];
            // The direct decimal cast needs a decimal column; a float or double column would fail
            // to unbox.
            item.SequenceNumber = (decimal)reader["SequenceNumber"];
            item.OrigEventId = reader["OrigEventId"] == DBNull.Value ? default(ZensavanEventIds?) : (ZensavanEventIds?)(int?)reader["OrigEventId"];
            item.OrigEventCode = reader["OrigEventCode"] == DBNull.Value ? null : (string)reader["OrigEventCode"];
            item.OrigCompetitionId = reader["OrigCompetitionId"] == DBNull.Value ? 0 : (int)reader["OrigCompetitionId"];
            // A null OrigGoType becomes (GoType)0, whichever member that is, whereas a null
            // OrigCompetitionType below becomes CompetitionType.Unknown.
            item.OrigGoType = (GoType)(reader["OrigGoType"] == DBNull.Value ? 0 : (int)reader["OrigGoType"]);
            item.OrigGoNumber = reader["OrigGoNumber"] == DBNull.Value ? 0 : (int)reader["OrigGoNumber"];
            item.OrigCompetitionType = reader["OrigCompetitionType"] == DBNull.Value ? CompetitionType.Unknown : (CompetitionType)reader["OrigCompetitionType"];
            item.OrigSequenceNumber = reader["OrigSequenceNumber"] == DBNull.Value ? 0m : (decimal)reader["OrigSequenceNumber"];
            // The reader columns CardLevelId and CardTypeId feed the ArchiveCard-prefixed
            // properties, and a null in either maps to 0.
            item.ArchiveCardLevelId = reader["CardLevelId"] == DBNull.Value ? 0 : (int)reader["CardLevelId"];
            item.ArchiveCardTypeId = reader["CardTypeId"] == DBNull.Value ? 0 : (int)reader["CardTypeId"];
            // The position columns have no DBNull check, so a null GoPosition or
            // OriginalGoPosition in the row throws.
            item.GoPosition = (int)reader["GoPosition"];
            item.CompetitionPosition = (int)reader["CompetitionPosition"];
            item.OriginalGoPosition = (int)reader["OriginalGoPosition"];
            item.OriginalCompetitionPosition = (int)reader["OriginalCompetitionPosition"];
            item.LegacyPrefix = reader["LegacyPrefix"] == DBNull.Value ? null : (string)reader["LegacyPrefix"];
            item.MemberNumber = (int)reader["MemberNumber"];
            item.TeamId = reader["TeamId"] == DBNull.Value ? new int?() : (int)reader["TeamId"];
            item.TeamNumber = reader["TeamNumber"] == DBNull.Value ? new int?() : (int)reader["TeamNumber"];
            // String columns turn DBNull into null, never into an empty string.
            item.CreditCode = reader["CreditCode"] == DBNull.Value ? null : (string)reader["CreditCode"];
            item.LastName = reader["LastName"] == DBNull.Value ? null : (string)reader["LastName"];
            item.FirstName = reader["FirstName"] == DBNull.Value ? null : (string)reader["FirstName"];
            item.CircuitCode = reader["CircuitCode"] == DBNull.Value ? null : (string)reader["CircuitCode"];
            item.MemberId = (int)reader["MemberId"];
            item.StockId = reader["StockId"] == DBNull.Value ? new int?() : (int)reader["StockId"];
            item.Brand = reader["Brand"] == DBNull.Value ? null : (string)reader["Brand"];
            item.Initials = reader["Initials"] == DBNull.Value ? null : (string)reader["Initials"];
            item.TurnoutCodeId = reader["TurnoutCodeId"] == DBNull.Value ? new int?() : (int)reader["TurnoutCodeId"];
            item.TurnoutCode = reader["TurnoutCode"] == DBNull.Value ? null : (string)reader["TurnoutCode"];
        }
    }
}
