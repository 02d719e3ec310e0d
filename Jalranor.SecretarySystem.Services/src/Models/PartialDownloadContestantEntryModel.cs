/*
 * Summarises the result of matching one contestant's downloaded records against local records. It
 * holds one member match and lists of contestant-event, event-entry and ride matches, each pairing
 * a downloaded entity with its local counterpart. Read-only totals count the matches in each list
 * by flag, and ConflictDescriptions gathers the conflict text from all four sources into a single
 * list. Every total and the description list is recomputed on each read from whatever the lists
 * hold at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalranor.ScoreService.Entity;
using Jalranor.Common.Util;

namespace Jalranor.SecretarySystem.Services.Models
{
    public class PartialDownloadContestantEntryModel
    {
        /// <summary>
        /// Starts every list empty and the member match as a fresh model, so all totals read 0 and
        /// no descriptions appear until matches are added.
        /// </summary>
        public PartialDownloadContestantEntryModel()
        {
            ContestantMatch = new DownloadToLocalMatchModel<Member, SecretarySystem.Data.Local.Entity.Member>();
            ContestantEventMatches = new List<DownloadToLocalMatchModel<ContestantEvent, SecretarySystem.Data.Local.Entity.ContestantEvent>>();
            EventEntryMatches = new List<DownloadToLocalMatchModel<EventEntry, SecretarySystem.Data.Local.Entity.EventEntry>>();
            RideMatches = new List<DownloadToLocalMatchModel<RideResult, SecretarySystem.Data.Local.Entity.RideResult>>();
        }

        /// <summary>
        /// The settable properties may be replaced with null; every getter below checks for null
        /// before reading them.
        /// </summary>
        public DownloadToLocalMatchModel<Member, SecretarySystem.Data.Local.Entity.Member> ContestantMatch { set; get; }
        public List<DownloadToLocalMatchModel<ContestantEvent, SecretarySystem.Data.Local.Entity.ContestantEvent>> ContestantEventMatches { set; get; }
        public List<DownloadToLocalMatchModel<EventEntry, SecretarySystem.Data.Local.Entity.EventEntry>> EventEntryMatches { set; get; }
        public List<DownloadToLocalMatchModel<RideResult, SecretarySystem.Data.Local.Entity.RideResult>> RideMatches { set; get; }


        /// <summary>
        /// Returns 0 when the list is null or empty, otherwise the number of matches flagged IsNew;
        /// for example, three contestant-event matches with two new ones give 2.
        /// </summary>
        public int TotalContestantEventRecordsAdded
        {
            get
            {
                if (ContestantEventMatches == null || ContestantEventMatches.Count <= 0) return 0;
                return ContestantEventMatches.Count(x => x.IsNew);
            }
        }

        /// <summary>
        /// Counts each flag on its own, so one match with several flags set would be counted in
        /// each matching total.
        /// </summary>
        public int TotalContestantEventRecordsUpdated
        {
            get
            {
                if (ContestantEventMatches == null || ContestantEventMatches.Count <= 0) return 0;
                return ContestantEventMatches.Count(x => x.IsUpdated);
            }
        }

        public int TotalContestantEventRecordsDeleted
        {
            get
            {
                if (ContestantEventMatches == null || ContestantEventMatches.Count <= 0) return 0;
                return ContestantEventMatches.Count(x => x.IsDeleted);
            }
        }

        public int TotalContestantEventRecordsConflicted
        {
            get
            {
                if (ContestantEventMatches == null || ContestantEventMatches.Count <= 0) return 0;
                return ContestantEventMatches.Count(x => x.IsConflict);
            }
        }

        /// <summary>
        /// Follows the same null and empty guard and per-flag counting as the contestant-event
        /// totals, applied to EventEntryMatches.
        /// </summary>
        public int TotalEventEntryRecordsAdded
        {
            get
            {
                if (EventEntryMatches == null || EventEntryMatches.Count <= 0) return 0;
                return EventEntryMatches.Count(x => x.IsNew);
            }
        }

        public int TotalEventEntryRecordsUpdated
        {
            get
            {
                if (EventEntryMatches == null || EventEntryMatches.Count <= 0) return 0;
                return EventEntryMatches.Count(x => x.IsUpdated);
            }
        }

        public int TotalEventEntryRecordsDeleted
        {
            get
            {
                if (EventEntryMatches == null || EventEntryMatches.Count <= 0) return 0;
                return EventEntryMatches.Count(x => x.IsDeleted);
            }
        }

        public int TotalEventEntryRecordsConflicted
        {
            get
            {
                if (EventEntryMatches == null || EventEntryMatches.Count <= 0) return 0;
                return EventEntryMatches.Count(x => x.IsConflict);
            }
        }

        /// <summary>
        /// Follows the same guard and counting again, applied to RideMatches.
        /// </summary>
        public int TotalRideRecordsAdded
        {
            get
            {
                if (RideMatches == null || RideMatches.Count <= 0) return 0;
                return RideMatches.Count(x => x.IsNew);
            }
        }

        public int TotalRideRecordsUpdated
        {
            get
            {
                if (RideMatches == null || RideMatches.Count <= 0) return 0;
                return RideMatches.Count(x => x.IsUpdated);
            }
        }

        public int TotalRideRecordsDeleted
        {
            get
            {
                if (RideMatches == null || RideMatches.Count <= 0) return 0;
                return RideMatches.Count(x => x.IsDeleted);
            }
        }

        public int TotalRideRecordsConflicted
        {
            get
            {
                if (RideMatches == null || RideMatches.Count <= 0) return 0;
                return RideMatches.Count(x => x.IsConflict);
            }
        }

        /// <summary>
        /// Builds a new list on every read, so adding to the returned list does not change the
        /// model.
        /// </summary>
        public List<string> ConflictDescriptions 
        { 
            get
            {                
                var reVal = new List<string>();
                // Adds the member match's description first and as it stands, without trimming or
                // an empty check, so this entry can be blank.
                if (ContestantMatch != null && ContestantMatch.IsConflict)
                {
                    reVal.Add(ContestantMatch.ConflictDescription);
                }

                if (ContestantEventMatches != null)
                {
                    // Keeps only the matches flagged IsConflict, so descriptions on
                    // non-conflicting matches are ignored.
                    var items = ContestantEventMatches.Where(x => x.IsConflict).ToList();
                    if (items != null && items.Count > 0)
                    {
                        // Passes each description through SafeTrim and then drops any that are
                        // null or empty, so a conflict with a blank description adds nothing.
                        reVal.AddRange(items.Select(x => x.ConflictDescription.SafeTrim()).Where(x => !string.IsNullOrEmpty(x)).ToList() ?? new List<string>());
                    }
                }

                if (EventEntryMatches != null)
                {
                    var items = EventEntryMatches.Where(x => x.IsConflict).ToList();
                    if (items != null && items.Count > 0)
                    {
                        // Event-entry descriptions follow the contestant-event ones, keeping the
                        // order member, contestant events, event entries, rides.
                        reVal.AddRange(items.Select(x => x.ConflictDescription.SafeTrim()).Where(x => !string.IsNullOrEmpty(x)).ToList() ?? new List<string>());
                    }
                }

                if (RideMatches != null)
                {
                    var items = RideMatches.Where(x => x.IsConflict).ToList();
                    if (items != null && items.Count > 0)
                    {
                        reVal.AddRange(items.Select(x => x.ConflictDescription.SafeTrim()).Where(x => !string.IsNullOrEmpty(x)).ToList() ?? new List<string>());
                    }
                }

                // An empty list, never null, is returned when nothing is in conflict; for example,
                // one conflicting ride with description " late " yields a single entry after
                // trimming.
                return reVal;
            }
        }
    }
}
