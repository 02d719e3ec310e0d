/*
 * Holds lookup tables keyed by ids or id tuples, all created empty by the constructor so callers
 * can add to and query them without null checks.
 */
using System.Collections.Generic;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Services
{
    public class EligibilityCache
    {
        public Dictionary<int, List<int>> RodeoTeamEntries { get; set; }

        public Dictionary<(int MemberId, EventIds EventId), List<int>> MemberTeams { get; set; }

        public Dictionary<int, RodeoTypeIds?> RodeoTypes { get; set; }

        /// <summary>
        /// A set, so it records only whether a rodeo, optional competition and event combination is
        /// present; a null CompetitionId is its own distinct key.
        /// </summary>
        public HashSet<(int RodeoId, int? CompetitionId, EventIds EventId)> Turnouts { get; set; }

        public Dictionary<(int EventEntryId, int EventId), List<int>> QualifiedRideResults { get; set; }

        public EligibilityCache()
        {
            RodeoTeamEntries = new Dictionary<int, List<int>>();
            MemberTeams = new Dictionary<(int, EventIds), List<int>>();
            RodeoTypes = new Dictionary<int, RodeoTypeIds?>();
            Turnouts = new HashSet<(int, int?, EventIds)>();
            QualifiedRideResults = new Dictionary<(int, int), List<int>>();
        }
    }
}
