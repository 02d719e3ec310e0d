/*
 * These classes hold tallies of record changes. DownloadSummaryModel keeps one RecordChangesModel
 * per kind of record. The partial-download classes each hold a list of match entries, where each
 * entry pairs a Jalranor.ScoreService.Entity object with a Data.Local.Entity object and carries
 * IsNew, IsUpdated, IsDeleted and IsConflict flags. Their read-only properties read those flags to
 * produce counts and conflict lists. Nothing is cached: every getter walks the current list again
 * on each read, so results always match whatever the list holds at that moment.
 */
using System.Collections.Generic;
using System.Linq;

namespace Jalranor.SecretarySystem.Services.Models
{
    /// <summary>
    /// Groups one RecordChangesModel per kind of record, so a single object can carry the change
    /// tallies for a whole download.
    /// </summary>
    public class DownloadSummaryModel
    {
        /// <summary>
        /// Gives each property it sets its own new RecordChangesModel. Two summaries therefore
        /// never share a tally object, and callers can write into those properties straight away
        /// without creating them first.
        /// </summary>
        public DownloadSummaryModel()
        {
            Rodeo = new RecordChangesModel();
            Members = new RecordChangesModel();
            ActiveMembers = new RecordChangesModel();
            Contestants = new RecordChangesModel();
            ContestantEvents = new RecordChangesModel();
            Fees = new RecordChangesModel();
            Payments = new RecordChangesModel();
            Teams = new RecordChangesModel();
            TeamMembers = new RecordChangesModel();
            EventConfigurations = new RecordChangesModel();
            EventFeeConfigurations = new RecordChangesModel();
            EventMoneyConfigurations = new RecordChangesModel();
            PayoffOverrides = new RecordChangesModel();
            Competitions = new RecordChangesModel();
            CompetitionEvents = new RecordChangesModel();
            CompetitionFlows = new RecordChangesModel();
            CompetitionEventFlows = new RecordChangesModel();
            Contractors = new RecordChangesModel();
            RodeoStockContractors = new RecordChangesModel();
            Stock = new RecordChangesModel();
            RodeoStock = new RecordChangesModel();
            EventEntries = new RecordChangesModel();
            Rides = new RecordChangesModel();
            RideAddedJudgeSets = new RecordChangesModel();
            RerideEntries = new RecordChangesModel();
            TradeHistories = new RecordChangesModel();
            RerideHistories = new RecordChangesModel();
            ContractPersonnel = new RecordChangesModel();
            FeeAdjustmentConfigurations = new RecordChangesModel();
            RuleSets = new RecordChangesModel();
            RuleSetPayoffMasters = new RecordChangesModel();
            RuleSetPayoffPercentages = new RecordChangesModel();
            RuleSetPayoffPlaces = new RecordChangesModel();
            RuleSetEventBracketConfigurations = new RecordChangesModel();
            RuleSetGoPositionDefaults = new RecordChangesModel();
            AggregateData = new RecordChangesModel();
            Payoffs = new RecordChangesModel();
            AddedWinnings = new RecordChangesModel();
        }

        public RecordChangesModel Rodeo { get; set; }
        public RecordChangesModel Members { get; set; }
        public RecordChangesModel ActiveMembers { get; set; }
        public RecordChangesModel Contestants { get; set; }
        public RecordChangesModel ContestantEvents { get; set; }
        public RecordChangesModel Fees { get; set; }
        public RecordChangesModel Payments { get; set; }
        public RecordChangesModel Teams { get; set; }
        public RecordChangesModel TeamMembers { get; set; }
        public RecordChangesModel EventConfigurations { get; set; }
        public RecordChangesModel EventFeeConfigurations { get; set; }
        public RecordChangesModel EventMoneyConfigurations { get; set; }
        public RecordChangesModel PayoffOverrides { get; set; }
        public RecordChangesModel Competitions { get; set; }
        public RecordChangesModel CompetitionEvents { get; set; }
        public RecordChangesModel CompetitionFlows { get; set; }
        public RecordChangesModel CompetitionEventFlows { get; set; }
        public RecordChangesModel Contractors { get; set; }
        public RecordChangesModel RodeoStockContractors { get; set; }
        public RecordChangesModel Stock { get; set; }
        public RecordChangesModel RodeoStock { get; set; }
        public RecordChangesModel EventEntries { get; set; }
        public RecordChangesModel Rides { get; set; }
        public RecordChangesModel RideAddedJudgeSets { get; set; }
        public RecordChangesModel RerideEntries { get; set; }
        public RecordChangesModel ExhibitEntries { get; set; }
        public RecordChangesModel TradeHistories { get; set; }
        public RecordChangesModel RerideHistories { get; set; }
        public RecordChangesModel ContractPersonnel { get; set; }
        public RecordChangesModel FeeAdjustmentConfigurations { get; set; }
        public RecordChangesModel RuleSets { get; set; }
        public RecordChangesModel RuleSetPayoffMasters { get; set; }
        public RecordChangesModel RuleSetPayoffPercentages { get; set; }
        public RecordChangesModel RuleSetPayoffPlaces { get; set; }
        public RecordChangesModel RuleSetEventBracketConfigurations { get; set; }
        public RecordChangesModel RuleSetGoPositionDefaults { get; set; }
        public RecordChangesModel AggregateData { get; set; }
        public RecordChangesModel Payoffs { get; set; }
        public RecordChangesModel AddedWinnings { get; set; }
    }

    /// <summary>
    /// Active-member match entries plus derived totals. Each total counts the entries whose
    /// matching flag is set.
    /// </summary>
    public class PartialDownloadActiveMembersModel
    {
        public PartialDownloadActiveMembersModel()
        {
            // Starts with an empty list so callers can Add to it at once. The public setter can
            // still replace it with another list or with null, and the getters below handle both.
            ActiveMemberEntries = new List<DownloadToLocalMatchModel<Jalranor.ScoreService.Entity.ActiveMemberData, Data.Local.Entity.Member>>();
        }

        public List<DownloadToLocalMatchModel<Jalranor.ScoreService.Entity.ActiveMemberData, Data.Local.Entity.Member>> ActiveMemberEntries { get; set; }

        /// <summary>
        /// Returns a new list holding only the entries with IsConflict set. For example, five
        /// entries with two conflicts give a two-item list. Adding to or removing from the returned
        /// list does not change ActiveMemberEntries.
        /// </summary>
        public List<DownloadToLocalMatchModel<Jalranor.ScoreService.Entity.ActiveMemberData, Data.Local.Entity.Member>> ConflictedActiveMemberEntries
        {
            get
            {
                if (this.ActiveMemberEntries != null && this.ActiveMemberEntries.Count > 0)
                {
                    // ToList copies the filtered result at the moment of the read, so later
                    // changes to ActiveMemberEntries do not show up in a list already returned.
                    return this.ActiveMemberEntries.Where(x => x.IsConflict)?.ToList() ?? new List<DownloadToLocalMatchModel<Jalranor.ScoreService.Entity.ActiveMemberData, Data.Local.Entity.Member>>();
                }
                return new List<DownloadToLocalMatchModel<Jalranor.ScoreService.Entity.ActiveMemberData, Data.Local.Entity.Member>>();
            }
        }

        /// <summary>
        /// Number of entries flagged IsNew. Each total tests only its own flag, so the four totals
        /// are computed independently of one another.
        /// </summary>
        public int TotalActiveMemberRecordsAdded
        {
            get
            {
                // The null guard is needed because the setter accepts null, and LINQ Count with a
                // predicate throws ArgumentNullException on a null source. An empty list returns 0
                // here, which is the same result Count would give.
                if (this.ActiveMemberEntries == null || this.ActiveMemberEntries.Count <= 0)
                {
                    return 0;
                }
                return this.ActiveMemberEntries.Count(x => x.IsNew);
            }
        }

        /// <summary>
        /// Same guarded pattern as the total above, counting IsUpdated.
        /// </summary>
        public int TotalActiveMemberRecordsUpdated
        {
            get
            {
                if (this.ActiveMemberEntries == null || this.ActiveMemberEntries.Count <= 0)
                {
                    return 0;
                }
                return this.ActiveMemberEntries.Count(x => x.IsUpdated);
            }
        }

        /// <summary>
        /// Same guarded pattern, counting IsDeleted.
        /// </summary>
        public int TotalActiveMemberRecordsDeleted
        {
            get
            {
                if (this.ActiveMemberEntries == null || this.ActiveMemberEntries.Count <= 0)
                {
                    return 0;
                }
                return this.ActiveMemberEntries.Count(x => x.IsDeleted);
            }
        }

        /// <summary>
        /// Counts IsConflict. It always equals the length of ConflictedActiveMemberEntries read
        /// from the same list.
        /// </summary>
        public int TotalActiveMemberRecordsConflicted
        {
            get
            {
                if (this.ActiveMemberEntries == null || this.ActiveMemberEntries.Count <= 0)
                {
                    return 0;
                }
                return this.ActiveMemberEntries.Count(x => x.IsConflict);
            }
        }
    }

    /// <summary>
    /// Contestant results have two levels. Each entry carries one ContestantMatch plus two
    /// collections, ContestantEventMatches and EventEntryMatches. The contestant totals read one
    /// flag per entry, while the event and event-entry totals add up flags across the nested
    /// collections of all entries.
    /// </summary>
    public class PartialDownloadContestantsModel
    {
        public PartialDownloadContestantsModel()
        {
            // Starts empty so callers can Add at once. Every getter below treats a null or empty
            // list as zero or no conflicts.
            ContestantEntries = new List<PartialDownloadContestantEntryModel>();
        }

        public List<PartialDownloadContestantEntryModel> ContestantEntries { get; set; }

        /// <summary>
        /// True when at least one entry's ContestantMatch has IsConflict set. It looks only at the
        /// contestant-level match; conflicts in the nested event or event-entry collections do not
        /// make it true.
        /// </summary>
        public bool HasContestantConflicts
        {
            get
            {
                bool ret = false;
                // Each entry must have a non-null ContestantMatch, or reading IsConflict throws
                // NullReferenceException.
                if (this.ContestantEntries != null && this.ContestantEntries.Count > 0)
                {
                    ret = this.ContestantEntries.Where(x => x.ContestantMatch.IsConflict).Count() > 0;
                }
                return ret;
            }
        }

        /// <summary>
        /// Returns whole entries, nested collections included, whose ContestantMatch is in
        /// conflict. The result is a new list built on each read.
        /// </summary>
        public List<PartialDownloadContestantEntryModel> ConflictedContestantEntries
        {
            get
            {
                if (this.ContestantEntries != null && this.ContestantEntries.Count > 0)
                {
                    return this.ContestantEntries.Where(x => x.ContestantMatch.IsConflict)?.ToList() ?? new List<PartialDownloadContestantEntryModel>();
                }
                return new List<PartialDownloadContestantEntryModel>();
            }
        }

        /// <summary>
        /// Adds one to a running total for each entry whose ContestantMatch is IsNew. For example,
        /// three entries flagged new, not new and new give 2.
        /// </summary>
        public int TotalContestantRecordsAdded
        {
            get
            {
                int totalRecs = 0;
                if (this.ContestantEntries != null && this.ContestantEntries.Count > 0)
                {
                    // List.ForEach runs the lambda on each entry in order, and the lambda adds to
                    // the local totalRecs captured from this getter.
                    this.ContestantEntries.ForEach(x =>
                    {
                        totalRecs += x.ContestantMatch.IsNew ? 1 : 0;
                    });
                }
                return totalRecs;
            }
        }

        /// <summary>
        /// Same accumulation as the added total, testing IsUpdated on ContestantMatch.
        /// </summary>
        public int TotalContestantRecordsUpdated
        {
            get
            {
                int totalRecs = 0;
                if (this.ContestantEntries != null && this.ContestantEntries.Count > 0)
                {
                    this.ContestantEntries.ForEach(x =>
                    {
                        totalRecs += x.ContestantMatch.IsUpdated ? 1 : 0;
                    });
                }
                return totalRecs;
            }
        }

        /// <summary>
        /// Same accumulation, testing IsDeleted on ContestantMatch.
        /// </summary>
        public int TotalContestantRecordsDeleted
        {
            get
            {
                int totalRecs = 0;
                if (this.ContestantEntries != null && this.ContestantEntries.Count > 0)
                {
                    this.ContestantEntries.ForEach(x =>
                    {
                        totalRecs += x.ContestantMatch.IsDeleted ? 1 : 0;
                    });
                }
                return totalRecs;
            }
        }

        /// <summary>
        /// Same accumulation, testing IsConflict. HasContestantConflicts is true exactly when this
        /// is above zero.
        /// </summary>
        public int TotalContestantRecordsConflicted
        {
            get
            {
                int totalRecs = 0;
                if (this.ContestantEntries != null && this.ContestantEntries.Count > 0)
                {
                    this.ContestantEntries.ForEach(x =>
                    {
                        totalRecs += x.ContestantMatch.IsConflict ? 1 : 0;
                    });
                }
                return totalRecs;
            }
        }

        /// <summary>
        /// Sums, over all entries, the number of nested contestant-event matches flagged IsNew. For
        /// example, one entry with three event matches of which two are new, plus a second entry
        /// with one new match, gives 2 + 1 = 3.
        /// </summary>
        public int TotalContestantEventRecordsAdded
        {
            get
            {
                int totalRecs = 0;
                if (this.ContestantEntries != null && this.ContestantEntries.Count > 0)
                {
                    this.ContestantEntries.ForEach(x =>
                    {
                        // Each entry's ContestantEventMatches must be non-null, because LINQ Count
                        // throws ArgumentNullException on a null source. An empty collection adds
                        // 0.
                        totalRecs += x.ContestantEventMatches.Count(y => y.IsNew);
                    });
                }
                return totalRecs;
            }
        }

        /// <summary>
        /// Same nested sum over ContestantEventMatches, counting IsUpdated.
        /// </summary>
        public int TotalContestantEventRecordsUpdated
        {
            get
            {
                int totalRecs = 0;
                if (this.ContestantEntries != null && this.ContestantEntries.Count > 0)
                {
                    this.ContestantEntries.ForEach(x =>
                    {
                        totalRecs += x.ContestantEventMatches.Count(y => y.IsUpdated);
                    });
                }
                return totalRecs;
            }
        }

        /// <summary>
        /// Same nested sum, counting IsDeleted.
        /// </summary>
        public int TotalContestantEventRecordsDeleted
        {
            get
            {
                int totalRecs = 0;
                if (this.ContestantEntries != null && this.ContestantEntries.Count > 0)
                {
                    this.ContestantEntries.ForEach(x =>
                    {
                        totalRecs += x.ContestantEventMatches.Count(y => y.IsDeleted);
                    });
                }
                return totalRecs;
            }
        }

        /// <summary>
        /// Same nested sum, counting IsConflict. It is independent of the contestant-level conflict
        /// count, so it can be above zero while HasContestantConflicts is false.
        /// </summary>
        public int TotalContestantEventRecordsConflicted
        {
            get
            {
                int totalRecs = 0;
                if (this.ContestantEntries != null && this.ContestantEntries.Count > 0)
                {
                    this.ContestantEntries.ForEach(x =>
                    {
                        totalRecs += x.ContestantEventMatches.Count(y => y.IsConflict);
                    });
                }
                return totalRecs;
            }
        }

        /// <summary>
        /// Sums IsNew flags across each entry's EventEntryMatches. For example, entries holding two
        /// and zero new event-entry matches give 2.
        /// </summary>
        public int TotalEventEntryRecordsAdded
        {
            get
            {
                int totalRecs = 0;
                if (this.ContestantEntries != null && this.ContestantEntries.Count > 0)
                {
                    this.ContestantEntries.ForEach(x =>
                    {
                        // Each entry's EventEntryMatches must be non-null, for the same reason as
                        // the contestant-event collections above.
                        totalRecs += x.EventEntryMatches.Count(y => y.IsNew);
                    });
                }
                return totalRecs;
            }
        }

        /// <summary>
        /// Same nested sum over EventEntryMatches, counting IsUpdated.
        /// </summary>
        public int TotalEventEntryRecordsUpdated
        {
            get
            {
                int totalRecs = 0;
                if (this.ContestantEntries != null && this.ContestantEntries.Count > 0)
                {
                    this.ContestantEntries.ForEach(x =>
                    {
                        totalRecs += x.EventEntryMatches.Count(y => y.IsUpdated);
                    });
                }
                return totalRecs;
            }
        }

        /// <summary>
        /// Same nested sum, counting IsDeleted.
        /// </summary>
        public int TotalEventEntryRecordsDeleted
        {
            get
            {
                int totalRecs = 0;
                if (this.ContestantEntries != null && this.ContestantEntries.Count > 0)
                {
                    this.ContestantEntries.ForEach(x =>
                    {
                        totalRecs += x.EventEntryMatches.Count(y => y.IsDeleted);
                    });
                }
                return totalRecs;
            }
        }

        /// <summary>
        /// Same nested sum, counting IsConflict.
        /// </summary>
        public int TotalEventEntryRecordsConflicted
        {
            get
            {
                int totalRecs = 0;
                if (this.ContestantEntries != null && this.ContestantEntries.Count > 0)
                {
                    this.ContestantEntries.ForEach(x =>
                    {
                        totalRecs += x.EventEntryMatches.Count(y => y.IsConflict);
                    });
                }
                return totalRecs;
            }
        }
    }

    /// <summary>
    /// Contract-personnel match entries, following the same single-level pattern as the
    /// active-member model: one flat list with guarded per-flag counts.
    /// </summary>
    public class PartialDownloadContractPersonnelModel
    {
        public PartialDownloadContractPersonnelModel()
        {
            // Starts empty; the guards below also handle a list later set to null.
            ContractPersonnelEntries = new List<DownloadToLocalMatchModel<Jalranor.ScoreService.Entity.ContractPersonnel, Data.Local.Entity.ContractPersonnel>>();
        }

        public List<DownloadToLocalMatchModel<Jalranor.ScoreService.Entity.ContractPersonnel, Data.Local.Entity.ContractPersonnel>> ContractPersonnelEntries { get; set; }

        /// <summary>
        /// Despite its name, this returns the contract-personnel entries flagged IsConflict, as a
        /// new list built on each read.
        /// </summary>
        public List<DownloadToLocalMatchModel<Jalranor.ScoreService.Entity.ContractPersonnel, Data.Local.Entity.ContractPersonnel>> ConflictedActiveMemberEntries
        {
            get
            {
                if (this.ContractPersonnelEntries != null && this.ContractPersonnelEntries.Count > 0)
                {
                    return this.ContractPersonnelEntries.Where(x => x.IsConflict)?.ToList() ?? new List<DownloadToLocalMatchModel<Jalranor.ScoreService.Entity.ContractPersonnel, Data.Local.Entity.ContractPersonnel>>();
                }
                return new List<DownloadToLocalMatchModel<Jalranor.ScoreService.Entity.ContractPersonnel, Data.Local.Entity.ContractPersonnel>>();
            }
        }

        /// <summary>
        /// Number of entries flagged IsNew. It returns 0 for a null or empty list before LINQ Count
        /// is called.
        /// </summary>
        public int TotalContractPersonnelRecordsAdded
        {
            get
            {
                // Same guard as in the active-member model. Without it, a null list assigned
                // through the setter would make Count throw.
                if (this.ContractPersonnelEntries == null || this.ContractPersonnelEntries.Count <= 0)
                {
                    return 0;
                }
                return this.ContractPersonnelEntries.Count(x => x.IsNew);
            }
        }

        /// <summary>
        /// Counts IsUpdated with the same guard.
        /// </summary>
        public int TotalContractPersonnelRecordsUpdated
        {
            get
            {
                if (this.ContractPersonnelEntries == null || this.ContractPersonnelEntries.Count <= 0)
                {
                    return 0;
                }
                return this.ContractPersonnelEntries.Count(x => x.IsUpdated);
            }
        }

        /// <summary>
        /// Counts IsDeleted with the same guard.
        /// </summary>
        public int TotalContractPersonnelRecordsDeleted
        {
            get
            {
                if (this.ContractPersonnelEntries == null || this.ContractPersonnelEntries.Count <= 0)
                {
                    return 0;
                }
                return this.ContractPersonnelEntries.Count(x => x.IsDeleted);
            }
        }

        /// <summary>
        /// Counts IsConflict. It matches the length of ConflictedActiveMemberEntries read from the
        /// same list.
        /// </summary>
        public int TotalContractPersonnelRecordsConflicted
        {
            get
            {
                if (this.ContractPersonnelEntries == null || this.ContractPersonnelEntries.Count <= 0)
                {
                    return 0;
                }
                return this.ContractPersonnelEntries.Count(x => x.IsConflict);
            }
        }
    }
}
