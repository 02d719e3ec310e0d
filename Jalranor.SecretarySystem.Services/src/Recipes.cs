/*
 * Carries completion results: a stock record with event ids, a flag and a set count, and a rodeo
 * record listing members missing rides or rerides, whose count is computed from those lists.
 */
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.Common.Enum;
using System.Collections.Generic;
using System.Linq;

namespace Jalranor.SecretarySystem.Services
{
    public class StockCompletionRecord
    {
       public List<EventIds> Events { get; set; }
       public bool StockComplete { get; set; }
       public int Count { get; set; }
    }

    public class RodeoCompletionRecord
    {
        public CompetitionEvent CompetitionEvent { get; set; }
        public bool AllRidesComplete { get; set; }
        public List<Member> MissingRides { get; set; }
        public List<Member> MissingRerides { get; set; }
        /// <summary>
        /// Adds the two lists and treats a null list as empty, so 3 missing rides with null rerides
        /// give 3, and both null give 0.
        /// </summary>
        public int Count
        {
            get
            {
                if (MissingRides == null)
                {
                    if (MissingRerides == null)
                    {
                        return 0;
                    }
                    return MissingRerides.Count();
                }

                if (MissingRerides == null)
                {
                    return MissingRides.Count();
                }
                return MissingRides.Count() +  MissingRerides.Count();
            }
        }
    }
}
