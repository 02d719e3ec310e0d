using Jalranor.Common.Enum;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalranor.Common.Util
{
    /// <summary>
    /// Converts legacy codes, day-number dates and packed time fields into typed values and back.
    /// Code lookups trim and upper-case their input first, so " c" and "C" resolve alike.
    /// </summary>
    public static class LegacyUtil
    {
        #region Lilian Date Methods
        /// <summary>
        /// Packs the parts as MMDDYY, for example month 7, day 4, year 23 gives 70423. The year is
        /// only meant to hold two digits; larger values spill into the day digits.
        /// </summary>
        public static int GetFullLilianFromSeparateFields(int month, int day, int year) => ((month * 10000) + (day * 100)) + year;

        /// <summary>
        /// Pads the number to six characters on the left, then reads it in two-digit slices. For
        /// example 70423 becomes " 70423", giving month 7, day 4 and year 23. A blank slice yields
        /// 0. Values above six digits keep only the first six, so the result is misread.
        /// </summary>
        public static void GetLilianPartsFromFullField(int lilianValue, out int monthPart, out int dayPart, out int yearPart)
        {
            string monthString = lilianValue.ToString().PadLeft(6).Substring(0, 2);
            string dayString = lilianValue.ToString().PadLeft(6).Substring(2, 2);
            string yearString = lilianValue.ToString().PadLeft(6).Substring(4, 2);

            monthPart = monthString.Trim() != "" ? int.Parse(monthString.Trim()) : 0;
            dayPart = dayString.Trim() != "" ? int.Parse(dayString.Trim()) : 0;
            yearPart = yearString.Trim() != "" ? int.Parse(yearString.Trim()) : 0;
        }

        public enum LegacyTimeFormat
        {
            HHMMSS,
            HHMM,
            HHMMSSZZ
        }

        /// <summary>
        /// AM and Military share the value 0, so they cannot be told apart. Only PM changes the
        /// hours.
        /// </summary>
        public enum LegacyTimeHoursFormat
        {
            Military = 0,
            AM = 0,
            PM = 1
        }

        public static DateTime? GetDateFromLilian(decimal lilianDate, decimal legacyTimeField = 0, LegacyTimeFormat timeFormat = LegacyTimeFormat.HHMMSS, LegacyTimeHoursFormat hoursFormat = LegacyTimeHoursFormat.Military)
            => GetDateFromLilian((int)lilianDate, (int)legacyTimeField, timeFormat, hoursFormat);

        /// <summary>
        /// Zero means no date and returns null. The day number counts from 14 Oct 1582, so day 1 is
        /// 15 Oct 1582. A negative time field skips the time part, and zero adds nothing.
        /// </summary>
        public static DateTime? GetDateFromLilian(int lilianDate, int legacyTimeField = 0, LegacyTimeFormat timeFormat = LegacyTimeFormat.HHMMSS, LegacyTimeHoursFormat hoursFormat = LegacyTimeHoursFormat.Military)
        {
            if (lilianDate == 0)
            {
                return null;
            }

            // Time zero in the JD calendar is Oct 15, 1582
            DateTime oDate = new DateTime(1582, 10, 14);

            // AddDays throws ArgumentOutOfRangeException if the result falls past 31 Dec 9999, so
            // very large day numbers are not clamped.
            oDate = oDate.AddDays(lilianDate);

            if (legacyTimeField >= 0)
            {
                oDate = AddLegacyTimeFieldToDate(oDate, legacyTimeField, timeFormat, hoursFormat)
                    .GetValueOrDefault();
            }

            return oDate;
        }

        public static DateTime? AddLegacyTimeFieldToDate(DateTime? inputDate, decimal legacyTimeField, LegacyTimeFormat timeFormat = LegacyTimeFormat.HHMMSS, LegacyTimeHoursFormat hoursFormat = LegacyTimeHoursFormat.Military)
            => AddLegacyTimeFieldToDate(inputDate, (int)legacyTimeField, timeFormat, hoursFormat);

        /// <summary>
        /// A null date or a time field of zero or less returns the input unchanged. The digits are
        /// left-padded with zeros to the format's width, then read in two-digit slices as hours,
        /// minutes, seconds and a final pair.
        /// </summary>
        public static DateTime? AddLegacyTimeFieldToDate(DateTime? inputDate, int legacyTimeField, LegacyTimeFormat timeFormat = LegacyTimeFormat.HHMMSS, LegacyTimeHoursFormat hoursFormat = LegacyTimeHoursFormat.Military)
        {
            if (inputDate.HasValue && legacyTimeField > 0)
            {
                int hh = 0;
                int mm = 0;
                int ss = 0;
                string formattedField = legacyTimeField.ToString();

                switch (timeFormat)
                {
                    case LegacyTimeFormat.HHMMSS:
                        // For example 93015 becomes "093015" plus "00", giving 09:30:15. Extra
                        // leading digits are cut off at the format's width.
                        formattedField = formattedField.PadLeft(6, '0').Substring(0, 6) + "00";
                        break;
                    case LegacyTimeFormat.HHMM:
                        formattedField = formattedField.PadLeft(4, '0').Substring(0, 4) + "0000";
                        break;
                    case LegacyTimeFormat.HHMMSSZZ:
                        formattedField = formattedField.PadLeft(8, '0').Substring(0, 8);
                        break;
                    default:
                        formattedField = formattedField.PadLeft(6, '0').Substring(0, 6) + "00";
                        break;
                }

                hh = IntegerUtil.ParseNullable(formattedField.Substring(0, 2)).GetValueOrDefault();
                mm = IntegerUtil.ParseNullable(formattedField.Substring(2, 2)).GetValueOrDefault();
                ss = IntegerUtil.ParseNullable(formattedField.Substring(4, 2)).GetValueOrDefault();
                // The final two-digit slice is parsed but never applied to the date.
                int zz = IntegerUtil.ParseNullable(formattedField.Substring(6, 2)).GetValueOrDefault();

                // Convert PM hours to 24-hour format if requested
                if (hoursFormat == LegacyTimeHoursFormat.PM && hh >= 1 && hh <= 11)
                {
                    hh += 12;
                }

                // Hours, minutes and seconds are added to whatever time the input already carries.
                // Out-of-range pieces roll over, so a minutes value of 75 adds 1 h 15 m.
                inputDate = inputDate.Value
                    .AddHours(hh)
                    .AddMinutes(mm)
                    .AddSeconds(ss);
            }

            return inputDate;
        }

        /// <summary>
        /// Null and DateTime.MinValue both map to 0, the same value GetDateFromLilian reads as no
        /// date. A time of day is dropped by Math.Floor, so 15 Oct 1582 at 18:00 gives 1.
        /// </summary>
        public static int GetLilianFromDateTime(DateTime? dateTime)
        {
            if (!dateTime.HasValue || (dateTime.Value.Year == 1 && dateTime.Value.Month == 1 && dateTime.Value.Day == 1))
                return 0;

            DateTime start = new DateTime(1582, 10, 14); // Time zero in the JD calendar is Oct 15, 1582
            TimeSpan? diff = dateTime - start;
            return (int)Math.Floor(diff.Value.TotalDays);
        }
        #endregion

        #region Value Mapping Methods
        /// <summary>
        /// Unknown has the description "Announced" and is written as "A". ParseOrderOfFill reads
        /// "A" back as Unknown, so the round trip holds.
        /// </summary>
        public static string GetOrderOfFill(OrderOfFillType orderOfFill) => orderOfFill switch
        {
            OrderOfFillType.TopToBottom => "T",
            OrderOfFillType.BottomToTop => "B",
            _ => "A",
        };

        /// <summary>
        /// Only the two plain statuses have codes. The IGNORE_STOCK variants and Unknown write an
        /// empty string.
        /// </summary>
        public static string GetProcomStatus(EventStatus eventStatus) => eventStatus switch
        {
            EventStatus.EventComplete => "X",
            EventStatus.EventDataIncompleteNoStock => "P",
            _ => "",
        };

        /// <summary>
        /// This is the reverse of GetCompetitionTypeFromCode. The U and UR values, like Unknown,
        /// write an empty string.
        /// </summary>
        public static string GetCompetitionTypeCode(CompetitionType competitionType) => competitionType switch
        {
            CompetitionType.Performance => "P",
            CompetitionType.SpecialSection => "O",
            CompetitionType.Slack => "S",
            _ => string.Empty,
        };

        /// <summary>
        /// Gets the payment method code.
        /// </summary>
        /// <param name="paymentMethod">Method of payment.</param>
        /// <returns>
        /// Int value for the payment method type.
        /// <list type="">
        /// <item>0 = N/A</item>
        /// <item>1 = Cash</item>
        /// <item>2 = Cash only</item>
        /// <item>3 = Other</item>
        /// <item>4 = Pay at JALRANOR Office - No Bow</item>
        /// <item>5 = Personal Check</item>
        /// <item>6 = Prize Check</item>
        /// </list>
        /// </returns>
        public static int GetPaymentMethodType(PaymentMethodType paymentMethod) => paymentMethod switch
        {
            PaymentMethodType.Cash => 1,
            PaymentMethodType.CashOnly => 2,
            PaymentMethodType.OtherPaymentMethod => 3,
            PaymentMethodType.PayAtJalranorOffice => 4,
            PaymentMethodType.PersonalCheck => 5,
            PaymentMethodType.PrizeMoneyCheck => 6,
            _ => 0,
        };

        /// <summary>
        /// Gets the legacy Go Number value based on the Go Number or Type
        /// </summary>
        /// <param name="goType">The Go Type (G, P, F)</param>
        /// <param name="goNumber">The numerical Go Number value</param>
        /// <returns>
        /// <list type="bullet">
        /// <item><c>99</c> for Finals</item>
        /// <item><c>98</c> for Progressives</item>
        /// <item>For regular Go Rounds, the numerical go round value.</item>
        /// </list>
        /// </returns>
        public static int GetGoNumber(GoType goType, int goNumber)
        {
            // A final or progressive go takes the fixed codes 99 and 98 no matter what number is
            // passed. Only LongGo and Unknown pass the number through.
            if (goType == GoType.Final)
            {
                return 99;
            }
            else if (goType == GoType.Progressive)
            {
                return 98;
            }
            else
            {
                return goNumber;
            }
        }

        /// <summary>
        /// The codes equal the enum values, so 1 through 11. Any other value writes 0.
        /// </summary>
        public static int GetFeeCode(FeeCodeIds feeCodeId) => feeCodeId switch
        {
            FeeCodeIds.AdditionalCompetition => 1,
            FeeCodeIds.Circuit => 2,
            FeeCodeIds.DayMoney => 3,
            FeeCodeIds.ElectricEye => 4,
            FeeCodeIds.Entry => 5,
            FeeCodeIds.Finals => 6,
            FeeCodeIds.Insurance => 7,
            FeeCodeIds.MountMoney => 8,
            FeeCodeIds.Procom => 9,
            FeeCodeIds.StockCharge => 10,
            FeeCodeIds.GBGroundFee => 11,
            _ => 0,
        };
        #endregion

        #region MemberCode Handling
        /// <summary>
        /// A list of defined JALRANOR "Card" codes.
        /// </summary>
        public static List<string> cardCodes = new List<string> { "C", "0", "N" };
        /// <summary>
        /// A list of defined JALRANOR "First-Year Member" codes.
        /// </summary>
        public static List<string> firstYearCodes = new List<string> { "F" };
        /// <summary>
        /// A list of defined JALRANOR "Permit Member" codes.
        /// </summary>
        public static List<string> permitCodes = new List<string> { "P" };
        /// <summary>
        /// A list of defined "Local Card" codes.
        /// </summary>
        public static List<string> localCardCodes = new List<string> { "L" };
        /// <summary>
        /// A list of defined WPRA "Card" codes.
        /// </summary>
        public static List<string> wpraCardCodes = new List<string> { "W" };
        /// <summary>
        /// A list of defined WPRA "Permit Member" codes.
        /// </summary>
        public static List<string> wpraPermitCodes = new List<string> { "R" };

        /// <summary>
        /// Retrieves a flag which indicates whether a given value matches a specified card type value.
        /// </summary>
        /// <param name="value">The member code to check.</param>
        /// <param name="cardType">The card type value to compare against.</param>
        /// <returns></returns>
        public static bool MemberCodeMatchesType(this string value, CardTypeIds cardType) => StringUtil.InList(value, cardType.GetMemberCodes(), true, true);

        /// <summary>
        /// Retrieves a flag which indicates whether a given member code matches a given membership card type.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="memberCode"></param>
        /// <returns>
        /// True if the <paramref name="value"/> of the member code matches the <paramref name="memberCode"/> or both are the same <see cref="CardTypeIds" /> value.
        /// </returns>
        public static bool MemberCodesMatch(this string value, string memberCode) => ((value == memberCode) || (value.GetCardType() == memberCode.GetCardType()));

        /// <summary>
        /// Retrieves the matching card type value which matches the text member code value.
        /// </summary>
        /// <param name="value">The membership code, e.g. "C", "L", "F", etc.</param>
        /// <returns></returns>
        public static CardTypeIds GetCardType(this string value)
        {
            // Loop through all the values, to see if any collection of codes contains the specified value.
            foreach (CardTypeIds type in System.Enum.GetValues(typeof(CardTypeIds)))
            {
                // Check for an overlap in matching values; return the first match, if so.
                if (StringUtil.InList(StringUtil.SafeTrim(value), type.GetMemberCodes(), true, true))
                {
                    return type;
                }
            }

            // No matches; return an Unknown value.
            return CardTypeIds.Unknown;
        }

        /// <summary>
        /// Retrieves the matching card level (Permit vs. Full) which matches the text member code value.
        /// </summary>
        /// <param name="value">The membership code, e.g. "C", "L", "F", etc.</param>
        /// <returns></returns>
        public static CardLevelIds GetCardLevel(this string value)
        {
            // The only things that don't follow a pattern of simple C|F|P suffix on a card type are the
            //  special messy situations before the code reform, so I'll handle those first, then just reference the
            //  C|F|P suffix to determine the rest.
            var cardType = GetCardType(StringUtil.SafeTrim(value));

            // "F" sits in firstYearCodes, not cardCodes, so GetCardType returns JALRANORFirstYear
            // for it and this branch handles that type.
            if (cardType == CardTypeIds.JALRANORFirstYear)
            {
                return CardLevelIds.CardFirstYear;
            }
            else
            {
                switch (cardType)
                {
                    case CardTypeIds.JALRANORCard:
                    case CardTypeIds.WPRACard:
                    case CardTypeIds.MRFCard:
                    case CardTypeIds.CPRACard:
                        return CardLevelIds.CardFull;

                    case CardTypeIds.JALRANORPermit:
                    case CardTypeIds.WPRAPermit:
                    case CardTypeIds.MRFPermit:
                    case CardTypeIds.CPRAPermit:
                        return CardLevelIds.FirstPermit;

                    default:
                        return CardLevelIds.CardFull;
                }
            }

        }
        #endregion

        #region Organization/Card Type Methods

        /// <summary>
        /// Retrieves the default member code for a specified card type.
        /// </summary>
        /// <param name="value">The membership code value.</param>
        /// <returns></returns>
        public static string GetDefaultMemberCode(this CardTypeIds value)
        {
            var mbrCodes = value.GetMemberCodes();

            if (mbrCodes?.Count > 0)
            {
                return mbrCodes[0];
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the associated organization from a specified membership type.
        /// </summary>
        /// <param name="value">The membership code value.</param>
        /// <returns></returns>
        public static OrganizationIds GetOrganizationFromCardType(this CardTypeIds value)
        {
            if (value == CardTypeIds.WPRACard || value == CardTypeIds.WPRAPermit)
            {
                return OrganizationIds.WPRA;
            }
            else if (value == CardTypeIds.CPRACard || value == CardTypeIds.CPRAPermit)
            {
                return OrganizationIds.CPRA;
            }
            else if (value == CardTypeIds.MRFCard || value == CardTypeIds.MRFPermit)
            {
                return OrganizationIds.MRF;
            }
            else if (value == CardTypeIds.LocalEntrant)
            {
                return OrganizationIds.LocalEntrants;
            }
            else
            {
                return OrganizationIds.JALRANOR;
            }
        }
        #endregion

        #region Event ID/Type Methods

        /// <summary>
        /// Gets the associated Animal Type from a specified event ID.
        /// </summary>
        /// <param name="eventId">The event ID/id value.</param>
        /// <returns></returns>
        public static AnimalTypeIds GetAnimalTypeFromEventId(this EventIds eventId)
        {
            var animalType = AnimalTypeIds.Unknown;

            switch (eventId)
            {
                case EventIds.BB:
                case EventIds.SB:
                    animalType = AnimalTypeIds.Horse;
                    break;
                case EventIds.SW:
                case EventIds.SR:
                    animalType = AnimalTypeIds.Steer;
                    break;
                case EventIds.BR:
                    animalType = AnimalTypeIds.Bull;
                    break;
                case EventIds.TD:
                case EventIds.TRHD:
                case EventIds.TRHL:
                case EventIds.TR:
                case EventIds.LB:
                    animalType = AnimalTypeIds.Calf;
                    break;
            }

            return animalType;

        }

        /// <summary>
        /// Gets the associated Event ID list from a specified Animal Type.
        /// </summary>
        /// <param name="animalType">The animal type table value.</param>
        /// <returns></returns>
        public static List<EventIds> GetEventIdFromAnimalType(this AnimalTypeIds animalType)
        {
            // This is a one-to-many correlation which cannot be easily converted into a single corresponding value
            var eventIds = new List<EventIds>();

            switch (animalType)
            {
                case AnimalTypeIds.Horse:
                    eventIds.AddRange(new List<EventIds>() { EventIds.BB, EventIds.SB });
                    break;
                case AnimalTypeIds.Steer:
                    eventIds.AddRange(new List<EventIds>() { EventIds.SR, EventIds.SW });
                    break;
                case AnimalTypeIds.Bull:
                    eventIds.AddRange(new List<EventIds>() { EventIds.BR });
                    break;
                case AnimalTypeIds.Calf:
                    eventIds.AddRange(new List<EventIds>() { EventIds.TR, EventIds.TD, EventIds.TRHD, EventIds.TRHL });
                    break;
            }

            return eventIds;
        }

        /// <summary>
        /// Gets the associated Animal Type from a specified ZENSAVAN event ID.
        /// </summary>
        /// <param name="eventId">The event ID/id value.</param>
        /// <returns></returns>
        public static AnimalTypeIds GetAnimalTypeFromEventId(this ZensavanEventIds eventId)
        {
            var animalType = AnimalTypeIds.Unknown;

            switch (eventId)
            {
                case ZensavanEventIds.BB:
                case ZensavanEventIds.SB:
                    animalType = AnimalTypeIds.Horse;
                    break;
                case ZensavanEventIds.SR:
                case ZensavanEventIds.SW:
                    animalType = AnimalTypeIds.Steer;
                    break;
                case ZensavanEventIds.BR:
                    animalType = AnimalTypeIds.Bull;
                    break;
                case ZensavanEventIds.TD:
                case ZensavanEventIds.TR:
                case ZensavanEventIds.TRHD:
                case ZensavanEventIds.TRHL:
                    animalType = AnimalTypeIds.Calf;
                    break;
            }

            return animalType;
        }

        /// <summary>
        /// Gets the associated ZENSAVAN Event ID list from a specified Animal Type.
        /// </summary>
        /// <param name="animalType">The animal type table value.</param>
        /// <returns></returns>
        public static List<ZensavanEventIds> GetZensavanEventIdFromAnimalType(this AnimalTypeIds animalType)
        {
            // This is a one-to-many correlation which cannot be easily converted into a single corresponding value
            var eventIds = new List<ZensavanEventIds>();

            switch (animalType)
            {
                case AnimalTypeIds.Horse:
                    eventIds.AddRange(new List<ZensavanEventIds>() { ZensavanEventIds.BB, ZensavanEventIds.SB });
                    break;
                case AnimalTypeIds.Steer:
                    eventIds.AddRange(new List<ZensavanEventIds>() { ZensavanEventIds.SR, ZensavanEventIds.SW });
                    break;
                case AnimalTypeIds.Bull:
                    eventIds.AddRange(new List<ZensavanEventIds>() { ZensavanEventIds.BR });
                    break;
                case AnimalTypeIds.Calf:
                    eventIds.AddRange(new List<ZensavanEventIds>() { ZensavanEventIds.TR, ZensavanEventIds.TD, ZensavanEventIds.TRHD, ZensavanEventIds.TRHL });
                    break;
            }

            return eventIds;
        }

        #endregion

        #region MemberCode and Jalranor.Common.Enum.CardTypeIds Conversions

        /// <summary>
        /// Gets a list of the JALRANOR MemberCode values associated with a given membership type.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static List<string> GetMemberCodes(this CardTypeIds value)
        {
            switch (value)
            {
                case CardTypeIds.JALRANORCard:
                    return cardCodes;
                case CardTypeIds.JALRANORFirstYear:
                    return firstYearCodes;
                case CardTypeIds.JALRANORPermit:
                    return permitCodes;
                case CardTypeIds.LocalEntrant:
                    return localCardCodes;
                case CardTypeIds.WPRACard:
                    return wpraCardCodes;
                case CardTypeIds.WPRAPermit:
                    return wpraPermitCodes;
                default:
                    return new List<string>();
            }
        }

        #endregion

        #region EventCode and Jalranor.Common.Enum.EventIds Conversions
        /// <summary>
        /// Rodeo numbers between 600000 and 700000, exclusive, rewrite GB as LB. All others rewrite
        /// CR as TD. Replace works on substrings anywhere in the code, not only on whole codes.
        /// </summary>
        public static string ReplaceLegacyDefunctEventCodes(string eventCode, decimal rodeoNumber)
        {
            if (rodeoNumber > 600000 && rodeoNumber < 700000)
            {
                return StringUtil.SafeTrim(eventCode).ToUpper().Replace("GB", "LB");
            }

            return StringUtil.SafeTrim(eventCode).ToUpper().Replace("CR", "TD");
        }

        /// <summary>
        /// The code is the enum member's name, so renaming a member changes the text written out.
        /// </summary>
        public static string GetEventCode(this EventIds value) => value.ToString();
        public static string GetEventCode(this ZensavanEventIds value) => value.ToString();

        /// <summary>
        /// Matching is case-insensitive against member names. A code with no match returns default,
        /// which is Unknown.
        /// </summary>
        public static EventIds GetEventIdFromCode(this string value)
        {
            value = StringUtil.SafeTrim(value).ToUpper();

            return (((EventIds[])System.Enum.GetValues(typeof(EventIds))).ToList()
                .Where(x => StringUtil.SafeTrim(x.GetEventCode()).Equals(StringUtil.SafeTrim(value), StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault());
        }

        public static ZensavanEventIds GetZensavanEventIdFromCode(this string value)
        {
            value = StringUtil.SafeTrim(value).ToUpper();

            return (((ZensavanEventIds[])System.Enum.GetValues(typeof(ZensavanEventIds))).ToList()
                .Where(x => StringUtil.SafeTrim(x.GetEventCode()).Equals(StringUtil.SafeTrim(value), StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault());
        }

        /// <summary>
        /// The mapping goes by name, not by numeric value, so the two enums can drift apart without
        /// breaking it. Anything unmatched becomes Unknown.
        /// </summary>
        public static ZensavanEventIds ToZensavanEventId(this EventIds value) => value switch
        {
            EventIds.AA => ZensavanEventIds.AA,
            EventIds.BB => ZensavanEventIds.BB,
            EventIds.BR => ZensavanEventIds.BR,
            EventIds.SB => ZensavanEventIds.SB,
            EventIds.GB => ZensavanEventIds.GB,
            EventIds.LB => ZensavanEventIds.LB,
            EventIds.SR => ZensavanEventIds.SR,
            EventIds.SW => ZensavanEventIds.SW,
            EventIds.TD => ZensavanEventIds.TD,
            EventIds.TR => ZensavanEventIds.TR,
            EventIds.TRHD => ZensavanEventIds.TRHD,
            EventIds.TRHL => ZensavanEventIds.TRHL,
            _ => ZensavanEventIds.Unknown,
        };

        public static ZensavanEventIds? ToZensavanEventId(this EventIds? value) => (value.HasValue ? value.Value.ToZensavanEventId() : null);

        public static EventIds ToEventId(this ZensavanEventIds value) => value switch
        {
            ZensavanEventIds.AA => EventIds.AA,
            ZensavanEventIds.BB => EventIds.BB,
            ZensavanEventIds.BR => EventIds.BR,
            ZensavanEventIds.SB => EventIds.SB,
            ZensavanEventIds.GB => EventIds.GB,
            ZensavanEventIds.LB => EventIds.LB,
            ZensavanEventIds.SR => EventIds.SR,
            ZensavanEventIds.SW => EventIds.SW,
            ZensavanEventIds.TD => EventIds.TD,
            ZensavanEventIds.TR => EventIds.TR,
            ZensavanEventIds.TRHD => EventIds.TRHD,
            ZensavanEventIds.TRHL => EventIds.TRHL,
            _ => EventIds.Unknown,
        };

        public static EventIds? ToEventId(this ZensavanEventIds? value) => (value.HasValue ? value.Value.ToEventId() : null);

        public static EventType GetEventType(this EventIds value) => value switch
        {
            EventIds.AA => EventType.AllAround,
            EventIds.BB or EventIds.SB or EventIds.BR => EventType.Riding,
            EventIds.TRHD or EventIds.TRHL or EventIds.TD or EventIds.GB or EventIds.SW or EventIds.TR or EventIds.SR or EventIds.LB => EventType.Timed,
            _ => EventType.Unknown,
        };

        public static EventType GetEventType(this ZensavanEventIds value) => value switch
        {
            ZensavanEventIds.AA => EventType.AllAround,
            ZensavanEventIds.BB or ZensavanEventIds.SB or ZensavanEventIds.BR => EventType.Riding,
            ZensavanEventIds.SR or ZensavanEventIds.TD or ZensavanEventIds.TR or ZensavanEventIds.SW or ZensavanEventIds.GB or ZensavanEventIds.TRHD or ZensavanEventIds.TRHL or ZensavanEventIds.LB => EventType.Timed,
            _ => EventType.Unknown,
        };
        #endregion

        #region Go Type/Code conversions

        /// <summary>
        /// Gets a strongly-typed Go Type (Final, Progressive, Long-Go) for a given string code value
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static GoType GetGoTypeFromCode(this string value)
        {
            value = StringUtil.SafeTrim(value).ToUpper();

            switch (value)
            {
                case "F":
                    return GoType.Final;

                case "P":
                    return GoType.Progressive;

                case "G":
                    return GoType.LongGo;

                default:
                    return GoType.Unknown;
            }
        }

        #endregion

        #region Competition Type/Code Conversions

        /// <summary>
        /// Gets a strongly-typed Competition Type (Performance, Slack, Special Section) for a given string code value
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static CompetitionType GetCompetitionTypeFromCode(this string value)
        {
            value = StringUtil.SafeTrim(value).ToUpper();

            switch (value)
            {
                case "P":
                    return CompetitionType.Performance;

                case "S":
                    return CompetitionType.Slack;

                case "O":
                    return CompetitionType.SpecialSection;

                default:
                    return CompetitionType.Unknown;
            }
        }

        #endregion

        #region Rodeo Payoff Methods

        /// <summary>
        /// Gets the payoff override type for the specified legacy code.
        /// </summary>
        /// <param name="value">The legacy payoff override type code .</param>
        /// <returns></returns>
        public static RodeoPayoffType GetPayoffOverrideTypeFromLegacyCode(this string value)
        {
            switch (StringUtil.SafeTrim(value).ToUpper())
            {
                case "G":
                    return RodeoPayoffType.LongGo;

                case "P":
                    return RodeoPayoffType.Progressive;

                case "F":
                    return RodeoPayoffType.Finals;

                default:
                    return RodeoPayoffType.Unknown;
            }
        }

        #endregion

        #region Order of Fill methods

        /// <summary>
        /// Gets the order of fill for the specified legacy code.
        /// </summary>
        /// <param name="value">The order of fill code.</param>
        /// <returns></returns>
        public static OrderOfFillType GetOrderOfFillFromLegacyCode(this string value)
        {
            switch (StringUtil.SafeTrim(value).ToUpper())
            {
                case "B":
                    return OrderOfFillType.BottomToTop;

                case "T":
                    return OrderOfFillType.TopToBottom;

                default:
                    return OrderOfFillType.Unknown;
            }
        }

        #endregion

        #region Final Type methods

        /// <summary>
        /// Gets the type of final for the specified legacy code.
        /// </summary>
        /// <param name="value">The final type code.</param>
        /// <returns></returns>
        public static FinalType GetFinalTypeFromLegacyCode(this string value)
        {
            switch (StringUtil.SafeTrim(value).ToUpper())
            {
                case "G":
                    return FinalType.G;

                case "T":
                    return FinalType.T;

                case "P":
                    return FinalType.P;

                case "N":
                    return FinalType.N;

                default:
                    return FinalType.N;
            }
        }

        #endregion

        #region Place Type methods

        /// <summary>
        /// Gets the placement type for the specified legacy code.
        /// </summary>
        /// <param name="value">The legacy code value.</param>
        /// <returns></returns>
        public static PlacementType GetPlacementTypeFromLegacyCode(this string value)
        {
            string code = StringUtil.SafeTrim(value).ToUpper();

            switch (code)
            {
                case "P":
                default:
                    return PlacementType.Place;
            }
        }

        #endregion

        #region A-Flow-Number
        /// <summary>
        /// Packs the event, go type and go number as EGGG. For example BB (2), Progressive (2) and
        /// go 3 give 2203. A go number of 100 or more overflows into the go-type digit.
        /// </summary>
        public static int GetAFlowNumber(EventIds nextEventId, GoType nextGoType, int goNumber)
        {
            int eNum = ((int)nextEventId) * 1000;
            int gtNum = ((int)nextGoType) * 100;

            return eNum + gtNum + goNumber;
        }

        /// <summary>
        /// Uses one more digit per field than the overload above. For example TD (5), LongGo (1),
        /// go 2 and sequence 3 give 51023. The sequence must stay below 10, and the go number below
        /// 100, so the fields do not overlap.
        /// </summary>
        public static int GetAFlowNumber(ZensavanEventIds nextEventId, GoType nextGoType, int goNumber, int competitionSequence)
        {
            int eNum = ((int)nextEventId) * 10000;
            int gtNum = ((int)nextGoType) * 1000;
            int goNum = goNumber * 10;

            return eNum + gtNum + goNum + competitionSequence;
        }

        /// <summary>
        /// Example: competition 3, destination 4, BR (4), Final (3) and go 1 give 344301. The
        /// destination must stay below 10, and int overflows once the competition id passes about
        /// 21474.
        /// </summary>
        public static int GetAFlowNumber(int competitionEventId, int destCompEventId, EventIds nextEventId, GoType nextGoType, int goNumber)
        {
            int cNum = competitionEventId * 100000;
            int dNum = destCompEventId * 10000;
            // The event and go-type parts share their place values with the destination part, so
            // an event value of 10 or more overlaps the destination digit.
            int eNum = ((int)nextEventId) * 1000;
            int gtNum = ((int)nextGoType) * 100;

            return cNum + dNum + eNum + gtNum + goNumber;
        }

        #endregion
    }
}
