/*
 * Holds the results of matching downloaded fee, money and fee-adjustment configuration records
 * against their local counterparts, one match list per record kind. Each kind has four read-only
 * counts that tally how many of its matches carry the new, updated, deleted or conflict flag. The
 * counts are worked out from the lists each time they are read, so they always reflect the current
 * list contents.
 */
using System.Collections.Generic;
using System.Linq;

using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.ScoreService.Entity;

namespace Jalranor.SecretarySystem.Services.Models
{
    /// <summary>
    /// Groups the fee-related parts of a partial download. The outcome of each record is set on its
    /// match entry, and this class only counts those outcomes.
    /// </summary>
    public class PartialDownloadFeesModel
    {
        /// <summary>
        /// All three lists start empty rather than null, so callers can add matches straight away
        /// and every count reads 0 before anything is added.
        /// </summary>
        public PartialDownloadFeesModel()
        {
            // Each entry pairs a downloaded event fee configuration with a local one of the same
            // name from the other namespace.
            this.EventFeeConfigurationMatches = new List<DownloadToLocalMatchModel<Jalranor.ScoreService.Entity.EventFeeConfiguration, Jalranor.SecretarySystem.Data.Local.Entity.EventFeeConfiguration>>();
            this.EventMoneyConfigurationMatches = new List<DownloadToLocalMatchModel<Jalranor.ScoreService.Entity.EventMoneyConfiguration, Jalranor.SecretarySystem.Data.Local.Entity.EventMoneyConfiguration>>();
            this.FeeAdjustmentConfigurationMatches = new List<DownloadToLocalMatchModel<Jalranor.ScoreService.Entity.FeeAdjustmentConfiguration, Jalranor.SecretarySystem.Data.Local.Entity.FeeAdjustmentConfiguration>>();
        }

        /// <summary>
        /// The setter is public, so this list can be replaced or set to null; the computed counts
        /// below guard against null.
        /// </summary>
        public List<DownloadToLocalMatchModel<Jalranor.ScoreService.Entity.EventFeeConfiguration, Jalranor.SecretarySystem.Data.Local.Entity.EventFeeConfiguration>> EventFeeConfigurationMatches { get; set; }

        /// <summary>
        /// Downloaded and local event money configurations, matched the same way as the fee list
        /// above.
        /// </summary>
        public List<DownloadToLocalMatchModel<Jalranor.ScoreService.Entity.EventMoneyConfiguration, Jalranor.SecretarySystem.Data.Local.Entity.EventMoneyConfiguration>> EventMoneyConfigurationMatches { get; set; }

        /// <summary>
        /// Downloaded and local fee adjustment configurations, matched the same way as the fee list
        /// above.
        /// </summary>
        public List<DownloadToLocalMatchModel<Jalranor.ScoreService.Entity.FeeAdjustmentConfiguration, Jalranor.SecretarySystem.Data.Local.Entity.FeeAdjustmentConfiguration>> FeeAdjustmentConfigurationMatches { get; set; }


        #region Computed Properties

        /// <summary>
        /// Counts the matches whose IsNew flag is set. The flags are separate booleans and each
        /// count checks only its own flag. For example, three matches where two are new and one is
        /// both updated and conflicted give Added 2, Updated 1 and Conflicted 1, a total of 4 from
        /// 3 entries.
        /// </summary>
        public int TotalEventFeeConfigurationRecordsAdded
        {
            get
            {
                // A null list returns 0 instead of throwing. An empty list also returns 0, which
                // Count would give anyway.
                if (this.EventFeeConfigurationMatches != null && this.EventFeeConfigurationMatches.Count > 0)
                {
                    return this.EventFeeConfigurationMatches.Count(x => x.IsNew);
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Counts the fee matches with IsUpdated set, regardless of their other flags.
        /// </summary>
        public int TotalEventFeeConfigurationRecordsUpdated
        {
            get
            {
                if (this.EventFeeConfigurationMatches != null && this.EventFeeConfigurationMatches.Count > 0)
                {
                    return this.EventFeeConfigurationMatches.Count(x => x.IsUpdated);
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Counts the fee matches with IsDeleted set. The list stays the same size, because
        /// deleting only sets the flag.
        /// </summary>
        public int TotalEventFeeConfigurationRecordsDeleted
        {
            get
            {
                if (this.EventFeeConfigurationMatches != null && this.EventFeeConfigurationMatches.Count > 0)
                {
                    return this.EventFeeConfigurationMatches.Count(x => x.IsDeleted);
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Counts the fee matches with IsConflict set. The reason for each conflict is in that
        /// match's ConflictDescription.
        /// </summary>
        public int TotalEventFeeConfigurationRecordsConflicted
        {
            get
            {
                if (this.EventFeeConfigurationMatches != null && this.EventFeeConfigurationMatches.Count > 0)
                {
                    return this.EventFeeConfigurationMatches.Count(x => x.IsConflict);
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Counts the new entries in the money configuration list, with the same null and empty
        /// handling as the fee counts.
        /// </summary>
        public int TotalEventMoneyConfigurationRecordsAdded
        {
            get
            {
                if (this.EventMoneyConfigurationMatches != null && this.EventMoneyConfigurationMatches.Count > 0)
                {
                    return this.EventMoneyConfigurationMatches.Count(x => x.IsNew);
                }
                else
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// Counts the money matches that have IsUpdated set.
        /// </summary>
        public int TotalEventMoneyConfigurationRecordsUpdated
        {
            get
            {
                if (this.EventMoneyConfigurationMatches != null && this.EventMoneyConfigurationMatches.Count > 0)
                {
                    return this.EventMoneyConfigurationMatches.Count(x => x.IsUpdated);
                }
                else
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// Counts the money matches that have IsDeleted set.
        /// </summary>
        public int TotalEventMoneyConfigurationRecordsDeleted
        {
            get
            {
                if (this.EventMoneyConfigurationMatches != null && this.EventMoneyConfigurationMatches.Count > 0)
                {
                    return this.EventMoneyConfigurationMatches.Count(x => x.IsDeleted);
                }
                else
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// Counts the money matches that have IsConflict set.
        /// </summary>
        public int TotalEventMoneyConfigurationRecordsConflicted
        {
            get
            {
                if (this.EventMoneyConfigurationMatches != null && this.EventMoneyConfigurationMatches.Count > 0)
                {
                    return this.EventMoneyConfigurationMatches.Count(x => x.IsConflict);
                }
                else
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// Counts the new entries in the fee adjustment list. Its name includes "Event", unlike the
        /// other three fee adjustment counts.
        /// </summary>
        public int TotalFeeAdjustmentConfigurationEventRecordsAdded
        {
            get
            {
                if (this.FeeAdjustmentConfigurationMatches != null && this.FeeAdjustmentConfigurationMatches.Count > 0)
                {
                    return this.FeeAdjustmentConfigurationMatches.Count(x => x.IsNew);
                }
                else
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// Counts the fee adjustment matches that have IsUpdated set.
        /// </summary>
        public int TotalFeeAdjustmentConfigurationRecordsUpdated
        {
            get
            {
                if (this.FeeAdjustmentConfigurationMatches != null && this.FeeAdjustmentConfigurationMatches.Count > 0)
                {
                    return this.FeeAdjustmentConfigurationMatches.Count(x => x.IsUpdated);
                }
                else
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// Counts the fee adjustment matches that have IsDeleted set.
        /// </summary>
        public int TotalFeeAdjustmentConfigurationRecordsDeleted
        {
            get
            {
                if (this.FeeAdjustmentConfigurationMatches != null && this.FeeAdjustmentConfigurationMatches.Count > 0)
                {
                    return this.FeeAdjustmentConfigurationMatches.Count(x => x.IsDeleted);
                }
                else
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// Counts the fee adjustment matches that have IsConflict set.
        /// </summary>
        public int TotalFeeAdjustmentConfigurationRecordsConflicted
        {
            get
            {
                if (this.FeeAdjustmentConfigurationMatches != null && this.FeeAdjustmentConfigurationMatches.Count > 0)
                {
                    return this.FeeAdjustmentConfigurationMatches.Count(x => x.IsConflict);
                }
                else
                {
                    return 0;
                }
            }
        }
        #endregion


    }
}
