/*
 * Defines the integer-backed enums shared by the common library, with Description attributes
 * carrying display text. LegacyUtil converts these values to and from single-letter legacy codes,
 * event-code strings and numeric codes. Event codes are parsed by matching member names. Event and
 * go-type numbers are multiplied into composite flow numbers, so renaming or renumbering members
 * changes stored and parsed values.
 */
using System;
using System.ComponentModel;

namespace Jalranor.Common.Enum
{
    /// <summary>
    /// GetCardType scans these values in declaration order and returns the first whose
    /// GetMemberCodes list holds the trimmed code. CPRA and MRF types get an empty list from
    /// GetMemberCodes.
    /// </summary>
    public enum CardTypeIds
    {
        Unknown = 0,
        [Description("JALRANOR Card")] JALRANORCard = 1,
        [Description("JALRANOR First-Year Member")] JALRANORFirstYear = 2,
        [Description("JALRANOR Permit Card")] JALRANORPermit = 3,
        [Description("Local Card")] LocalEntrant = 4,
        [Description("WPRA Card")] WPRACard = 5,
        [Description("WPRA Permit Card")] WPRAPermit = 6,
        [Description("CPRA Card")] CPRACard = 7,
        [Description("CPRA Permit Card")] CPRAPermit = 8,
        [Description("MRF Card")] MRFCard = 9,
        [Description("MRF Permit Card")] MRFPermit = 10
    }

    /// <summary>
    /// GetCardLevel returns CardFull for Unknown and LocalEntrant card types as well, so an
    /// unrecognised code is treated as a full card.
    /// </summary>
    public enum CardLevelIds
    {
        Unknown = 0,
        [Description("Full JALRANOR Card")] CardFull = 1,
        [Description("JALRANOR First-Year Member")] CardFirstYear = 2,
        [Description("JALRANOR Permit Card")] FirstPermit = 3
    }

    public enum AnimalTypeIds
    {
        Unknown = 0,
        [Description("Horse")] Horse = 1,
        [Description("Steer")] Steer = 2,
        [Description("Bull")] Bull = 3,
        [Description("Calf")] Calf = 4
    }

    /// <summary>
    /// The member names are the event codes: GetEventCode returns ToString and GetEventIdFromCode
    /// matches names case-insensitively, with Unknown as the fallback.
    /// ReplaceLegacyDefunctEventCodes rewrites "CR" to "TD" before lookup. For example,
    /// GetAFlowNumber(SW, LongGo, 2) gives 6*1000 + 1*100 + 2 = 6102.
    /// </summary>
    public enum EventIds
    {
        Unknown = 0,
        [Description("All-Around")] AA = 1,
        [Description("Bareback")] BB = 2,
        [Description("Saddle Bronc")] SB = 3,
        [Description("Bull Riding")] BR = 4,
        [Description("Calf Roping")] TD = 5,
        [Description("Steer Wrestling")] SW = 6,
        [Description("Team Roping Header")] TRHD = 7,
        [Description("Team Roping Heeler")] TRHL = 8,
        [Description("Steer Roping")] SR = 9,
        [Description("Team Roping")] TR = 10,
        [Description("Ground Breaking")] GB = 11,
        [Description("Breakaway Roping")] LB = 12
    }

    /// <summary>
    /// Mirrors EventIds by name and number. The ToZensavanEventId and ToEventId switches must be updated
    /// whenever either enum changes.
    /// </summary>
    public enum ZensavanEventIds
    {
        Unknown = 0,
        [Description("All-Around")] AA = 1,
        [Description("Bareback")] BB = 2,
        [Description("Saddle Bronc")] SB = 3,
        [Description("Bull Riding")] BR = 4,
        [Description("Calf Roping")] TD = 5,
        [Description("Steer Wrestling")] SW = 6,
        [Description("Team Roping Header")] TRHD = 7,
        [Description("Team Roping Heeler")] TRHL = 8,
        [Description("Steer Roping")] SR = 9,
        [Description("Team Roping")] TR = 10,
        [Description("Groundbreaking")] GB = 11,
        [Description("Breakaway Roping")] LB = 12
    }

    public enum EventType
    {
        Unknown = 0,
        AllAround = 1,
        Riding = 2,
        Timed = 3
    }

    public enum TimeFormat
    {
        Unknown = 0,
        Timed = 1,
        Seconds = 2,
        MinutesSeconds = 3,
        HundrethsOfSeconds = 4,
        ThousandthsOfSeconds = 5,
        TenthsOfSeconds = 6
    }

    /// <summary>
    /// GetOrganizationFromCardType maps every card type other than the WPRA, CPRA, MRF and
    /// LocalEntrant ones, Unknown included, to JALRANOR.
    /// </summary>
    public enum OrganizationIds
    {
        Unknown = 0,
        [Description("JALRANOR")] JALRANOR = 1,
        [Description("WPRA")] WPRA = 2,
        [Description("CPRA")] CPRA = 3,
        [Description("MRF")] MRF = 4,
        [Description("No Organization")] LocalEntrants = 99
    }

    /// <summary>
    /// Unknown doubles as "Announced". GetOrderOfFill writes it as "A", and
    /// GetOrderOfFillFromLegacyCode reads any code other than B or T back as Unknown.
    /// </summary>
    public enum OrderOfFillType
    {
        [Description("Announced")] Unknown = 0,
        [Description("Top To Bottom")] TopToBottom = 1,
        [Description("Bottom To Top")] BottomToTop = 2
    }

    public enum RodeoPayoffType
    {
        Unknown = 0,
        [Description("Long Go")] LongGo = 1,
        [Description("Progressive")] Progressive = 2,
        [Description("Finals")] Finals = 3
    }

    /// <summary>
    /// GetGoNumber replaces the go number with 99 for Final and 98 for Progressive.
    /// GetGoTypeFromCode parses F, P and G, and anything else gives Unknown.
    /// </summary>
    public enum GoType
    {
        Unknown = 0,
        [Description("Long Go")] LongGo = 1,
        [Description("Progressive")] Progressive = 2,
        [Description("Final")] Final = 3
    }

    /// <summary>
    /// GetFinalTypeFromLegacyCode returns N for empty or unrecognised codes, so Unknown is not
    /// produced by parsing.
    /// </summary>
    public enum FinalType
    {
        Unknown = 0,
        [Description("G")] G = 1,
        [Description("P")] P = 2,
        [Description("T")] T = 3,
        [Description("N")] N = 4
    }

    /// <summary>
    /// Numbers 5 and 6 are unused. GetPlacementTypeFromLegacyCode returns Place for every code.
    /// </summary>
    public enum PlacementType
    {
        Unknown = 0,
        [Description("Placed")] Place = 1,
        [Description("R")] B = 2,
        [Description("S")] S = 3,
        [Description("Declared")] KE = 4,
        [Description("Client Lied")] CL = 7,
        [Description("0 Time")] N = 8,
        [Description("No Time")] WT = 9
    }

    /// <summary>
    /// Only Performance, Slack and SpecialSection have letter codes (P, S, O). U, UR and Unknown
    /// map to an empty string.
    /// </summary>
    public enum CompetitionType
    {
        Unknown = 0,
        [Description("Performance")] Performance = 1,
        [Description("Slack")] Slack = 2,
        [Description("Special Section")] SpecialSection = 3,
        [Description("Unknown")] U = 98,
        UR = 99
    }

    /// <summary>
    /// GetProcomStatus writes X for EventComplete and P for EventDataIncompleteNoStock. The two
    /// IGNORE variants and Unknown yield an empty string.
    /// </summary>
    public enum EventStatus
    {
        Unknown = 0,
        [Description("Event Complete")] EventComplete = 1,
        [Description("Event Data Incomplete/No Stock")] EventDataIncompleteNoStock = 2,
        EventComplete_IGNORE_STOCK_COMPLETE_WITHIN_1ST_5_ONLY = 3,
        EventDataIncompleteNoStock_IGNORE_STOCK_PLACES_COMPLETE_WITHIN_1ST_5_ONLY = 4
    }

    /// <summary>
    /// GetPaymentMethodType returns the member's own number for 1 through 6. CreditCard and Unknown
    /// both become 0.
    /// </summary>
    public enum PaymentMethodType
    {
        Unknown = 0,
        [Description("Cash")] Cash = 1,
        [Description("Cash Only")] CashOnly = 2,
        [Description("Other Payment Method")] OtherPaymentMethod = 3,
        [Description("Pay At JALRANOR Office")] PayAtJalranorOffice = 4,
        [Description("Personal Check")] PersonalCheck = 5,
        [Description("Prize Money Check")] PrizeMoneyCheck = 6,
        [Description("Credit Card")] CreditCard = 7
    }

    public enum StockType
    {
        Unknown = 0,
        [Description("No Stock")] NoStock = 1,
        [Description("Stock")] Stock = 2
    }

    public enum AverageType
    {
        Unknown = 0,
        [Description("No Average")] NoAverage = 1,
        [Description("Average")] Average = 2,
        [Description("Long-Go Average")] LongGo = 3
    }

    /// <summary>
    /// GetFeeCode returns each member's own number, and 0 for Unknown.
    /// </summary>
    public enum FeeCodeIds
    {
        Unknown = 0,
        [Description("Additional Competition")] AdditionalCompetition = 1,
        [Description("Circuit")] Circuit = 2,
        [Description("Day Money")] DayMoney = 3,
        [Description("Electric Eye")] ElectricEye = 4,
        [Description("Entry")] Entry = 5,
        [Description("Finals")] Finals = 6,
        [Description("Insurance")] Insurance = 7,
        [Description("Mount Money")] MountMoney = 8,
        [Description("Procom")] Procom = 9,
        [Description("Stock Charge")] StockCharge = 10,
        [Description("GB Ground Fee")] GBGroundFee = 11
    }
}
