using System;
using System.Collections.Generic;
using System.Linq;
using Jalranor.Common.Enum;
using Jalranor.Common.Util;

namespace Jalranor.SecretarySystem.Services.Reporting
{
    /// <summary>
    /// Data object for Rodeo Financial summary
    /// </summary>
    public class RodeoFinancialData
    {
        /// <summary>
        /// JALRANOR Purse
        /// </summary>
        public decimal JALRANORPurse { get; set; }

        /// <summary>
        /// WPRA Purse
        /// </summary>
        public decimal WPRAPurse { get; set; }

        /// <summary>
        /// JALRANOR committee day money purse
        /// </summary>
        public decimal JALRANORCommitteeDayMoneyPurse { get; set; }

        /// <summary>
        /// Purse Subtotal
        /// </summary>
        public decimal PurseSubtotal => JALRANORPurse + WPRAPurse + JALRANORCommitteeDayMoneyPurse;

        /// <summary>
        /// JALRANOR letss PCT.
        /// </summary>
        public decimal JALRANORPaidFees { get; set; }

        /// <summary>
        /// WPRA less PCT.
        /// </summary>
        public decimal WPRAPaidFees { get; set; }

        /// <summary>
        /// Paid Fees subtotal.
        /// </summary>
        public decimal PaidFeesSubtotal => JALRANORPaidFees + WPRAPaidFees;

        /// <summary>
        /// JALRANOR unpaid fees.
        /// </summary>
        public decimal JALRANORUnpaidFees { get; set; }

        /// <summary>
        /// JALRANOR Event Mount Money
        /// </summary>
        public decimal JALRANOREventMountMoney { get; set; }

        /// <summary>
        /// Total Money available to APRC
        /// </summary>
        public decimal TotalMoneyAvailable => PurseSubtotal + PaidFeesSubtotal + JALRANORUnpaidFees; 

        /// <summary>
        /// JALRANOR Prize
        /// </summary>
        public decimal JALRANORPrizeMoney { get; set; }

        /// <summary>
        /// JALRANOR Deferred payout amount
        /// </summary>
        public decimal EventDeferredPayout { get; set; }

        /// <summary>
        /// JALRANOR Secretary fees due
        /// </summary>
        public decimal FeesDueRodeoSecretary { get; set; }

        /// <summary>
        /// JALRANOR Stock charges
        /// </summary>
        public decimal JALRANORStockChargeDue { get; set; }

        /// <summary>
        /// WPRA stock charges due
        /// </summary>
        public decimal WPRAStockChargeDue { get; set; }

        /// <summary>
        /// WPRA ground fees due
        /// </summary>
        public decimal WPRAGroundFeeDue { get; set; }

        /// <summary>
        /// JALRANOR Payment Subtotal
        /// </summary>
        public decimal JALRANORPaymentsDueSubtotal => JALRANORPrizeMoney + FeesDueRodeoSecretary + JALRANORStockChargeDue - EventDeferredPayout;

        /// <summary>
        /// WPRA payments due subtotal.
        /// </summary>
        public decimal WPRAPaymentsDueSubtotal => WPRAStockChargeDue + WPRAGroundFeeDue;

        /// <summary>
        /// JALRANOR Credits due contestants
        /// </summary>
        public decimal JALRANORCreditDueContestants { get; set; }

        /// <summary>
        /// PS/Checks/Cash to WPRA
        /// </summary>
        public decimal JALRANORSendsToWPRA => WPRAPaidFees + WPRAPurse - JALRANORCreditsWPRAPROCOM;

        /// <summary>
        /// JALRANOR Credits (%)
        /// </summary>
        public decimal JALRANORCreditsPercent { get; set; }

        /// <summary>
        /// Credits (%)
        /// </summary>
        public decimal CreditsPercent { get; set; }

        /// <summary>
        /// Credits label
        /// </summary>
        private string CreditsLabel => $"Credits {CreditsPercent}%";

        /// <summary>
        /// JALRANOR Credits percentage label
        /// </summary>
        public string JALRANORCreditsPercentLabel => $"JALRANOR {CreditsLabel}";

        /// <summary>
        /// WPRA Credit percentage label
        /// </summary>
        public string WPRACreditsPercentLabel => $"WPRA {CreditsLabel}";

        /// <summary>
        /// JALRANOR PRO/COM
        /// </summary>
        public decimal JALRANORCreditsPROCOM { get; set; }

        /// <summary>
        /// JALRANOR to WPRA Pro.Com.
        /// </summary>
        public decimal JALRANORCreditsWPRAPROCOM { get; set; }

        /// <summary>
        /// Total money paid out by JALRANOR
        /// </summary>
        public decimal TotalMoneyPaidOut => JALRANORPaymentsDueSubtotal + JALRANORCreditDueContestants + JALRANORSendsToWPRA + JALRANORCreditsPercent + JALRANORCreditsPROCOM + JALRANORCreditsWPRAPROCOM;

        /// <summary>
        /// WPRA Unpaid Fees
        /// </summary>
        public decimal WPRAUnpaidFees { get; set; }

        /// <summary>
        /// WPRA credits percent
        /// </summary>
        public decimal WPRACreditsPercent { get; set; }

        /// <summary>
        /// Total money available to WPRA.
        /// </summary>
        public decimal TotalAvailableToPayOut => JALRANORSendsToWPRA + WPRAUnpaidFees - WPRACreditsPercent;

        /// <summary>
        /// Total charged to JALRANOR
        /// </summary>
        public decimal JALRANORTotalCharges => JALRANORCreditsPROCOM + JALRANORCreditsWPRAPROCOM;

        /// <summary>
        /// JALRANOR Total due
        /// </summary>
        public decimal JALRANORTotalDue => JALRANORTotalCharges + JALRANORCreditsPercent;

        /// <summary>
        /// JALRANOR Total deductions
        /// </summary>
        public decimal JALRANORTotalDeductions => JALRANORUnpaidFees + JALRANOREventMountMoney;
            
        /// <summary>
        /// Amount due and payable JALRANOR
        /// </summary>
        public decimal TotalDueSecretary => JALRANORTotalDue - JALRANORTotalDeductions; 

        /// <summary>
        /// Amount due to WPRA 
        /// </summary>
        public decimal TotalDueWPRA => WPRACreditsPercent - WPRAUnpaidFees;
    }

    /// <summary>
    /// Data object for Stock Charge Summary
    /// </summary>
    public class StockChargeSummaryData
    {
        /// <summary>
        /// Event Display Value
        /// </summary>
        public string EventDisplayValue { get; set; }

        /// <summary>
        /// Costs of stock
        /// </summary>
        public decimal TotalAmount { get; set; }

        /// <summary>
        /// The number of in events
        /// </summary>
        public int TotalCount { get; set; }
            
        /// <summary>
        /// The number of drops
        /// </summary>
        public int RefundedCount { get; set; }

        /// <summary>
        /// The net usage
        /// </summary>
        public int NetCount => TotalCount - RefundedCount;
    }

    /// <summary>
    /// Data object for Walkup Unofficial
    /// </summary>
    public class WalkupUnofficialData
    {
        /// <summary>
        /// Member Id
        /// </summary>
        public int MemberId { get; set; }

        /// <summary>
        /// Contestant name
        /// </summary>
        public string ContestantName { get; set; }

        /// <summary>
        /// Legacy prefix
        /// </summary>
        public string LegacyPrefix { get; set; }

        /// <summary>
        /// Member number
        /// </summary>
        public int MemberNumber { get; set; }

        /// <summary>
        /// Event name
        /// </summary>
        public string Event { get; set; }
    }

    /// <summary>
    /// Data object for World AllAround.
    /// </summary>
    public class WorldAllAroundData
    {
        /// <summary>
        /// RodeoId
        /// </summary>
        public int RodeoId { get; set; }

        /// <summary>
        /// WhatIf Value
        /// </summary>
        public bool WhatIf { get; set; }

        /// <summary>
        /// Rodeo Place
        /// </summary>
        public int Place { get; set; }

        /// <summary>
        /// Member Id
        /// </summary>
        public int MemberId { get; set; }

        /// <summary>
        /// ContestantNumber
        /// </summary>
        public int ContestantNumber { get; set; }

        /// <summary>
        /// Contestant name
        /// </summary>
        public string ContestantName { get; set; }

        /// <summary>
        /// Event Order
        /// </summary>
        public int EventOrder { get; set; }

        /// <summary>
        /// Events contested.
        /// </summary>
        public string Events { get; set; }

        /// <summary>
        /// Season winnings amount
        /// </summary>
        public decimal SeasonWinnings { get; set; }

        /// <summary>
        /// Rodeo winnings amount
        /// </summary>
        public decimal RodeoWinnings { get; set; }

        /// <summary>
        /// Total rodeo winnings
        /// </summary>
        public decimal TotalWinnings { get; set; }

        /// <summary>
        /// The event id.
        /// </summary>
        public EventIds EventId { get; set; }
    }

    /// <summary>
    /// Model for Go Aggregates.
    /// </summary>
    public class GoAggregateData
    {
        /// <summary>
        /// Event Id
        /// </summary>
        public EventIds EventId { get; set; }

        /// <summary>
        /// Member Id
        /// </summary>
        public int MemberId { get; set; }

        /// <summary>
        /// Contestant Number
        /// </summary>
        public int ContestantNumber { get; set; }

        /// <summary>
        /// Contestant Name
        /// </summary>
        public string ContestantName { get; set; }

        /// <summary>
        /// Legacy prefix
        /// </summary>
        public string LegacyPrefix { get; set; }

        /// <summary>
        /// Member Number
        /// </summary>
        public int MemberNumber { get; set; }

        /// <summary>
        /// Card number is the legacy prefix and member number joined by a space, e.g. "AB 123". A
        /// null prefix leaves a leading space, giving " 123".
        /// </summary>
        public string CardNumber => $"{LegacyPrefix} {MemberNumber}";

        /// <summary>
        /// Aggregate places from Rodeo secretary.
        /// </summary>
        public int? AggregatePlace { get; set; }

        /// <summary>
        /// Aggregate money from Rodeo secretary.
        /// </summary>
        public decimal AggregateMoney { get; set; }

        /// <summary>
        /// Aggregate ground calculated by Lanmetra
        /// </summary>
        public decimal? AggregateGround { get; set; }

        /// <summary>
        /// The contestant's winnings from go rounds.
        /// </summary>
        public decimal PayoffMoney { get; set; }

        /// <summary>
        /// The contestant's winnings from other rodeos.
        /// </summary>
        public decimal AddedWinnings { get; set; }

        /// <summary>
        /// This rodeo's winnings total.
        /// </summary>
        public decimal RodeoEarnings => PayoffMoney + AddedWinnings + AggregateMoney + (AggregateGround ?? 0.0m);

        /// <summary>
        /// World earnings before this rodeo; WorldEarnings adds this rodeo's earnings on top.
        /// </summary>
        public decimal BaseWorldEarnings { get; set; }

        /// <summary>
        /// World Earnings with this rodeo.
        /// </summary>
        public decimal WorldEarnings => BaseWorldEarnings + RodeoEarnings;

        /// <summary>
        /// The world place code... based from earnings.
        /// </summary>
        public string WorldPlace { get; set; }

        /// <summary>
        /// Save a team id if known.
        /// </summary>
        public int TeamId { get; set; }

        /// <summary>
        /// The summary score for this competitor based from go and incomplete ride result summary.
        /// </summary>
        public string SummaryScore { get; set; }

        /// <summary>
        /// The number of scores to show.
        /// </summary>
        public int NumberScores { get; set; }

        /// <summary>
        /// The sort position in the report.
        /// </summary>
        public int SortPosition { get; set; }

        /// <summary>
        /// Aggregate money plus ground, converted to double, with a missing ground counted as zero,
        /// e.g. 250.00 money and null ground gives 250.0. Converting decimal to double can lose
        /// precision in the last digits.
        /// </summary>
        public double FakeAggregateMoney => (double) AggregateMoney + (double) (AggregateGround ?? 0.0m);

        /// <summary>
        /// Place text shown on the report, as opposed to the numeric AggregatePlace.
        /// </summary>
        public string PlaceString { get; set; }
    }

    /// <summary>
    /// Go Payoffs Data Model.
    /// </summary>
    public class GoPayoffData
    {
        /// <summary>
        /// Event Id
        /// </summary>
        public EventIds EventId { get; set; }

        /// <summary>
        /// Admin
        /// </summary>
        public decimal FeeAdjustments { get; set; }

        /// <summary>
        /// Total Fees
        /// </summary>
        public decimal Fees { get; set; }

        /// <summary>
        /// Gross Fees (Fees + FeeAdjustments).
        /// </summary>
        public decimal TotalFees { get; set; }

        /// <summary>
        /// Net Fess (FeeAdmin + Fees + FeeAdjustments).
        /// </summary>
        public decimal NetFees => TotalFees - FeeAdjustments;

        /// <summary>
        /// String of Qualifing / Finals
        /// </summary>
        public string IsFinals { get; set; }

        /// <summary>
        /// The number of Gos (RoundData).
        /// </summary>
        public int NumberOfGos { get; set; }

        /// <summary>
        /// The number of people who have refunded their entry. 
        /// </summary>
        public int Drops { get; set; }

        /// <summary>
        /// The number of entries for the event.
        /// </summary>
        public int Entries { get; set; }

        /// <summary>
        /// The number of initial entries.
        /// </summary>
        public int InitialEntries { get; set; }

        /// <summary>
        /// The number of current entries.
        /// </summary>
        public int CurrentEntries => Entries - Drops;

        /// <summary>
        /// Any "new" adds.
        /// </summary>
        public int NewEntries => Entries - InitialEntries;

        /// <summary>
        /// Casting Prize (in quals).
        /// </summary>
        public decimal GoPrize { get; set; }
            
        /// <summary>
        /// Average Prize (in quals).
        /// </summary>
        public decimal AggregatePrize { get; set; }
            
        /// <summary>
        /// Champcipionshp prize (in finals).
        /// </summary>
        public decimal FinalPrize { get; set; }

        /// <summary>
        /// Shoot out Prize
        /// </summary>
        public decimal ShootOutPrize { get; set; }

        /// <summary>
        /// Number of places qual.
        /// </summary>
        public int NumPlacesForGo { get; set; }
            
        /// <summary>
        /// Number of places finals.
        /// </summary>
        public int NumPlacesForFinals { get; set; }
            
        /// <summary>
        /// Calc casting using percent rather than fraction.
        /// </summary>
        public bool PercentagesForGoPayouts { get; set; }
            
        /// <summary>
        /// Calc average using percent rather than fraction.
        /// </summary>
        public bool PercentagesForAvgPayouts { get; set; }
            
        /// <summary>
        /// Calc finals using percent rather than fraction.
        /// </summary>
        public bool PercentagesForFinalPayouts { get; set; }

        /// <summary>
        /// Total summmed from payouts.
        /// </summary>
        public decimal TotalLessPercent { get; set; }

        /// <summary>
        /// Total summmed from payouts, plus (less?) admin?
        /// </summary>
        public decimal TotalPayoff { get; set; }

        /// <summary>
        /// Sponsor Purse, or fixed purse.
        /// Puts WaterTight.GoPrize / Puts # Entr, but not saved in DB.
        /// </summary>
        public decimal SponsorPurse { get; set; }
            
        /// <summary>
        /// Purse # Entries in DB.
        /// </summary>
        public decimal PurseMoney { get; set; }
            
        /// <summary>
        /// SponsorPurse OR PurseMoney... which ever is > 0.
        /// </summary>
        public decimal TotalPurse { get; set; }
            
        /// <summary>
        /// POff checkbox Manager Obligation
        /// </summary>
        public decimal UnclaimedDayMoney { get; set; }

        /// <summary>
        /// Calculated purse (PurseMoney + UnclaimedDayMoney?)
        /// </summary>
        public decimal TotalCalculatedPurse { get; set; }

        /// <summary>
        /// Deduction from payout... if deferred.
        /// </summary>
        public decimal DeductionPercent { get; set; }

        /// <summary>
        /// 1 - DeductionPercent.
        /// </summary>
        public decimal Percent { get; set; }
    }

    /// <summary>
    /// Model for PaidFeesReport
    /// </summary>
    public class PaidFeesData
    {
        /// <summary>
        /// Rodeo id
        /// </summary>
        public int RodeoId { get; set; }

        /// <summary>
        /// Get all records after FromDate or null for all records
        /// </summary>
        public DateTime? FromDate { get; set; }

        /// <summary>
        /// Get all records before ToDate or null for all records
        /// </summary>
        public DateTime? ToDate { get; set; }

        /// <summary>
        /// Season Year
        /// </summary>
        public int SeasonYear { get; set; }

        /// <summary>
        /// Name of the rodeo
        /// </summary>
        public string RodeoName { get; set; }

        /// <summary>
        /// Rodeo city
        /// </summary>
        public string City { get; set; }

        /// <summary>
        /// Rodeo state
        /// </summary>
        public string State { get; set; }

        /// <summary>
        /// Rodeo number
        /// </summary>
        public int RodeoNumber { get; set; }

        /// <summary>
        /// Rodeo start date
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Rodeo end date
        /// </summary>
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Organization Id
        /// </summary>
        public OrganizationIds OrganizationId { get; set; }

        /// <summary>
        /// Organization name
        /// </summary>
        public string OrganizationName { get; set; }

        /// <summary>
        /// Member Id
        /// </summary>
        public int MemberId { get; set; }

        /// <summary>
        /// Member name
        /// </summary>
        public string ContestantName { get; set; }

        /// <summary>
        /// Member's legacy prefix
        /// </summary>
        public string LegacyPrefix { get; set; }

        /// <summary>
        /// Member number
        /// </summary>
        public int MemberNumber { get; set; }

        /// <summary>
        /// Comma separated list of events this contestant competed in
        /// </summary>
        public string Events { get; set; }

        /// <summary>
        /// The amount paid by cash
        /// </summary>
        public decimal Cash { get; set; }

        /// <summary>
        /// The amount paid by check
        /// </summary>
        public decimal Check { get; set; }

        /// <summary>
        /// The check # if check is pressent
        /// </summary>
        public int? CheckNumber { get; set; }

        /// <summary>
        /// The prize money paid
        /// </summary>
        public decimal PrizeMoney { get; set; }

        /// <summary>
        /// The amount of other money
        /// </summary>
        public decimal OtherMoney { get; set; }

        /// <summary>
        /// The amount of cash back
        /// </summary>
        public decimal CashBack { get; set; }

        /// <summary>
        /// The amount of office money
        /// </summary>
        public decimal OfficeMoney { get; set; }

        /// <summary>
        /// The total ammount for all money columns
        /// </summary>
        public decimal TotalMoney { get; set; }

        /// <summary>
        /// Comments for the payment entry.
        /// </summary>
        public string Comments { get; set; }
    }

    /// <summary>
    /// Data Model for Program Report.
    /// </summary>
    public class ProgramData
    {
        /// <summary>
        /// Rodeo id
        /// </summary>
        public int RodeoId { get; set; }

        /// <summary>
        /// Competition id
        /// </summary>
        public int CompetitionId { get; set; }

        /// <summary>
        /// Competition description
        /// </summary>
        public string CompetitionDescription { get; set; }

        /// <summary>
        /// Go position
        /// </summary>
        public int GoPosition { get; set; }

        /// <summary>
        /// Go number
        /// </summary>
        public int GoNumber { get; set; }

        /// <summary>
        /// Go type
        /// </summary>
        public GoType GoType { get; set; }

        /// <summary>
        /// Description of go
        /// </summary>
        public string GoDescription
        {
            get
            {
                // Final go types are labelled as semifinals with their number, e.g. go 2 gives
                // "Semi (2)". ChampionShip is labelled "Finals" with no number, and every other
                // type shows only the go number.
                switch (GoType)
                {
                    case GoType.Final:
                        return "Semi (" + GoNumber + ")";
                    case GoType.ChampionShip:
                        return "Finals";
                    default:
                        return GoNumber.ToString();
                }
            }
        }

        /// <summary>
        /// Notes about the go
        /// </summary>
        public string Notes { get; set; }

        /// <summary>
        /// Event selection
        /// </summary>
        public EventSelectionIds EventSelectionId { get; set; }

        /// <summary>
        /// Event order
        /// </summary>
        public int EventOrder { get; set; }

        /// <summary>
        /// Event sequence
        /// </summary>
        public int EventSequence { get; set; }

        /// <summary>
        /// Event name
        /// </summary>
        public string EventName { get; set; }

        /// <summary>
        /// Event type
        /// </summary>
        public string EventType { get; set; }

        /// <summary>
        /// Team id
        /// </summary>
        public int? TeamId { get; set; }

        /// <summary>
        /// Contestant number
        /// </summary>
        public int? ContestantNumber { get; set; }

        /// <summary>
        /// Contestant name
        /// </summary>
        public string ContestantName { get; set; }

        /// <summary>
        /// Hometown
        /// </summary>
        public string Hometown { get; set; }

        /// <summary>
        /// Brand
        /// </summary>
        public string Brand { get; set; }

        /// <summary>
        /// Delivery type
        /// </summary>
        public DeliveryType Delivery { get; set; }

        /// <summary>
        /// Delivery code
        /// </summary>
        public string DeliveryCode { get; set; }

        /// <summary>
        /// Stock nick name
        /// </summary>
        public string StockName { get; set; }

        /// <summary>
        /// Rerides of event
        /// </summary>
        public string Rerides { get; set; }

        /// <summary>
        /// Initials of the contractor
        /// </summary>
        public string ContractorInitials { get; set; }

        /// <summary>
        /// Display order in the report
        /// </summary>
        public int ReportDisplayOrder { get; set; }

        /// <summary>
        /// Contestant sequence within event
        /// </summary>
        public string ContestantSequence { get; set; }

        /// <summary>
        /// Turnout required
        /// </summary>
        public TurnoutCodeIds? TurnoutCode { get; set; }

        /// <summary>
        /// Turnout color
        /// </summary>
        public string TurnoutColor { get; set; }

        /// <summary>
        /// Allow team sequence to overwrite the position
        /// </summary>
        public int TeamSequence { get; set; }
            
        /// <summary>
        /// Id of the rode when performance it part of a multi-judge section
        /// </summary>
        public int Section { get; set; }

        /// <summary>
        /// The 'index' of the event grouping
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Tag number of competitor
        /// </summary>
        public int TagNumber { get; set; }

        /// <summary>
        /// Contractor name
        /// </summary>
        public string ContractorName { get; set; }
    }

    /// <summary>
    /// A group of three fields.  Lanmetra records up to two rides per performance per contestant
    /// This object allows the report the aggregate the two rides into a single row.
    /// </summary>
    public class LongSheetDataRow
    {
        /// <summary>
        /// Builds one long-sheet row from up to two score blocks; only the first two items are read
        /// and any extra blocks are ignored. An empty list leaves every ride field unset, so
        /// GoNumber2 ends up as 1 (0 + 1).
        /// </summary>
        internal LongSheetDataRow(IList<LongSheetScoreBlock> items)
        {
            // The first block fills the ride 1 columns. Stock is trimmed without a null check, so
            // a block whose Stock is null throws here, while Rerides is checked first and may be
            // null.
            LongSheetScoreBlock first = items.FirstOrDefault();
            if (first != null)
            {
                Stock1 = first.Stock.Trim();
                if (first.Rerides != null)
                {
                    Rerides1 = first.Rerides.Trim();
                }
                Score1 = first.Score;
                GoNumber1 = first.GoNumber;
            }
            // The second block fills the ride 2 columns; Skip(1) yields nothing when only one
            // block was given.
            LongSheetScoreBlock second = items.Skip(1).FirstOrDefault();
            if (second != null)
            {
                Stock2 = second.Stock.Trim();
                if (second.Rerides != null)
                {
                    Rerides2 = second.Rerides.Trim();
                }
                Score2 = second.Score;
                GoNumber2 = second.GoNumber;
            }
            else
            {
                // With no second ride, ride 2 is still labelled with the next go number so the
                // report column keeps a heading, e.g. GoNumber1 = 3 gives GoNumber2 = 4 while
                // Score2 and Stock2 stay null.
                GoNumber2 = GoNumber1 + 1;
            }
        }

        /// <summary>
        /// Parameterless form for callers that set every property themselves; no ride fields are
        /// derived.
        /// </summary>
        internal LongSheetDataRow()
        { }

        /// <summary>
        /// Member's Id
        /// </summary>
        public int MemberId { get; set; }

        /// <summary>
        /// Position
        /// </summary>
        public int Position { get; set; }

        /// <summary>
        /// The competition id
        /// </summary>
        public int CompetitionEventId { get; set; }

        /// <summary>
        /// Event type, i.e. Time, Point, etc...
        /// </summary>
        public EventType EventType { get; set; }

        /// <summary>
        /// Event Id
        /// </summary>
        public EventIds EventId { get; set; }

        /// <summary>
        /// Competition start date
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Name of the event
        /// </summary>
        public string EventName { get; set; }

        /// <summary>
        /// Member's first name
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// Member's last name
        /// </summary>
        public string LastName { get; set; }

        /// <summary>
        /// Member's nick name
        /// </summary>
        public string NickName { get; set; }

        /// <summary>
        /// Designates event's place in the competition.
        /// </summary>
        public int SectionNumber { get; set; }

        /// <summary>
        /// Go type (i.e. round, semi, final)
        /// </summary>
        public int GoType { get; set; }

        /// <summary>
        /// Team id
        /// </summary>
        public int? TeamId { get; set; }

        /// <summary>
        /// Event names (i.e. Bop | Bareback)
        /// </summary>
        public string CompetitionNames { get; set; }

        /// <summary>
        /// Name of the member
        /// </summary>
        public string MemberName => string.IsNullOrWhiteSpace(NickName) ? $"{StringUtil.SafeTrim(FirstName)} {StringUtil.SafeTrim(LastName)}".Trim() : $"{StringUtil.SafeTrim(NickName)} {StringUtil.SafeTrim(LastName)}".Trim();

        /// <summary>
        /// Member's contestant number
        /// </summary>
        public int ContestantNumber { get; set; }

        /// <summary>
        /// Member's hometown address.
        /// </summary>
        public string HomeTown { get; set; }

        /// <summary>
        /// Text extracted from event entry result summary data
        /// "Avg" number of draws before the event.
        /// </summary>
        public string AvgData { get; set; }

        /// <summary>
        /// Score (or time) of 1st ride
        /// </summary>
        public string Score1 { get; set; }

        /// <summary>
        /// Stock used during 1st ride
        /// </summary>
        public string Stock1 { get; set; }

        /// <summary>
        /// Contractor who owns stock
        /// </summary>
        public string Draws { get; set; }

        /// <summary>
        /// Number of rerides required for 1st ride
        /// </summary>
        public string Rerides1 { get; set; }

        /// <summary>
        /// Score (or time) of 2nd ride
        /// </summary>
        public string Score2 { get; set; }

        /// <summary>
        /// Stock used during 2nd ride
        /// </summary>
        public string Stock2 { get; set; }

        /// <summary>
        /// Number of rerides required for 2nd ride
        /// </summary>
        public string Rerides2 { get; set; }

        /// <summary>
        /// Contestants number
        /// </summary>
        public int ContestantNumber2 { get; set; }

        /// <summary>
        /// Member's preferred name
        /// </summary>
        public string MemberName2 { get; set; }

        /// <summary>
        /// Member's hometown
        /// </summary>
        public string HomeTown2 { get; set; }

        /// <summary>
        /// "Turnout" data from event entry result summary data
        /// For bullfighting, it is the stock code.
        /// 
        /// </summary>
        public string Turnout { get; set; }

        /// <summary>
        /// "Turnout2" data from event entry result summary data
        /// 
        /// </summary>
        public string Turnout2 { get; set; }

        /// <summary>
        /// Go number
        /// </summary>
        public int GoNumber { get; set; }

        /// <summary>
        /// Go number of ride 1
        /// </summary>
        public int GoNumber1 { get; set; }

        /// <summary>
        /// Go number of ride 2
        /// </summary>
        public int GoNumber2 { get; set; }

        /// <summary>
        /// Designates the order events appear within a competition.
        /// </summary>
        public decimal CompetitionSequence { get; set; }
    }

    /// <summary>
    /// A 1/3 subsection of the longsheet report row.
    /// </summary>
    internal class LongSheetScoreBlock
    {
        /// <summary>
        /// Lanmetra score 
        /// </summary>
        public string Score { get; set; }

        /// <summary>
        /// The stock (or steer or bull) name
        /// </summary>
        public string Stock { get; set; }

        /// <summary>
        /// The number of rerides required
        /// </summary>
        public string Rerides { get; set; }

        /// <summary>
        /// Turnout code value (stock we live in here during bullfighting)
        /// </summary>
        public string TurnoutCode { get; set; }

        /// <summary>
        /// The number of go in the report.
        /// </summary>
        public int GoNumber { get; set; }
    }

    /// <summary>
    /// Go Round Data is a subset of RideResult for use in Goweb, Go Reports, and World Standings
    /// </summary>
    public class GoRoundData
    {
        /// <summary>
        /// Rodeo Id
        /// </summary>
        public int RodeoId { get; set; }

        /// <summary>
        /// Ride Result Id
        /// </summary>
        public int RideResultId { get; set; }

        /// <summary>
        /// Event entry id
        /// </summary>
        public int EventEntryId { get; set; }

        /// <summary>
        /// Event type
        /// </summary>
        public EventType EventType { get; set; }

        /// <summary>
        /// Go Number
        /// </summary>
        public int GoPosition { get; set; }

        /// <summary>
        /// Bracket
        /// </summary>
        public int? Bracket { get; set; }

        /// <summary>
        /// Place
        /// </summary>
        public int? Place { get; set; }

        /// <summary>
        /// Team Id
        /// </summary>
        public int TeamId { get; set; }

        /// <summary>
        /// Legacy prefix
        /// </summary>
        public string LegacyPrefix { get; set; }

        /// <summary>
        /// Contestant membership number
        /// </summary>
        public int MemberNumber { get; set; }

        /// <summary>
        /// Card number.
        /// </summary>
        public string CardNumber => $"{LegacyPrefix} {MemberNumber}";

        /// <summary>
        /// Contestant Number
        /// </summary>
        public int? ContestantNumber { get; set; }

        /// <summary>
        /// Combined name for first / nick / last.
        /// </summary>
        public string Contestant
        {
            get
            {
                // The nickname is shown in parentheses only when it is present and differs from
                // the first name, so "Bob (Bob) Smith" never appears. The comparison is
                // case-sensitive.
                if (!string.IsNullOrEmpty(NickName) && NickName != FirstName)
                {
                    return $"{FirstName} ({NickName}) {LastName}";
                }
                // A null first or last name leaves an extra space instead of throwing.
                return $"{FirstName} {LastName}";
            }
        }

        /// <summary>
        /// Brand
        /// </summary>
        public string Brand { get; set; }

        /// <summary>
        /// Stock nick name
        /// </summary>
        public string StockName { get; set; }

        /// <summary>
        /// Contractor's initials
        /// </summary>
        public string ContractorInitials { get; set; }

        /// <summary>
        /// Combination of brand, stocks, and contractors initials
        /// </summary>
        public string Draw => $"{Brand} {StockName} {ContractorInitials}";

        /// <summary>
        /// TotalScore
        /// </summary>
        public decimal? TotalScore { get; set; }

        /// <summary>
        /// TotalTime
        /// </summary>
        public decimal? TotalTime { get; set; }

        /// <summary>
        /// Format the score based on event type.
        /// 1 decimal if time, no decimal if point
        /// </summary>
        public string Score
        {
            get
            {
                // Team roping is checked before the event type and always shows time with two
                // decimals and group separators, e.g. 5.3 becomes "5.30".
                if (EventId == EventIds.TR)
                {
                    return $"{TotalTime:N2}";
                }

                // Time events show one decimal (e.g. 12.34 gives "12.3"), points show up to two
                // significant decimals with no trailing zeros (e.g. 85.50 gives "85.5"), and any
                // other type shows an empty string. A null total formats as an empty string in
                // every case.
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

        /// <summary>
        /// PayoffMoney
        /// </summary>
        public decimal PayoffMoney { get; set; }

        /// <summary>
        /// GroundMoney
        /// </summary>
        public decimal GroundMoney { get; set; }

        /// <summary>
        /// DayMoney
        /// </summary>
        public decimal DayMoney { get; set; }

        /// <summary>
        /// TotalMoney
        /// </summary>
        public decimal TotalMoney => PayoffMoney + GroundMoney + DayMoney;

        /// <summary>
        /// Hometown City
        /// </summary>
        public string HometownCity { get; set; }

        /// <summary>
        /// Hometown State
        /// </summary>
        public string HometownState { get; set; }

        /// <summary>
        /// Combined string of hometown city and state.
        /// </summary>
        public string Hometown => !string.IsNullOrEmpty(HometownCity) && !string.IsNullOrEmpty(HometownState) ? $"{HometownCity}, {HometownState}" : null;

        /// <summary>
        /// Competition team order.
        /// </summary>
        public int TeamOrder { get; set; }

        /// <summary>
        /// Team First Name
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// Team Last Name
        /// </summary>
        public string LastName { get; set; }

        /// <summary>
        /// Team Nick Name
        /// </summary>
        public string NickName { get; set; }

        /// <summary>
        /// Member Id
        /// </summary>
        public int MemberId { get; set; }

        /// <summary>
        /// Event Id
        /// </summary>
        public EventIds EventId { get; set; }

        /// <summary>
        /// The position used for placing rides in the report.
        /// </summary>
        public int SortPosition { get; set; }

        /// <summary>
        /// Place as a string identifier (i.e. E13).
        /// </summary>
        public string PlaceString { get; set; }

        /// <summary>
        /// The tag number... if the rodeo uses tag numbers (instead of cowboy numbers).
        /// </summary>
        public int TagNumber { get; set; }

        /// <summary>
        /// Turnout codes.
        /// </summary>
        public Data.Local.Entity.TurnoutCode Turnout { get; set; }
    }

    /// <summary>
    /// Data model for All-Around report.
    /// Either for the Rodeo report, or the World Year-To-Date report.
    /// </summary>
    public class RodeoAllAroundData
    {
        /// <summary>
        /// Member Id
        /// </summary>
        public int MemberId { get; set; }

        /// <summary>
        /// Rodeo Id
        /// </summary>
        public int RodeoId { get; set; }

        /// <summary>
        /// Interrogative value.
        /// Determines if the rides are "official" or just for sport/show.
        /// </summary>
        public bool WhatIf { get; set; }

        /// <summary>
        /// Place in rodeo
        /// </summary>
        public int Place { get; set; }

        /// <summary>
        /// Contestant number
        /// </summary>
        public int ContestantNumber { get; set; }

        /// <summary>
        /// Contestant name
        /// </summary>
        public string ContestantName => string.IsNullOrEmpty(PublishName) ? Fullname : PublishName;

        /// <summary>
        /// Events in rodeo
        /// </summary>
        public int EventOrder { get; set; }

        /// <summary>
        /// Day Money
        /// </summary>
        public decimal? DayMoney { get; set; }

        /// <summary>
        /// Aggregate Money
        /// </summary>
        public decimal? AggregateMoney { get; set; }


        /// <summary>
        /// Earnings from this rodeo.
        /// </summary>
        public decimal RodeoEarnings { get; set; }

        /// <summary>
        /// Same value as RodeoEarnings under a second name; it has no separate storage.
        /// </summary>
        public decimal EventEarnings => RodeoEarnings;

        /// <summary>
        /// Earnings from rodeo, combine into single column for World YTD.
        /// </summary>
        public decimal? TotalRodeoEarnings { get; set; }

        /// <summary>
        /// Same value as TotalRodeoEarnings under a second name; it stays null when that is null.
        /// </summary>
        public decimal? TotalEarnings => TotalRodeoEarnings;

        /// <summary>
        /// Full name
        /// </summary>
        public string Fullname { get; set; }

        /// <summary>
        /// Name displayed to public
        /// </summary>
        public string PublishName { get; set; }

        /// <summary>
        /// Event name
        /// </summary>
        public string ActualEventName { get; set; }

        /// <summary>
        /// Number of events background on
        /// </summary>
        public int EventsCompeted { get; set; }

        /// <summary>
        /// Number of events won in rodeo
        /// </summary>
        public int EventsWon { get; set; }
    }


    /// <summary>
    /// Main data model for the 'Scoring Sheet' reports.
    /// </summary>
    public class JudgesSheetData : ICloneable
    {
        /// <summary>
        /// The name of the event (i.e. 'Steer Wrestling')
        /// </summary>
        public string EventName { get; set; }

        /// <summary>
        /// The display order of the event within the competition schedule
        /// </summary>
        public long EventOrder { get; set; }

        /// <summary>
        /// The type of event (i.e. Time, Points, etc...)
        /// </summary>
        public string EventType { get; set; }

        /// <summary>
        /// The performance description
        /// </summary>
        public string Performance { get; set; }

        /// <summary>
        /// If the event is within a multi-judge section, there are
        /// potentially more than one go per performance... so we
        /// need the go number.
        /// </summary>
        public string GoNumber { get; set; }

        /// <summary>
        /// In multi-judge sections... where there are more than 1
        /// position per performances.
        /// </summary>
        public int Section { get; set; }

        /// <summary>
        /// The position, as it appears on the go sheet.
        /// This field is used for sorting, as well as
        /// display of the equivalent row on the report.
        /// </summary>
        public string Position { get; set; }

        /// <summary>
        /// The contestant's name in the form of "{first} {last} {suffix}"
        /// </summary>
        public string ContestantName =>
            string.IsNullOrWhiteSpace(Nickname)
                ? $"{StringUtil.SafeTrim(FirstName)} {StringUtil.SafeTrim(LastName)} {Suffix}".Trim()
                : $"{StringUtil.SafeTrim(Nickname)} {StringUtil.SafeTrim(LastName)} {Suffix}".Trim();

        /// <summary>
        /// The contestant's fullname as it appears on the contestant's card.
        /// </summary>
        public string Fullname { get; set; }

        /// <summary>
        /// The contestant's name as it appears when used in the sound system during the rodeo.
        /// </summary>
        public string PublishName { get; set; }

        /// <summary>
        /// The contestant's first name
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// The contestant's last name
        /// </summary>
        public string LastName { get; set; }

        /// <summary>
        /// The contestant's suffix name
        /// </summary>
        public string Suffix { get; set; }

        /// <summary>
        /// The contestant's nick name
        /// </summary>
        public string Nickname { get; set; }

        /// <summary>
        /// The contestant's number
        /// </summary>
        public string ContestantNumber { get; set; }

        /// <summary>
        /// The stock number, right now only applies to bullfighting.
        /// </summary>
        public int? StockNumber { get; set; }

        /// <summary>
        /// The brand of the stock
        /// </summary>
        private string _brand;
        /// <summary>
        /// Only the raw brand is stored; the displayed value depends on TagNumber at the moment it
        /// is read.
        /// </summary>
        public string Brand
        {
            // A positive tag number is prefixed to the stored brand on read, e.g. TagNumber 12 and
            // brand "XY" read back as "12 / XY". A null or zero tag returns the brand unchanged.
            get => TagNumber.HasValue && TagNumber > 0 ? TagNumber + " / " + _brand : _brand;
            set => _brand = value;
        }

        /// <summary>
        /// The nick name of the stock.
        /// </summary>
        public string StockName { get; set; }

        /// <summary>
        /// The initials of contractor that owns the stock
        /// </summary>
        public string ContractorInitials { get; set; }

        /// <summary>
        /// The turnout code, used in bullfighting. The report
        /// will display the code instead of the stock number
        /// </summary>
        public string TurnoutCode { get; set; }

        /// <summary>
        /// The role of the judge, if the event is multi-judge section.
        /// This yields the column on the report for "Scored" 
        /// </summary>
        public string JudgeRole { get; set; }

        /// <summary>
        /// The member's id
        /// </summary>
        public int MemberId { get; set; }

        /// <summary>
        /// The contractor's name, if it is a rodeo utilising the 'per event bull' feature.
        /// </summary>
        public string ContractorName { get; set; }

        /// <summary>
        /// The manner in which the stock is delivered
        /// </summary>
        public string DeliveryType { get; set; }

        /// <summary>
        /// The team id, if the event is a team event
        /// </summary>
        public int? TeamId { get; set; }

        /// <summary>
        /// The color of the turnout code (used in bull fighting)
        /// </summary>
        public string TurnoutColor { get; set; }

        /// <summary>
        /// If the rodeo is using tag numbers...
        /// </summary>
        public int? TagNumber { get; set; }

        /// <summary>
        /// The clone method is used for certain performance conditions (i.e. equipment failure), 
        /// whereby a performance is repeated the judges keep distinct records for the two performances
        /// (i.e. original, clone)
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Copies every settable field except TagNumber, so the clone's TagNumber is null.
            // Brand is copied through its getter, so any tag prefix is already baked into the
            // clone's stored brand text.
            return new JudgesSheetData
            {
                EventName = EventName,
                EventOrder = EventOrder,
                EventType = EventType,
                Performance = Performance,
                GoNumber = GoNumber,
                Section = Section,
                Position = Position,
                Fullname = Fullname,
                PublishName = PublishName,
                FirstName = FirstName,
                LastName = LastName,
                Suffix = Suffix,
                Nickname = Nickname,
                ContestantNumber = ContestantNumber,
                StockNumber = StockNumber,
                Brand = Brand,
                StockName = StockName,
                ContractorInitials = ContractorInitials,
                TurnoutCode = TurnoutCode,
                JudgeRole = JudgeRole,
                MemberId = MemberId,
                ContractorName = ContractorName,
                DeliveryType = DeliveryType,
                TeamId = TeamId,
                TurnoutColor = TurnoutColor
            };
        }
    }

    /// <summary>
    /// Model for printing the position of a go.
    /// </summary>
    public class PositionData
    {
        /// <summary>
        /// Go position
        /// </summary>
        public int GoPosition { get; set; }

        /// <summary>
        /// Original go position
        /// </summary>
        public int OriginalGoPosition { get; set; }

        /// <summary>
        /// Competition position
        /// </summary>
        public int CompPosition { get; set; }

        /// <summary>
        /// Original competition position
        /// </summary>
        public int OriginalCompPosition { get; set; }

        /// <summary>
        /// Contestant number
        /// </summary>
        public int ContestantNumber { get; set; }

        /// <summary>
        /// Name of contestant
        /// </summary>
        public string ContestantName { get; set; }

        /// <summary>
        /// The go number for the proper round.
        /// </summary>
        public int GoNumber { get; set; }

        /// <summary>
        /// The event name
        /// </summary>
        public string EventName { get; set; }

        /// <summary>
        /// Event performance description
        /// </summary>
        public string PerformanceDescription { get; set; }
    }

    /// <summary>
    /// Data model for RecapDayMoney
    /// </summary>
    public class RecapDayMoneyData
    {
        /// <summary>
        /// Rodeo id
        /// </summary>
        public int RodeoId { get; set; }

        /// <summary>
        /// Event Id
        /// </summary>
        public EventIds EventId { get; set; }

        /// <summary>
        /// Event code (i.e. SW)
        /// </summary>
        public string EventCode { get; set; }

        /// <summary>
        /// Event order
        /// </summary>
        public int EventOrder { get; set; }

        /// <summary>
        /// Go type
        /// </summary>
        public GoType GoType { get; set; }

        /// <summary>
        /// Go number
        /// </summary>
        public int GoNumber { get; set; }

        /// <summary>
        /// Has the go info been completed?
        /// </summary>
        public bool Complete { get; set; }

        /// <summary>
        /// Description of go
        /// </summary>
        public string GoDescription
        {
            get
            {
                string go;
                // Final go types read as semifinals and ChampionShip as finals here, matching
                // ProgramData, but this label is spelled "Semis" where ProgramData uses "Semi".
                switch (GoType)
                {
                    case GoType.Final:
                        go = "Semis (" + GoNumber + ")";
                        break;
                    case GoType.ChampionShip:
                        go = "Finals";
                        break;
                    default:
                        go = GoNumber.ToString();
                        break;
                }
                // Gos not marked complete get a suffix, e.g. go 2 incomplete shows "2-Incomplete"
                // and an incomplete championship shows "Finals-Incomplete".
                return Complete ? go : $"{go}-Incomplete";
            }
        }

        /// <summary>
        /// Amount of the fees
        /// </summary>
        public decimal Fees { get; set; }

        /// <summary>
        /// Number of entries
        /// </summary>
        public int Entries { get; set; }

        /// <summary>
        /// Committee purse (per performance)
        /// </summary>
        public decimal CommitteePurse { get; set; }

        /// <summary>
        /// Number of performances
        /// </summary>
        public int NumPerfs { get; set; }

        /// <summary>
        /// Total purse
        /// </summary>
        public decimal TotalPurse => Fees * Entries + CommitteePurse * NumPerfs;

        /// <summary>
        /// Fee amount that Rodeo Secretaty will take
        /// </summary>
        public decimal SecretaryFee { get; set; }

        /// <summary>
        /// Total amount of money from day money
        /// </summary>
        public decimal TotalDayMoney => TotalPurse - SecretaryFee;

        /// <summary>
        /// Unclaimed day money
        /// </summary>
        public decimal UnclaimedDayMoney { get; set; }
    }

    /// <summary>
    /// Data model for RecapPayoff
    /// </summary>
    public class RecapPayoffData
    {
        /// <summary>
        /// Rodeo id
        /// </summary>
        public int RodeoId { get; set; }

        /// <summary>
        /// Organization Id
        /// </summary>
        public OrganizationIds OrganizationId { get; set; }

        /// <summary>
        /// Organization name
        /// </summary>
        public string OrganizationName { get; set; }

        /// <summary>
        /// Event Id
        /// </summary>
        public EventIds EventId { get; set; }

        /// <summary>
        /// Event code (i.e. SW)
        /// </summary>
        public string EventCode { get; set; }

        /// <summary>
        /// Order of event in rodeo
        /// </summary>
        public int EventOrder { get; set; }

        /// <summary>
        /// Fees
        /// </summary>
        public decimal Fees { get; set; }

        /// <summary>
        /// Number of entries
        /// </summary>
        public int Entries { get; set; }

        /// <summary>
        /// Total from fees
        /// </summary>
        public decimal TotalFees { get; set; }

        /// <summary>
        /// Purse money
        /// </summary>
        public decimal PurseMoney { get; set; }

        /// <summary>
        /// Comp money... this should really be named committee money, as it is money chipped in by those 
        /// who are on the library/committee
        /// </summary>
        public decimal CompMoney { get; set; }

        /// <summary>
        /// Total purse
        /// </summary>
        public decimal TotalPurse { get; set; }

        /// <summary>
        /// Total from fee and purse
        /// </summary>
        public decimal TotalPurseFees { get; set; }

        /// <summary>
        /// Deferred Payout
        /// </summary>
        public bool DeferredPayout { get; set; }


        /// <summary>
        /// Deferred if amount is for future round.
        /// </summary>
        public decimal DeductionPercent { get; set; }

        /// <summary>
        /// Percentage to be paid out (1 - DeferredPercent)
        /// </summary>
        public decimal Percent { get; set; }

        /// <summary>
        /// Total less deferred percent
        /// </summary>
        public decimal TotalLessPercent { get; set; }

        /// <summary>
        /// Is ther day money for this event
        /// </summary>
        public bool HasDayMoney { get; set; }

        /// <summary>
        /// Day money amount
        /// </summary>
        public decimal DayMoney { get; set; }

        /// <summary>
        /// Unclaimed day money
        /// </summary>
        public decimal UnclaimedDayMoney { get; set; }

        /// <summary>
        /// Any funds from sponsor
        /// </summary>
        public decimal SponsorPurse { get; set; }

        /// <summary>
        /// Total from payouts.
        /// </summary>
        public decimal TotalPayoff { get; set; }
    }

    /// <summary>
    /// Data Model for RodeoData
    /// </summary>
    public class RodeoData
    {
        /// <summary>
        /// Rodeo id
        /// </summary>
        public int RodeoId { get; set; }

        /// <summary>
        /// Season year
        /// </summary>
        public int SeasonYear { get; set; }

        /// <summary>
        /// Name of the rodeo
        /// </summary>
        public string RodeoName { get; set; }

        /// <summary>
        /// Rodeo city
        /// </summary>
        public string City { get; set; }

        /// <summary>
        /// Rodeo state
        /// </summary>
        public string State { get; set; }

        /// <summary>
        /// Rodeo number
        /// </summary>
        public int RodeoNumber { get; set; }

        /// <summary>
        /// Rodeo start date
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Rodeo end date
        /// </summary>
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Organization's logo
        /// </summary>
        public byte[] OrganizationLogo { get; set; }

        /// <summary>
        /// Rodeo's logo
        /// </summary>
        public byte[] RodeoLogo { get; set; }

        /// <summary>
        /// Rodeo secretary
        /// </summary>
        public string Secretary { get; set; }

        /// <summary>
        /// Performance count
        /// </summary>
        public int PerformanceCount { get; set; }

        /// <summary>
        /// Is the rodeo using tag numbers, or cowboy numbers.
        /// </summary>
        public bool UseTagNumber { get; set; }
    }

    /// <summary>
    /// Model for Standings report
    /// </summary>
    public class StandingData
    {
        /// <summary>
        /// Rodeo id
        /// </summary>
        public int RodeoId { get; set; }

        /// <summary>
        /// Name of the event
        /// </summary>
        public string Competition { get; set; }

        /// <summary>
        /// go number
        /// </summary>
        public int GoNumber { get; set; }

        /// <summary>
        /// Member id
        /// </summary>
        public int MemberId { get; set; }

        /// <summary>
        /// Member's name
        /// </summary>
        public string MemberName { get; set; }

        /// <summary>
        /// Member's hometown
        /// </summary>
        public string HomeTown { get; set; }

        /// <summary>
        /// Contestant number
        /// </summary>
        public int ContestantNumber { get; set; }

        /// <summary>
        /// Contestant number as a string
        /// </summary>
        public string ContestantNumberString { get; set; }

        /// <summary>
        /// Event id
        /// </summary>
        public EventIds EventId { get; set; }

        /// <summary>
        /// Name of the event
        /// </summary>
        public string EventName { get; set; }

        /// <summary>
        /// Place
        /// </summary>
        public int? Ranking { get; set; }

        /// <summary>
        /// Event winnings for member
        /// </summary>
        public decimal Winnings { get; set; }

        /// <summary>
        /// Total score or time
        /// </summary>
        public string TotalScoreOrTime { get; set; }

        /// <summary>
        /// String showing two parts of aggregate, i.e. (1.2.0)
        /// </summary>
        public string Aggregate { get; set; }

        /// <summary>
        /// Place in aggregate, if there is one.
        /// </summary>
        public int? AggregatePlace { get; set; }

        /// <summary>
        /// If there is an aggregate, then mark it to show the left/right columns
        /// </summary>
        public bool ShowAggregate { get; set; }

        /// <summary>
        /// Base time
        /// </summary>
        public string BaseTime { get; set; }

        /// <summary>
        /// Does the steer wrestling have a barrier pen?
        /// For pro-rodeo contestants, this should always be a thirty.
        /// Most make this thirty... even if we don't
        /// </summary>
        public bool? BarrierPen { get; set; }

        /// <summary>
        /// Does the steer wrestling have a field pen?
        /// For pro-rodeo contestants, this should always be a thirty.
        /// Most make this thirty... even if we don't
        /// </summary>
        public bool? FieldPen { get; set; }

        /// <summary>
        /// Stock Id
        /// </summary>
        public string StockNo { get; set; }

        /// <summary>
        /// The barrel pen, if the rode uses a basel pen
        /// </summary>
        public int? BarrelPen { get; set; }

        /// <summary>
        /// Stock and contractor values
        /// </summary>
        public string StockAndContractor { get; set; }

        /// <summary>
        /// text showing two legs of 2D, i.e. (12
        /// This is for RIDING events, left stock
        /// </summary>
        public string LeftRide { get; set; }

        /// <summary>
        /// text showing two legs of 2D, i.e. 13)
        /// This is for RIDING events, right stock
        /// </summary>
        public string RightRide { get; set; }

        /// <summary>
        /// Left.Stock/.Bull 
        /// </summary>
        public string LeftStock { get; set; }

        /// <summary>
        /// Right.Stock/.Bull 
        /// </summary>
        public string RightStock { get; set; }

        /// <summary>
        /// Score/time for first stock in go
        /// </summary>
        public string LeftSubtotal { get; set; }

        /// <summary>
        /// SCore/time for second stock in go
        /// </summary>
        public string RightSubtotal { get; set; }

        /// <summary>
        /// The color of the turnout... used in bullfighting
        /// </summary>
        public string TurnoutColor { get; set; }
    }

    /// <summary>
    /// Report row for stock ranking; one row per stock per go, with left, right and total scores.
    /// </summary>
    public class StockRankingData
    {
        public int RodeoId { get; set; }

        public int EventOrder { get; set; }

        public string EventName { get; set; }

        public string EventType { get; set; }

        public string StockName { get; set; }

        public string Brand { get; set; }

        public int StockId { get; set; }

        public int StockNumber { get; set; }

        public string Delivery { get; set; }

        public string ContractorName { get; set; }

        public string CompetitionDescription { get; set; }

        /// <summary>
        /// The go number is kept as text here, while most other rows store it as an int.
        /// </summary>
        public string GoNumber { get; set; }

        public int? GoPosition { get; set; }

        /// <summary>
        /// Scores are nullable, so a ride with no recorded score stays null instead of showing
        /// zero.
        /// </summary>
        public decimal? LeftScore { get; set; }

        public decimal? RightScore { get; set; }

        public decimal? TotalScore { get; set; }

        public int TagNumber { get; set; }
    }
}
