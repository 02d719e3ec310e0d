/*
 * Builds string sort keys for pairs that match a downloaded record to its local counterpart, so
 * the pairs can be ordered by plain string comparison. Most keys join numeric segments that are
 * left-padded with zeros to fixed widths, so "007" sorts before "012" just as 7 sorts before 12.
 * Every overload that takes a match returns an empty string when both sides are null. Most
 * overloads read the local entry only when it exists and its leading key field is positive, and
 * read the downloaded entry otherwise. Entry keys embed the competition-event keys built by
 * GetSortValueFromCompetitionEvent.
 */
using Jalranor.Common.Enum;
using Jalranor.Common.Util;
using Jalranor.ScoreService.Entity;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Services.Factories.Download
{
    public static class PartialSorts
    {
        /// <summary>
        /// Keys a member pair by the publish name of the chosen side.
        /// </summary>
        public static string GetSortValue(DownloadToLocalMatchModel<ActiveMemberData, Data.Local.Entity.Member> match)
        {
            if (match.LocalEntry == null && match.DownloadedEntry == null)
            {
                return string.Empty;
            }

            // The first check ensures that when LocalEntry is null the downloaded entry is not. A
            // local member number of zero or below also switches to the downloaded side.
            if (match.LocalEntry == null || match.LocalEntry.MemberNumber <= 0)
            {
                if (match.DownloadedEntry.MemberNumber.ToString().PadLeft(8, '0') + match.DownloadedEntry.PublishName == null)
                {
                    return match.DownloadedEntry.LastName.SafeFixLength(30) + "_" + match.DownloadedEntry.FirstName.SafeFixLength(30);
                }
                return match.DownloadedEntry.PublishName.SafeFixLength(100);
            }

            if (match.LocalEntry.MemberNumber.ToString().PadLeft(8, '0') + match.LocalEntry.PublishName == null)
            {
                return match.LocalEntry.LastName.SafeFixLength(30) + "_" + match.LocalEntry.FirstName.SafeFixLength(30);
            }
            return match.LocalEntry.PublishName.SafeFixLength(100);
        }

        /// <summary>
        /// Takes the local side only when it exists with a positive ContractorTypeId. The key is
        /// the contractor name, or, when no Contractor object is loaded, the RodeoStockContractorId
        /// zero-padded to 10 digits, so 57 gives "0000000057".
        /// </summary>
        public static string GetSortValue(DownloadToLocalMatchModel<RodeoStockContractor, Data.Local.Entity.RodeoStockContractor> match)
        {
            if (match.LocalEntry == null && match.DownloadedEntry == null)
            {
                return string.Empty;
            }

            if (match.LocalEntry == null || match.LocalEntry.ContractorTypeId <= 0)
            {
                if (match.DownloadedEntry.Contractor == null)
                {
                    return match.DownloadedEntry.RodeoStockContractorId.ToString().PadLeft(10, '0');
                }

                return match.DownloadedEntry.Contractor.Name.SafeFixLength(30);
            }

            if (match.LocalEntry.Contractor == null)
            {
                return match.LocalEntry.RodeoStockContractorId.ToString().PadLeft(10, '0');
            }

            return match.LocalEntry.Contractor.Name.SafeFixLength(30);
        }

        /// <summary>
        /// For a defined member, eventId.ToString() gives the enum member's name, not its number,
        /// so the first segment is that name left-padded with zeros to 10 characters. The other
        /// three segments are numbers padded to 3 digits: bracket 2, go 1 and section 4 give
        /// "002001004". PadLeft never truncates, so a value of 1000 or more widens its segment and
        /// shifts every segment after it.
        /// </summary>
        public static string GetSortValue(EventIds eventId, int bracketId, int goNumber, int sectionNumber)
        {
            return eventId.ToString().PadLeft(10, '0')
                + bracketId.ToString().PadLeft(3, '0')
                + goNumber.ToString().PadLeft(3, '0')
                + sectionNumber.ToString().PadLeft(3, '0');
        }

        /// <summary>
        /// When the event object is not loaded, the bare CompetitionEventId padded to 10 digits is
        /// used instead, so 42 gives "0000000042". An empty string is returned when the id is also
        /// null. A null BracketId counts as 0.
        /// </summary>
        public static string GetSortValueFromCompetitionEvent(CompetitionEvent compEvent, int? competitionEventId)
        {
            if (compEvent == null)
            {
                return competitionEventId == null ? string.Empty : competitionEventId.ToString().PadLeft(10, '0');
            }

            return GetSortValue(compEvent.EventId, (compEvent.BracketId ?? 0), compEvent.GoNumber, compEvent.SectionNumber);
        }

        /// <summary>
        /// Same rules as the overload above, applied to the local entity type, so both sides of a
        /// match yield comparable keys.
        /// </summary>
        public static string GetSortValueFromCompetitionEvent(Data.Local.Entity.CompetitionEvent compEvent, int? competitionEventId)
        {
            if (compEvent == null)
            {
                return competitionEventId == null ? string.Empty : competitionEventId.ToString().PadLeft(10, '0');
            }

            return GetSortValue(compEvent.EventId, (compEvent.BracketId ?? 0), compEvent.GoNumber, compEvent.SectionNumber);
        }

        /// <summary>
        /// The key is the event id as a 3-digit number, then the competition-event key, then
        /// GoPosition and CompetitionPosition, each padded to 8 digits. For example, event 7 with
        /// no event object, CompetitionEventId 42, go position 3 and competition position 12 gives
        /// "007" + "0000000042" + "00000003" + "00000012".
        /// </summary>
        public static string GetSortValue(DownloadToLocalMatchModel<EventEntry, Data.Local.Entity.EventEntry> match, EventIds eventId)
        {
            if (match.LocalEntry == null && match.DownloadedEntry == null)
            {
                return string.Empty;
            }

            // The downloaded side is used only when there is no usable local competition event and
            // either there is no local entry or the downloaded entry has its own event loaded.
            if (match.LocalEntry == null || match.LocalEntry.CompetitionEvent == null)
            {
                if ((match.DownloadedEntry != null) && (match.LocalEntry == null || match.DownloadedEntry.CompetitionEvent != null))
                {
                    return ((int) eventId).ToString().PadLeft(3, '0') +
                           GetSortValueFromCompetitionEvent(match.DownloadedEntry.CompetitionEvent, match.DownloadedEntry.CompetitionEventId) +
                           match.DownloadedEntry.GoPosition.ToString().PadLeft(8, '0') +
                            match.DownloadedEntry.CompetitionPosition.ToString().PadLeft(8, '0');
                }
            }

            // Reached when the local entry has a competition event, and also when it lacks one but
            // the downloaded entry has none either or is null. In those cases the local
            // CompetitionEventId is used through the fallback in GetSortValueFromCompetitionEvent.
            return ((int) eventId).ToString().PadLeft(3, '0') +
                   GetSortValueFromCompetitionEvent(match.LocalEntry.CompetitionEvent, match.LocalEntry.CompetitionEventId) +
                   match.LocalEntry.GoPosition.ToString().PadLeft(8, '0') +
                    match.LocalEntry.CompetitionPosition.ToString().PadLeft(8, '0');
        }

        /// <summary>
        /// Follows the same layout and the same choice of side as the event-entry key, with
        /// RerideNumber padded to 8 digits as the last segment.
        /// </summary>
        public static string GetSortValue(DownloadToLocalMatchModel<RerideEntry, Data.Local.Entity.RerideEntry> match, EventIds eventId)
        {
            if (match.LocalEntry == null && match.DownloadedEntry == null)
            {
                return string.Empty;
            }

            if (match.LocalEntry == null || match.LocalEntry.CompetitionEvent == null)
            {
                if ((match.DownloadedEntry != null) && (match.LocalEntry == null || match.DownloadedEntry.CompetitionEvent != null))
                {
                    return ((int)eventId).ToString().PadLeft(3, '0') +
                           GetSortValueFromCompetitionEvent(match.DownloadedEntry.CompetitionEvent, match.DownloadedEntry.CompetitionEventId) +
                           match.DownloadedEntry.RerideNumber.ToString().PadLeft(8, '0');
                }
            }


            return ((int)eventId).ToString().PadLeft(3, '0') + GetSortValueFromCompetitionEvent(match.LocalEntry.CompetitionEvent, match.LocalEntry.CompetitionEventId) + match.LocalEntry.RerideNumber.ToString().PadLeft(8, '0');
        }

        /// <summary>
        /// Here the local entry is used whenever it exists, without checking its fields. The key is
        /// the 3-digit event id followed by the member number through SafeFixLength(10) when Member
        /// is loaded. When Member is not loaded, the MemberId zero-padded to 10 digits is used
        /// instead: event 7 with member id 315 gives "0070000000315".
        /// </summary>
        public static string GetSortValue(DownloadToLocalMatchModel<ContestantEvent, Data.Local.Entity.ContestantEvent> match)
        {
            if (match.LocalEntry == null && match.DownloadedEntry == null)
            {
                return string.Empty;
            }

            if (match.LocalEntry != null)
            {
                if (match.LocalEntry.Member != null)
                {
                    return ((int)match.LocalEntry.EventId).ToString().PadLeft(3, '0') + match.LocalEntry.Member.MemberNumber.ToString().SafeFixLength(10);
                }

                return ((int)match.LocalEntry.EventId).ToString().PadLeft(3, '0') + match.LocalEntry.MemberId.ToString().PadLeft(10, '0');
            }

            if (match.DownloadedEntry.Member != null)
            {
                return ((int) match.DownloadedEntry.EventId).ToString().PadLeft(3, '0') + match.DownloadedEntry.Member.MemberNumber.ToString().SafeFixLength(10);
            }

            return ((int) match.DownloadedEntry.EventId).ToString().PadLeft(3, '0') + match.DownloadedEntry.MemberId.ToString().PadLeft(10, '0');
        }

        /// <summary>
        /// The key is only the event id as 3 digits. A local event id of zero or below counts as
        /// unset, and the downloaded one is used.
        /// </summary>
        public static string GetSortValue(DownloadToLocalMatchModel<RuleSetEventBracketConfiguration, Data.Local.Entity.RuleSetEventBracketConfiguration> match)
        {
            if (match.LocalEntry == null && match.DownloadedEntry == null)
            {
                return string.Empty;
            }

            if ((match.LocalEntry == null) || ((int) match.LocalEntry.EventId <= 0))
            {
                return ((int) match.DownloadedEntry.EventId).ToString().PadLeft(3, '0');
            }

            return ((int) match.LocalEntry.EventId).ToString().PadLeft(3, '0');
        }

        public static string GetSortValue(DownloadToLocalMatchModel<RuleSetGoPositionDefault, Data.Local.Entity.RuleSetGoPositionDefault> match)
        {
            if (match.LocalEntry == null && match.DownloadedEntry == null)
            {
                return string.Empty;
            }

            // Each of the four segments is chosen on its own: a local value is taken only when it
            // is positive, and otherwise the downloaded value fills that segment. For example,
            // local EventId 5, CompetitionType 0, GoType 2 and GoSequenceNumber 0, with downloaded
            // CompetitionType 1 and GoSequenceNumber 3, give "005001002003".
            var useLocalEventId = (match.LocalEntry != null) && ((int) match.LocalEntry.EventId > 0);
            var useLocalCompetitionType = (match.LocalEntry != null) && ((int) match.LocalEntry.CompetitionType > 0);
            var useLocalGoType = (match.LocalEntry != null) && ((int) match.LocalEntry.GoType > 0);
            var useLocalGoSequenceNumber = (match.LocalEntry != null) && (match.LocalEntry.GoSequenceNumber > 0);

            return ((int) (useLocalEventId ? match.LocalEntry.EventId : match.DownloadedEntry.EventId)).ToString().PadLeft(3, '0') +
                ((int) (useLocalCompetitionType ? match.LocalEntry.CompetitionType : match.DownloadedEntry.CompetitionType)).ToString().PadLeft(3, '0') +
                ((int)(useLocalGoType ? match.LocalEntry.GoType : match.DownloadedEntry.GoType)).ToString().PadLeft(3, '0') +
                (useLocalGoSequenceNumber ? match.LocalEntry.GoSequenceNumber : match.DownloadedEntry.GoSequenceNumber).ToString().PadLeft(3, '0');

        }

        /// <summary>
        /// Same rule as the bracket-configuration key: the event id as 3 digits, from the local
        /// side only when that id is positive.
        /// </summary>
        public static string GetSortValue(DownloadToLocalMatchModel<RodeoEventConfig, Data.Local.Entity.EventConfiguration> match)
        {
            if (match.LocalEntry == null && match.DownloadedEntry == null)
            {
                return string.Empty;
            }

            if ((match.LocalEntry == null) || ((int) match.LocalEntry.EventId <= 0))
            {
                return ((int) match.DownloadedEntry.EventId).ToString().PadLeft(3, '0');
            }

            return ((int) match.LocalEntry.EventId).ToString().PadLeft(3, '0');
        }

        /// <summary>
        /// Keyed only by the fee code as 3 digits. A local fee code of zero or below sends the
        /// lookup to the downloaded entry.
        /// </summary>
        public static string GetSortValue(DownloadToLocalMatchModel<FeeAdjustmentConfiguration, Data.Local.Entity.FeeAdjustmentConfiguration> match)
        {
            if (match.LocalEntry == null && match.DownloadedEntry == null)
            {
                return string.Empty;
            }

            if ((match.LocalEntry == null) || ((int)match.LocalEntry.FeeCodeId <= 0))
            {
                return ((int)match.DownloadedEntry.FeeCodeId).ToString().PadLeft(3, '0');
            }

            return ((int)match.LocalEntry.FeeCodeId).ToString().PadLeft(3, '0');
        }

        /// <summary>
        /// The money code uses PadLeft(3) with no pad character, so it is padded with spaces, not
        /// zeros: event 4 with money code 7 gives "004  7".
        /// </summary>
        public static string GetSortValue(DownloadToLocalMatchModel<EventMoneyConfiguration, Data.Local.Entity.EventMoneyConfiguration> match)
        {
            if (match.LocalEntry == null && match.DownloadedEntry == null)
            {
                return string.Empty;
            }

            if ((match.LocalEntry == null) || ((int)match.LocalEntry.EventId <= 0))
            {
                return ((int)match.DownloadedEntry.EventId).ToString().PadLeft(3, '0') + ((int)match.DownloadedEntry.MoneyCodeId).ToString().PadLeft(3);
            }

            return ((int)match.LocalEntry.EventId).ToString().PadLeft(3, '0') + ((int)match.LocalEntry.MoneyCodeId).ToString().PadLeft(3);
        }

        /// <summary>
        /// Same layout as the money key, with the fee code padded with spaces to width 3 after the
        /// zero-padded event id.
        /// </summary>
        public static string GetSortValue(DownloadToLocalMatchModel<EventFeeConfiguration, Data.Local.Entity.EventFeeConfiguration> match)
        {
            if (match.LocalEntry == null && match.DownloadedEntry == null)
            {
                return string.Empty;
            }

            if ((match.LocalEntry == null) || ((int)match.LocalEntry.EventId <= 0))
            {
                return ((int)match.DownloadedEntry.EventId).ToString().PadLeft(3, '0') + ((int)match.DownloadedEntry.FeeCodeId).ToString().PadLeft(3);
            }

            return ((int)match.LocalEntry.EventId).ToString().PadLeft(3, '0') + ((int)match.LocalEntry.FeeCodeId).ToString().PadLeft(3);
        }

        /// <summary>
        /// The key is the personnel type as 3 digits, then the sequence number as 8 digits: type 2
        /// with sequence 15 gives "00200000015". The local side is used only when its type id is
        /// positive.
        /// </summary>
        public static string GetSortValue(DownloadToLocalMatchModel<ContractPersonnel, Data.Local.Entity.ContractPersonnel> match)
        {
            if (match.LocalEntry == null && match.DownloadedEntry == null)
            {
                return string.Empty;
            }

            if ((match.LocalEntry == null) || ((int) match.LocalEntry.ContractPersonnelTypeId <= 0))
            {
                return ((int) match.DownloadedEntry.ContractPersonnelTypeId).ToString().PadLeft(3, '0') + match.DownloadedEntry.SequenceNumber.ToString().PadLeft(8, '0');
            }

            return ((int) match.LocalEntry.ContractPersonnelTypeId).ToString().PadLeft(3, '0') + match.LocalEntry.SequenceNumber.ToString().PadLeft(8, '0');
        }

        /// <summary>
        /// Keyed by flow number as 3 digits. A local flow number of zero or below counts as unset.
        /// </summary>
        public static string GetSortValue(DownloadToLocalMatchModel<CompetitionFlow, Data.Local.Entity.CompetitionFlow> match)
        {
            if (match.LocalEntry == null && match.DownloadedEntry == null)
            {
                return string.Empty;
            }

            if ((match.LocalEntry == null) || (match.LocalEntry.FlowNumber <= 0))
            {
                return match.DownloadedEntry.FlowNumber.ToString().PadLeft(3, '0');
            }

            return match.LocalEntry.FlowNumber.ToString().PadLeft(3, '0');
        }

        /// <summary>
        /// The key starts with the competition type as 3 digits, followed by the sequence number
        /// padded to 10 characters. The local side is used only when its CompetitionType is
        /// positive.
        /// </summary>
        public static string GetSortValue(DownloadToLocalMatchModel<Competition, Data.Local.Entity.Competition> match)
        {
            if (match.LocalEntry == null && match.DownloadedEntry == null)
            {
                return string.Empty;
            }

            if ((match.LocalEntry == null) || (int) match.LocalEntry.CompetitionType <= 0)
            {
                return ((int) match.DownloadedEntry.CompetitionType).ToString().PadLeft(3, '0') + match.DownloadedEntry.SequenceNumber.ToString("{0:2}").PadLeft(10, '0');
            }

            return ((int) match.LocalEntry.CompetitionType).ToString().PadLeft(3, '0') + match.LocalEntry.SequenceNumber.ToString("{0:2}").PadLeft(10, '0');
        }

        /// <summary>
        /// Uses the local event whenever it exists, whatever its field values, and the downloaded
        /// one otherwise. The event object itself is always passed, so the key comes from
        /// GetSortValue(EventIds, …) and the id-only fallback is never reached here.
        /// </summary>
        public static string GetSortValue(DownloadToLocalMatchModel<CompetitionEvent, Data.Local.Entity.CompetitionEvent> match)
        {
            if (match.LocalEntry == null && match.DownloadedEntry == null)
            {
                return string.Empty;
            }

            if (match.LocalEntry == null)
            {
                return GetSortValueFromCompetitionEvent(match.DownloadedEntry, match.DownloadedEntry.CompetitionEventId);
            }

            return GetSortValueFromCompetitionEvent(match.LocalEntry, match.LocalEntry.CompetitionEventId);
        }

        public static string GetSortValue(PartialDownloadStockEntryModel match, EventIds eventId)
        {
            // Because && binds tighter than ||, this returns an empty string when StockMatch is
            // null or when both of its sides are null.
            if (match.StockMatch == null || match.StockMatch.LocalEntry == null && match.StockMatch.DownloadedEntry == null)
            {
                return string.Empty;
            }

            // The key is the caller's event id as 3 digits followed by the stock name. The local
            // name is used only when the local stock exists with a positive StockId.
            if (match.StockMatch.LocalEntry == null || match.StockMatch.LocalEntry.StockId <= 0)
            {
                return ((int)eventId).ToString().PadLeft(3, '0') + match.StockMatch.DownloadedEntry.Name.SafeFixLength(30);
            }

            return ((int)eventId).ToString().PadLeft(3, '0') + match.StockMatch.LocalEntry.Name.SafeFixLength(30); 
        }

        /// <summary>
        /// Chooses the side and builds the key the same way as the member overload, but reached
        /// through ContestantMatch.
        /// </summary>
        public static string GetSortValue(PartialDownloadContestantEntryModel match)
        {

            // && binds before ||, so a null ContestantMatch, or one with both sides null, gives an
            // empty string.
            if (match.ContestantMatch == null || match.ContestantMatch.LocalEntry == null && match.ContestantMatch.DownloadedEntry == null)
            {
                return string.Empty;
            }

            if (match.ContestantMatch.LocalEntry == null || match.ContestantMatch.LocalEntry.MemberNumber <= 0)
            {
                if (match.ContestantMatch.DownloadedEntry.MemberNumber.ToString().PadLeft(8, '0') + match.ContestantMatch.DownloadedEntry.PublishName == null)
                {
                    return match.ContestantMatch.DownloadedEntry.LastName.SafeFixLength(30) + "_" + match.ContestantMatch.DownloadedEntry.FirstName.SafeFixLength(30);
                }
                return match.ContestantMatch.DownloadedEntry.PublishName.SafeFixLength(100);
            }

            if (match.ContestantMatch.LocalEntry.MemberNumber.ToString().PadLeft(8, '0') + match.ContestantMatch.LocalEntry.PublishName == null)
            {
                return match.ContestantMatch.LocalEntry.LastName.SafeFixLength(30) + "_" + match.ContestantMatch.LocalEntry.FirstName.SafeFixLength(30);
            }
            return match.ContestantMatch.LocalEntry.PublishName.SafeFixLength(100);

        }
    }
}
