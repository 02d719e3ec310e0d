/*
 * Reports the outcome of a rodeo upload as id pairs for each record kind, with a Success flag and
 * a derived total of affected records.
 */
using System.Collections.Generic;
using System.Linq;

namespace Jalranor.Common.Models
{
    public class RodeoMiniUploadResultModel
    {
        public int RodeoId { get; set; }

        public IEnumerable<ResultModel> Contestants { get; set; }
        public IEnumerable<ResultModel> Teams { get; set; }
        public IEnumerable<ResultModel> TeamMembers { get; set; }
        public IEnumerable<ResultModel> Contractors { get; set; }
        public IEnumerable<ResultModel> Stock { get; set; }
        public IEnumerable<ResultModel> CompetitionEvents { get; set; }
        public IEnumerable<ResultModel> EventEntries { get; set; }
        /// <summary>
        /// Computed on every read: for example 3 Contestants, null Teams and 2 Stock give 5, and
        /// each Count() enumerates its sequence again.
        /// </summary>
        public int RecordsAffected => CalculateCount(Contestants, Teams, TeamMembers, Contractors, Stock, CompetitionEvents);
        public bool Success { get; set; }

        private int CalculateCount(params IEnumerable<ResultModel>[] lists)
        {
            return lists.Where(list => list != null).Sum(list => list.Count());
        }
    }
}
