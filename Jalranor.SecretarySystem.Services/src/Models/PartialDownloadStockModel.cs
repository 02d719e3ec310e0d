/*
 * Collects the match results of a partial stock download and derives conflict flags, conflicted
 * subsets and per-kind record totals from them. The three lists hold contractor matches, rodeo
 * stock contractor matches and stock entries, where each stock entry carries a stock match, a
 * rodeo stock match and lists of event, re-ride and exhibit entry matches. Every derived property
 * is recomputed from the current lists on each read and nothing is cached, so a read reflects
 * whatever the lists hold at that moment. A null or empty list yields false, an empty list or
 * zero.
 */
using System.Collections.Generic;
using System.Linq;
using Jalranor.ScoreService.Entity;

namespace Jalranor.SecretarySystem.Services.Models
{
    /// <summary>
    /// Plain data holder: callers fill the lists and then read the computed properties, and the
    /// setters allow whole lists to be swapped or set to null.
    /// </summary>
    public class PartialDownloadStockModel
    {
        /// <summary>
        /// Starts every list empty so the derived properties can be read before any matches are
        /// added.
        /// </summary>
        public PartialDownloadStockModel()
        {
            ContractorEntries = new List<DownloadToLocalMatchModel<Contractor, Data.Local.Entity.Contractor>>();
            RodeoStockContractorEntries = new List<DownloadToLocalMatchModel<RodeoStockContractor, Data.Local.Entity.RodeoStockContractor>>();
            StockEntries = new List<PartialDownloadStockEntryModel>();
        }

        public List<DownloadToLocalMatchModel<Contractor, Data.Local.Entity.Contractor>> ContractorEntries { get; set; }
        public List<DownloadToLocalMatchModel<RodeoStockContractor, Data.Local.Entity.RodeoStockContractor>> RodeoStockContractorEntries { get; set; }
        public List<PartialDownloadStockEntryModel> StockEntries { get; set; }

        /// <summary>
        /// True when at least one contractor match is flagged IsConflict; only ContractorEntries is
        /// examined, so RodeoStockContractorEntries has no bearing on the result.
        /// </summary>
        public bool HasContractorConflicts
        {
            get
            {
                var hasConflict = false;
                if (ContractorEntries != null && ContractorEntries.Count > 0)
                {
                    hasConflict = ContractorEntries.Count(x => x.IsConflict) > 0;
                }
                return hasConflict;
            }
        }
        /// <summary>
        /// True when any stock entry's StockMatch is a conflict; the rodeo stock match and the
        /// event, re-ride and exhibit matches inside each entry are not inspected. Each entry must
        /// have StockMatch set, since it is dereferenced without a check.
        /// </summary>
        public bool HasStockConflicts
        {
            get
            {
                var hasConflict = false;
                if (StockEntries != null && StockEntries.Count > 0)
                {
                    hasConflict = StockEntries.Count(x => x.StockMatch.IsConflict) > 0;
                }
                return hasConflict;
            }
        }

        /// <summary>
        /// Builds a new list of the conflicted contractor matches on each read, so adding to or
        /// removing from the result does not change ContractorEntries; a null or empty source gives
        /// a fresh empty list.
        /// </summary>
        public List<DownloadToLocalMatchModel<Contractor, Data.Local.Entity.Contractor>> ConflictedContractorEntries
        {
            get
            {
                if (ContractorEntries != null && ContractorEntries.Count > 0)
                {
                    return ContractorEntries.Where(x => x.IsConflict).ToList() ?? new List<DownloadToLocalMatchModel<Contractor, Data.Local.Entity.Contractor>>();
                }
                return new List<DownloadToLocalMatchModel<Contractor, Data.Local.Entity.Contractor>>();
            }
        }
        /// <summary>
        /// Filters stock entries on StockMatch.IsConflict alone and, like
        /// ConflictedContractorEntries, returns a new list, empty when StockEntries is null or
        /// empty.
        /// </summary>
        public List<PartialDownloadStockEntryModel> ConflictedStockEntries
        {
            get
            {
                if (StockEntries != null && StockEntries.Count > 0)
                {
                    return StockEntries.Where(x => x.StockMatch.IsConflict).ToList() ?? new List<PartialDownloadStockEntryModel>();
                }
                return new List<PartialDownloadStockEntryModel>();
            }
        }




        /// <summary>
        /// Each stock entry adds at most one, from its StockMatch.IsNew flag; for three entries
        /// flagged new, not new and new the total is 2. The updated and deleted totals below follow
        /// the same pattern with their own flags.
        /// </summary>
        public int TotalStockRecordsAdded
        {
            get
            {
                var totalRecs = 0;
                if (StockEntries != null && StockEntries.Count > 0)
                {
                    StockEntries.ForEach(x =>
                        {
                            totalRecs += x.StockMatch.IsNew ? 1 : 0;
                        });
                }
                return totalRecs;
            }
        }
        public int TotalStockRecordsUpdated
        {
            get
            {
                var totalRecs = 0;
                if (StockEntries != null && StockEntries.Count > 0)
                {
                    StockEntries.ForEach(x =>
                    {
                        totalRecs += x.StockMatch.IsUpdated ? 1 : 0;
                    });
                }
                return totalRecs;
            }
        }
        public int TotalStockRecordsDeleted
        {
            get
            {
                var totalRecs = 0;
                if (StockEntries != null && StockEntries.Count > 0)
                {
                    StockEntries.ForEach(x =>
                    {
                        totalRecs += x.StockMatch.IsDeleted ? 1 : 0;
                    });
                }
                return totalRecs;
            }
        }
        /// <summary>
        /// Same one-per-entry count as the stock totals but read from RodeoStockMatch, so every
        /// entry must have RodeoStockMatch set; these totals can differ from the stock totals
        /// because each entry holds two separately flagged matches.
        /// </summary>
        public int TotalRodeoStockRecordsAdded
        {
            get
            {
                var totalRecs = 0;
                if (StockEntries != null && StockEntries.Count > 0)
                {
                    StockEntries.ForEach(x =>
                    {
                        totalRecs += x.RodeoStockMatch.IsNew ? 1 : 0;
                    });
                }
                return totalRecs;
            }
        }
        public int TotalRodeoStockRecordsUpdated
        {
            get
            {
                var totalRecs = 0;
                if (StockEntries != null && StockEntries.Count > 0)
                {
                    StockEntries.ForEach(x =>
                    {
                        totalRecs += x.RodeoStockMatch.IsUpdated ? 1 : 0;
                    });
                }
                return totalRecs;
            }
        }
        public int TotalRodeoStockRecordsDeleted
        {
            get
            {
                var totalRecs = 0;
                if (StockEntries != null && StockEntries.Count > 0)
                {
                    StockEntries.ForEach(x =>
                    {
                        totalRecs += x.RodeoStockMatch.IsDeleted ? 1 : 0;
                    });
                }
                return totalRecs;
            }
        }





        //Event Entries
        public int TotalEventEntryRecordsAdded
        {
            // Unlike the stock totals, one entry can add several here, because the IsNew matches
            // in each entry's EventEntryMatches list are summed; entries with two and one new
            // event matches give 3. EventEntryMatches must be non-null on every entry.
            get
            {
                var totalRecs = 0;
                if (StockEntries != null && StockEntries.Count > 0)
                {
                    StockEntries.ForEach(x =>
                    {
                        totalRecs += x.EventEntryMatches.Count(y => y.IsNew);
                    });
                }
                return totalRecs;
            }
        }
        /// <summary>
        /// Sums the IsUpdated event entry matches across all stock entries in the same way.
        /// </summary>
        public int TotalEventEntryRecordsUpdated
        {
            get
            {
                var totalRecs = 0;
                if (StockEntries != null && StockEntries.Count > 0)
                {
                    StockEntries.ForEach(x =>
                    {
                        totalRecs += x.EventEntryMatches.Count(y => y.IsUpdated);
                    });
                }
                return totalRecs;
            }
        }
        public int TotalEventEntryRecordsDeleted
        {
            get
            {
                var totalRecs = 0;
                if (StockEntries != null && StockEntries.Count > 0)
                {
                    StockEntries.ForEach(x =>
                    {
                        totalRecs += x.EventEntryMatches.Count(y => y.IsDeleted);
                    });
                }
                return totalRecs;
            }
        }




        //Re-ride Entries
        public int TotalRerideEntryRecordsAdded
        {
            // Re-ride totals repeat the event-entry summing over RerideEntryMatches, which must be
            // non-null on every stock entry; an entry with no re-ride matches adds 0.
            get
            {
                var totalRecs = 0;
                if (StockEntries != null && StockEntries.Count > 0)
                {
                    StockEntries.ForEach(x =>
                    {
                        totalRecs += x.RerideEntryMatches.Count(y => y.IsNew);
                    });
                }
                return totalRecs;
            }
        }
        public int TotalRerideEntryRecordsUpdated
        {
            get
            {
                var totalRecs = 0;
                if (StockEntries != null && StockEntries.Count > 0)
                {
                    StockEntries.ForEach(x =>
                    {
                        totalRecs += x.RerideEntryMatches.Count(y => y.IsUpdated);
                    });
                }
                return totalRecs;
            }
        }
        public int TotalRerideEntryRecordsDeleted
        {
            get
            {
                var totalRecs = 0;
                if (StockEntries != null && StockEntries.Count > 0)
                {
                    StockEntries.ForEach(x =>
                    {
                        totalRecs += x.RerideEntryMatches.Count(y => y.IsDeleted);
                    });
                }
                return totalRecs;
            }
        }




        //Exhibit Entries
        public int TotalExhibitEntryRecordsAdded
        {
            // Exhibit totals sum over ExhibitEntryMatches in the same way, so an entry with four
            // exhibit matches of which one is new adds 1 to this total.
            get
            {
                var totalRecs = 0;
                if (StockEntries != null && StockEntries.Count > 0)
                {
                    StockEntries.ForEach(x =>
                    {
                        totalRecs += x.ExhibitEntryMatches.Count(y => y.IsNew);
                    });
                }
                return totalRecs;
            }
        }
        public int TotalExhibitEntryRecordsUpdated
        {
            get
            {
                var totalRecs = 0;
                if (StockEntries != null && StockEntries.Count > 0)
                {
                    StockEntries.ForEach(x =>
                    {
                        totalRecs += x.ExhibitEntryMatches.Count(y => y.IsUpdated);
                    });
                }
                return totalRecs;
            }
        }
        /// <summary>
        /// Counts IsDeleted exhibit matches; this and the other totals only read the flags and
        /// never alter the entries.
        /// </summary>
        public int TotalExhibitEntryRecordsDeleted
        {
            get
            {
                var totalRecs = 0;
                if (StockEntries != null && StockEntries.Count > 0)
                {
                    StockEntries.ForEach(x =>
                    {
                        totalRecs += x.ExhibitEntryMatches.Count(y => y.IsDeleted);
                    });
                }
                return totalRecs;
            }
        }


    }
}
