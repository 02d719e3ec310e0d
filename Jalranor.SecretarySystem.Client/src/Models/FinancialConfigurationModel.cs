/*
 * Copies one event's financial settings from an EventConfiguration entity into a flat model, and
 * turns each per-go fee entry into a DayMoneyFees row in a bindable collection. The constructor is
 * the only place data is loaded. The scalar properties raise no change notification. Only the fee
 * collection, being a Caliburn BindableCollection, notifies bound views when rows are added or
 * removed.
 */
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using System.Collections.Generic;

namespace Jalranor.SecretarySystem.Client.Models
{
    public class FinancialConfigurationModel
    {
        public decimal DeductionPercent { get; set; }
        public decimal DayMoneyDeduction { get; set; }
        public int DayMoneyPayoutPositions { get; set; }
        public decimal FinalsPayoutFactor { get; set; }
        public decimal FinalsAmount { get; set; }
        public decimal ShootOutAmount { get; set; }
        public decimal CommitteePurse { get; set; }
        public decimal SponsorPurse { get; set; }
        public decimal AdditionalCompensation { get; set; }
        public decimal CommitteeDayMoneyPurse { get; set; }
        public bool IncludeInWinnings { get; set; }
        public decimal DefaultAppearanceFee { get; set; }
        public EventIds EventID { get; set; }

        public BindableCollection<DayMoneyFees> DayMoneyGoFees { get; set; }

        /// <summary>
        /// Both arguments must be non-null: a null evtConfig fails on the first read, and a null
        /// evtFeeConfig fails at the foreach. Fee rows are added in list order with no grouping by
        /// GoNumber, so two entries for the same go give two rows. An empty list leaves an empty
        /// collection.
        /// </summary>
        public FinancialConfigurationModel(EventConfiguration evtConfig, List<EventFeeConfiguration> evtFeeConfig)
        {
            this.DeductionPercent = evtConfig.DeductionPercent;
            this.DayMoneyDeduction = evtConfig.DayMoneyDeduction;
            this.DayMoneyPayoutPositions = evtConfig.DayMoneyPayoutPositions;
            this.FinalsPayoutFactor = evtConfig.FinalsPayoutFactor;
            this.FinalsAmount = evtConfig.FinalsAmount;
            this.ShootOutAmount = evtConfig.ShootOutAmount;
            this.CommitteePurse = evtConfig.CommitteePurse;
            this.SponsorPurse = evtConfig.SponsorPurse;
            this.AdditionalCompensation = evtConfig.AdditionalCompensation;
            this.CommitteeDayMoneyPurse = evtConfig.CommitteeDayMoneyPurse;
            this.EventID = evtConfig.EventId;
            this.IncludeInWinnings = evtConfig.IncludeInWinnings;
            this.DefaultAppearanceFee = evtConfig.DefaultAppearanceFee;
            // No initializer sets DayMoneyGoFees before the constructor body runs, so this check
            // always passes here and every instance gets its own new collection.
            if (this.DayMoneyGoFees == null)
            {
                this.DayMoneyGoFees = new BindableCollection<DayMoneyFees>();
            }

            DayMoneyFees evtFees;
            foreach (EventFeeConfiguration evt in evtFeeConfig)
            {
                evtFees = new DayMoneyFees();
                evtFees.DayMoneyFeeAmount = evt.Amount;
                evtFees.GoNumber = evt.GoNumber;

                this.DayMoneyGoFees.Add(evtFees);
            }
        }
    }

    /// <summary>
    /// One go's day-money fee: the go it applies to and the amount.
    /// </summary>
    public class DayMoneyFees
    {
        public int GoNumber { get; set; }
        public decimal DayMoneyFeeAmount { get; set; }
    }
}
