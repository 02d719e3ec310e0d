/*
 * Defines two row models for event entries: RerideEntrySummary is a flat record of a reride entry,
 * and EventEntrySummary is a bindable row for one contestant's entry whose flags and Result text
 * are derived from Turnout, RideResults, RideData and HasTurnout. Only CompetitionPosition and
 * IsEditing raise change notifications, so changing any other property after binding does not
 * refresh the view. The derived properties have no setters and are recomputed from those inputs on
 * each read.
 */
using Jalranor.Common.Enum;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Entity;
using System.Collections.Generic;
using System.Linq;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    /// <summary>
    /// Only auto-properties with no change notification, so a bound view sees only the values
    /// present when it first reads them.
    /// </summary>
    public class RerideEntrySummary
    {
        public int RerideEntryId { get; set; }
        public int RerideNumber { get; set; }
        public int StockNumber { get; set; }
        public string Brand { get; set; }
        public string StockName { get; set; }
        public string DeliveryType { get; set; }
        public string ContractorName { get; set; }
        public bool Updated { get; set; }

    }
    public class EventEntrySummary : ViewModelBase
    {
        public int CompetitionPosition 
        {
            get
            {
                return _competitionPosition;
            }
            set
            {
                // Notifies only on a real change, so assigning the same position again does not
                // refresh bindings.
                if (_competitionPosition != value)
                {
                    _competitionPosition = value;
                    NotifyOfPropertyChange(() => CompetitionPosition);
                }
            }
        }
        private int _competitionPosition;
		public int OriginalPosition { get; set; }
        public string ContestantNumber { get; set; }
        public string ContestantName { get; set; }
        public string StockBrand { get; set; }
        public string StockName { get; set; }
        public string StockDeliveryType { get; set; }
        public string ContractorName { get; set; }
        public string Initials { get; set; }
        public int? TeamId { get; set; }
        public string SectionNumber { get; set; }

        public TurnoutCode Turnout { get; set; }
        /// <summary>
        /// HasTurnout is set separately and is not derived from Turnout, and CanRemove reads this
        /// flag rather than Turnout.
        /// </summary>
        public bool HasTurnout { get; set; }

        public ICollection<EventEntry> EventEntries { get; set; }
        public ICollection<RideResult> RideResults { get; set; }

        public bool IsFeatured { get; set; }

        public bool HasRideResult
        {
            get
            {
                // A null RideResults counts as no ride result, as in Result.
                return RideResults != null && RideResults.Any();
            }
        }

        public RideCode RideData { get; set; }

        /// <summary>
        /// Both payout flags require a turnout other than NoTurnOut and split on AdjustsPayoff, so
        /// at most one of them is true and both are false when there is no turnout.
        /// </summary>
        public bool HasTurnoutAffectsPayout
        {
            get
            {
                return Turnout != null && Turnout.TurnoutCodeId != TurnoutCodeIds.NoTurnOut && Turnout.AdjustsPayoff;    
            }
        }

        public bool HasTurnoutNotAffectsPayout
        {
            get
            {
                return Turnout != null && Turnout.TurnoutCodeId != TurnoutCodeIds.NoTurnOut && !Turnout.AdjustsPayoff;
            }
        }

        /// <summary>
        /// A null RideData makes each comparison null != code, which is true, so an entry with no
        /// turnout and no ride data counts as having no turnout.
        /// </summary>
        public bool HasNoTurnout
        {
            get
            {
                return (Turnout == null || Turnout.TurnoutCodeId == TurnoutCodeIds.NoTurnOut)
                       && RideData?.RideCodeId != RideCodeIds.Competed
                       && RideData?.RideCodeId != RideCodeIds.Atg;
            }
        }



        /// <summary>
        /// An entry with a ride result or with HasTurnout set cannot be removed.
        /// </summary>
        public bool CanRemove
        {
            get
            {
                return !HasRideResult && !HasTurnout;
            }
        }

        /// <summary>
        /// A turnout code wins over any ride result, and a blank or whitespace turnout code falls
        /// through: a turnout with code " " plus one ride result yields that ride's trimmed code,
        /// and neither yields an empty string.
        /// </summary>
        public string Result
        {
            get
            {
                if (Turnout != null && !string.IsNullOrWhiteSpace(Turnout.Code))
                {
                    return Turnout.Code;
                }
                else if (RideResults != null && RideResults.Any())
                {
                    // Uses the ride code of whichever result the collection enumerates first.
                    return RideResults.First().RideCode.Code.SafeTrim();
                }
                else
                {
                    return string.Empty;
                }
            }
        }

	    private bool _isEditing;
	    public bool IsEditing
	    {
		    get { return _isEditing; }
		    set
		    {
			    // Same change-only notification rule as CompetitionPosition.
			    if (_isEditing != value)
			    {
				    _isEditing = value;
				    NotifyOfPropertyChange(() => IsEditing);
			    }
		    }
	    }

	    public int StockNumber { get; set; }

	    public int TagNumber { get; set; }
	}
}
