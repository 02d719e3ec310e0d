/*
 * Pairs records downloaded from the score service with their local counterparts, one list per
 * entity kind, and reports for each kind how many pairings are new, updated, deleted or in
 * conflict. The constructor gives all six lists an empty instance. Each total reads only its own
 * list and counts the matches whose flag equals true, recomputing on every read, so it reflects
 * the list at the moment of the call; no totals are stored. The four flags are tested
 * independently, so one list's four totals need not add up to its length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Entity;

using ScoreSvcEntity = Jalranor.ScoreService.Entity;

namespace Jalranor.SecretarySystem.Services.Models
{
    public class PartialDownloadRodeoConfigurationModel
    {
        /// <summary>
        /// Starting every list empty rather than null lets callers Add straight away. The setters
        /// are public, though, so a caller can still assign null, which every total below treats as
        /// zero.
        /// </summary>
        public PartialDownloadRodeoConfigurationModel()
        {
            // In each match model the first type argument is the score-service entity, reached
            // through the ScoreSvcEntity alias, and the second is the local entity. Here both
            // types are named RuleSetEventBracketConfiguration.
            RuleSetEventBracketConfigurationMatches = new List<DownloadToLocalMatchModel<ScoreSvcEntity.RuleSetEventBracketConfiguration, Jalranor.SecretarySystem.Data.Local.Entity.RuleSetEventBracketConfiguration>>();
            RuleSetGoPositionDefaultMatches = new List<DownloadToLocalMatchModel<ScoreSvcEntity.RuleSetGoPositionDefault, Jalranor.SecretarySystem.Data.Local.Entity.RuleSetGoPositionDefault>>();
            CompetitionMatches = new List<DownloadToLocalMatchModel<ScoreSvcEntity.Competition, Jalranor.SecretarySystem.Data.Local.Entity.Competition>>();
            CompetitionEventMatches = new List<DownloadToLocalMatchModel<ScoreSvcEntity.CompetitionEvent, Jalranor.SecretarySystem.Data.Local.Entity.CompetitionEvent>>();
            // The service type RodeoEventConfig is paired with the local type EventConfiguration,
            // so the two sides of this list carry different names.
            EventConfigurationMatches = new List<DownloadToLocalMatchModel<ScoreSvcEntity.RodeoEventConfig, Jalranor.SecretarySystem.Data.Local.Entity.EventConfiguration>>();
            // The CompetitionFlow pairings are held under the name CompetitionEventFlowMatches,
            // and their totals below use that name too.
            CompetitionEventFlowMatches = new List<DownloadToLocalMatchModel<ScoreSvcEntity.CompetitionFlow, Jalranor.SecretarySystem.Data.Local.Entity.CompetitionFlow>>();
        }

        /// <summary>
        /// Replacing a list through its setter drops any matches already collected in the old list,
        /// and the totals then read only the new one.
        /// </summary>
        public List<DownloadToLocalMatchModel<ScoreSvcEntity.RuleSetEventBracketConfiguration, Jalranor.SecretarySystem.Data.Local.Entity.RuleSetEventBracketConfiguration>> RuleSetEventBracketConfigurationMatches { get; set; }
        public List<DownloadToLocalMatchModel<ScoreSvcEntity.RuleSetGoPositionDefault, Jalranor.SecretarySystem.Data.Local.Entity.RuleSetGoPositionDefault>> RuleSetGoPositionDefaultMatches { get; set; }
        public List<DownloadToLocalMatchModel<ScoreSvcEntity.Competition, Jalranor.SecretarySystem.Data.Local.Entity.Competition>> CompetitionMatches { get; set; }
        public List<DownloadToLocalMatchModel<ScoreSvcEntity.CompetitionEvent, Jalranor.SecretarySystem.Data.Local.Entity.CompetitionEvent>> CompetitionEventMatches { get; set; }
        /// <summary>
        /// TotalEventConfiguration totals read this list of RodeoEventConfig to EventConfiguration
        /// pairings.
        /// </summary>
        public List<DownloadToLocalMatchModel<ScoreSvcEntity.RodeoEventConfig, Jalranor.SecretarySystem.Data.Local.Entity.EventConfiguration>> EventConfigurationMatches { get; set; }
        public List<DownloadToLocalMatchModel<ScoreSvcEntity.CompetitionFlow, Jalranor.SecretarySystem.Data.Local.Entity.CompetitionFlow>> CompetitionEventFlowMatches { get; set; }

        /// <summary>
        /// Worked example of the shared pattern: three matches, two with IsNew true and one with
        /// IsUpdated true, give Added 2, Updated 1, Deleted 0 and Conflicted 0.
        /// </summary>
        public int TotalRuleSetEventBracketConfigurationRecordsAdded
        {
            get
            {
                // The null test keeps LINQ Count from throwing ArgumentNullException on a null
                // source. An empty list would give 0 through Count anyway, so the empty test only
                // returns early.
                if (RuleSetEventBracketConfigurationMatches == null || RuleSetEventBracketConfigurationMatches.Count <= 0)
                    return 0;

                // Count walks the whole list with the predicate on each read, so the cost grows
                // with the number of matches.
                return RuleSetEventBracketConfigurationMatches.Count(x => x.IsNew == true);
            }
        }

        /// <summary>
        /// Counts bracket-configuration matches whose IsUpdated is true, using the same null and
        /// empty guard as the added total.
        /// </summary>
        public int TotalRuleSetEventBracketConfigurationRecordsUpdated
        {
            get
            {
                if (RuleSetEventBracketConfigurationMatches == null || RuleSetEventBracketConfigurationMatches.Count <= 0)
                    return 0;

                return RuleSetEventBracketConfigurationMatches.Count(x => x.IsUpdated == true);
            }
        }

        /// <summary>
        /// A match can be counted here and also in another total if more than one of its flags is
        /// true.
        /// </summary>
        public int TotalRuleSetEventBracketConfigurationRecordsDeleted
        {
            get
            {
                if (RuleSetEventBracketConfigurationMatches == null || RuleSetEventBracketConfigurationMatches.Count <= 0)
                    return 0;

                return RuleSetEventBracketConfigurationMatches.Count(x => x.IsDeleted == true);
            }
        }

        /// <summary>
        /// Conflicted bracket-configuration matches are those whose IsConflict equals true; a match
        /// with no flag set is counted in none of the four totals.
        /// </summary>
        public int TotalRuleSetEventBracketConfigurationRecordsConflicted
        {
            get
            {
                if (RuleSetEventBracketConfigurationMatches == null || RuleSetEventBracketConfigurationMatches.Count <= 0)
                    return 0;

                return RuleSetEventBracketConfigurationMatches.Count(x => x.IsConflict == true);
            }
        }


        /// <summary>
        /// The go-position default totals repeat the bracket pattern over
        /// RuleSetGoPositionDefaultMatches, returning 0 when that list is null or empty.
        /// </summary>
        public int TotalRuleSetGoPositionDefaultRecordsAdded
        {
            get
            {
                if (RuleSetGoPositionDefaultMatches == null || RuleSetGoPositionDefaultMatches.Count <= 0)
                    return 0;

                return RuleSetGoPositionDefaultMatches.Count(x => x.IsNew == true);
            }
        }

        public int TotalRuleSetGoPositionDefaultRecordsUpdated
        {
            get
            {
                if (RuleSetGoPositionDefaultMatches == null || RuleSetGoPositionDefaultMatches.Count <= 0)
                    return 0;

                return RuleSetGoPositionDefaultMatches.Count(x => x.IsUpdated == true);
            }
        }

        /// <summary>
        /// Only matches whose IsDeleted equals true are counted, so the deleted total for
        /// go-position defaults can be zero even when the list is full.
        /// </summary>
        public int TotalRuleSetGoPositionDefaultRecordsDeleted
        {
            get
            {
                if (RuleSetGoPositionDefaultMatches == null || RuleSetGoPositionDefaultMatches.Count <= 0)
                    return 0;

                return RuleSetGoPositionDefaultMatches.Count(x => x.IsDeleted == true);
            }
        }

        public int TotalRuleSetGoPositionDefaultRecordsConflicted
        {
            get
            {
                if (RuleSetGoPositionDefaultMatches == null || RuleSetGoPositionDefaultMatches.Count <= 0)
                    return 0;

                return RuleSetGoPositionDefaultMatches.Count(x => x.IsConflict == true);
            }
        }


        /// <summary>
        /// Competition totals read CompetitionMatches alone; the other lists have no effect on
        /// them.
        /// </summary>
        public int TotalCompetitionRecordsAdded
        {
            get
            {
                if (CompetitionMatches == null || CompetitionMatches.Count <= 0)
                    return 0;

                return CompetitionMatches.Count(x => x.IsNew == true);
            }
        }

        public int TotalCompetitionRecordsUpdated
        {
            get
            {
                if (CompetitionMatches == null || CompetitionMatches.Count <= 0)
                    return 0;

                return CompetitionMatches.Count(x => x.IsUpdated == true);
            }
        }

        public int TotalCompetitionRecordsDeleted
        {
            get
            {
                if (CompetitionMatches == null || CompetitionMatches.Count <= 0)
                    return 0;

                return CompetitionMatches.Count(x => x.IsDeleted == true);
            }
        }

        /// <summary>
        /// Competition conflicts are counted from the IsConflict flag with the same guard as the
        /// other competition totals.
        /// </summary>
        public int TotalCompetitionRecordsConflicted
        {
            get
            {
                if (CompetitionMatches == null || CompetitionMatches.Count <= 0)
                    return 0;

                return CompetitionMatches.Count(x => x.IsConflict == true);
            }
        }

        
        /// <summary>
        /// Competition event totals count within CompetitionEventMatches, independent of the
        /// competition list above them.
        /// </summary>
        public int TotalCompetitionEventRecordsAdded
        {
            get
            {
                if (CompetitionEventMatches == null || CompetitionEventMatches.Count <= 0)
                    return 0;

                return CompetitionEventMatches.Count(x => x.IsNew == true);
            }
        }

        public int TotalCompetitionEventRecordsUpdated
        {
            get
            {
                if (CompetitionEventMatches == null || CompetitionEventMatches.Count <= 0)
                    return 0;

                return CompetitionEventMatches.Count(x => x.IsUpdated == true);
            }
        }

        public int TotalCompetitionEventRecordsDeleted
        {
            get
            {
                if (CompetitionEventMatches == null || CompetitionEventMatches.Count <= 0)
                    return 0;

                return CompetitionEventMatches.Count(x => x.IsDeleted == true);
            }
        }

        /// <summary>
        /// Gives the number of competition event matches whose IsConflict is true, or 0 for a null
        /// or empty list.
        /// </summary>
        public int TotalCompetitionEventRecordsConflicted
        {
            get
            {
                if (CompetitionEventMatches == null || CompetitionEventMatches.Count <= 0)
                    return 0;

                return CompetitionEventMatches.Count(x => x.IsConflict == true);
            }
        }
        

        /// <summary>
        /// The event configuration totals count within the list that pairs RodeoEventConfig with
        /// the local EventConfiguration.
        /// </summary>
        public int TotalEventConfigurationRecordsAdded
        {
            get
            {
                if (EventConfigurationMatches == null || EventConfigurationMatches.Count <= 0)
                    return 0;

                return EventConfigurationMatches.Count(x => x.IsNew == true);
            }
        }

        public int TotalEventConfigurationRecordsUpdated
        {
            get
            {
                if (EventConfigurationMatches == null || EventConfigurationMatches.Count <= 0)
                    return 0;

                return EventConfigurationMatches.Count(x => x.IsUpdated == true);
            }
        }

        public int TotalEventConfigurationRecordsDeleted
        {
            get
            {
                if (EventConfigurationMatches == null || EventConfigurationMatches.Count <= 0)
                    return 0;

                return EventConfigurationMatches.Count(x => x.IsDeleted == true);
            }
        }

        /// <summary>
        /// Conflicted event configuration pairings are counted the same way as the other kinds, by
        /// IsConflict equal to true.
        /// </summary>
        public int TotalEventConfigurationRecordsConflicted
        {
            get
            {
                if (EventConfigurationMatches == null || EventConfigurationMatches.Count <= 0)
                    return 0;

                return EventConfigurationMatches.Count(x => x.IsConflict == true);
            }
        }

        /// <summary>
        /// The flow totals read CompetitionEventFlowMatches, the list of CompetitionFlow pairings,
        /// with the same null and empty guard.
        /// </summary>
        public int TotalCompetitionEventFlowRecordsAdded
        {
            get
            {
                if (CompetitionEventFlowMatches == null || CompetitionEventFlowMatches.Count <= 0)
                    return 0;

                return CompetitionEventFlowMatches.Count(x => x.IsNew == true);
            }
        }

        public int TotalCompetitionEventFlowRecordsUpdated
        {
            get
            {
                if (CompetitionEventFlowMatches == null || CompetitionEventFlowMatches.Count <= 0)
                    return 0;

                return CompetitionEventFlowMatches.Count(x => x.IsUpdated == true);
            }
        }

        /// <summary>
        /// Each read of the deleted flow total walks the flow list again, so a change to the list
        /// shows up on the next read.
        /// </summary>
        public int TotalCompetitionEventFlowRecordsDeleted
        {
            get
            {
                if (CompetitionEventFlowMatches == null || CompetitionEventFlowMatches.Count <= 0)
                    return 0;

                return CompetitionEventFlowMatches.Count(x => x.IsDeleted == true);
            }
        }

        /// <summary>
        /// The conflicted flow total completes the four counts for the flow list; as with every
        /// kind, the four counts are computed separately and are not cross-checked.
        /// </summary>
        public int TotalCompetitionEventFlowRecordsConflicted
        {
            get
            {
                if (CompetitionEventFlowMatches == null || CompetitionEventFlowMatches.Count <= 0)
                    return 0;

                return CompetitionEventFlowMatches.Count(x => x.IsConflict == true);
            }
        }
    }
}
