/*
 * Tallies the team member matches of a partial download by status, implementing
 * IPartialDownloadItemModel for team members with a fixed display name.
 */
using System.Collections.Generic;
using System.Linq;
using Jalranor.ScoreService.Entity;
using Jalranor.SecretarySystem.Services.Models.Interfaces;

namespace Jalranor.SecretarySystem.Services.Models
{
    public class PartialDownloadTeamMemberModel : IPartialDownloadItemModel<TeamMember, Data.Local.Entity.TeamMember>
    {
        /// <summary>
        /// Starts with an empty match list so the totals and MatchCount work before any matches are
        /// added.
        /// </summary>
        public PartialDownloadTeamMemberModel()
        {
            Matches = new List<DownloadToLocalMatchModel<TeamMember, Data.Local.Entity.TeamMember>>();
        }
        public List<DownloadToLocalMatchModel<TeamMember, Data.Local.Entity.TeamMember>> Matches { get; set; }
        /// <summary>
        /// Returns 0 for a null or empty list, otherwise the number of matches with IsNew set; the
        /// other three totals differ only in the flag they count.
        /// </summary>
        public int TotalRecordsAdded
        {
            get
            {
                if (Matches == null || Matches.Count <= 0) return 0;
                return Matches.Count(x => x.IsNew);
            }
        }

        public int TotalRecordsUpdated
        {
            get
            {
                if (Matches == null || Matches.Count <= 0) return 0;
                return Matches.Count(x => x.IsUpdated);
            }
        }

        public int TotalRecordsDeleted
        {
            get
            {
                if (Matches == null || Matches.Count <= 0) return 0;
                return Matches.Count(x => x.IsDeleted);
            }
        }

        public int TotalRecordsConflicted
        {
            get
            {
                if (Matches == null || Matches.Count <= 0) return 0;
                return Matches.Count(x => x.IsConflict);
            }
        }

        /// <summary>
        /// Reads Matches.Count directly, so unlike the totals it needs Matches to be non-null.
        /// </summary>
        public int MatchCount { get { return Matches.Count; } }

        public string Name { get { return "Team Members"; } }
    }
}
