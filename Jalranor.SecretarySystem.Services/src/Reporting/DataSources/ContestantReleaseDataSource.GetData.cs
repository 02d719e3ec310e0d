/*
 * Builds the contestant release report rows for one rodeo. GetData reads the @RodeoId parameter
 * from the report and loads the first-go entries with their event, the member's card type and the
 * turnout data. It keeps the entries whose turnout code is in ReleaseCodes and shapes them into
 * ContestantReleaseData rows.
 */
namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;
    using System.Threading.Tasks;
    using Caliburn.Micro;
    using Data.Local.Contracts;
    using Data.Local.Entity;

    public partial class ContestantReleaseDataSource
    {
        /// <summary>
        /// The turnout codes this report lists: doctor release, draw out and release.
        /// </summary>
        private static readonly string[] ReleaseCodes = { "DR", "DO", "VR" };

        /// <summary>
        /// One row per first-go entry turned out with a DR, DO or VR code, in event order and then
        /// by contestant name.
        /// </summary>
        public async Task<IEnumerable> GetData(Report report)
        {
            // The parameter value is cast straight to int, so the report must carry an @RodeoId
            // parameter that holds an int.
            var rodeoId = (int)report.Parameters.FirstOrDefault(p => p.Name == "@RodeoId").Value;
            var uow = IoC.Get<ISecretarySystemUnitOfWork>();

            // Only go 1 counts, so a release turned out in a later go is not listed; entries
            // without a member or without turnout data are dropped.
            var entries = await uow.EventEntries.AsNoTracking()
                .Include(e => e.CompetitionEvent.Event)
                .Include(e => e.Member.CardType)
                .Include(e => e.TurnoutData)
                .Where(e => e.RodeoId == rodeoId &&
                            e.CompetitionEvent.GoNumber == 1 &&
                            e.Member != null &&
                            e.TurnoutData != null &&
                            ReleaseCodes.Contains(e.TurnoutData.Code))
                .ToListAsync();

            // Sorting runs in memory after the query, and MembershipCD is null when the member has
            // no card type.
            return entries
                .OrderBy(e => e.CompetitionEvent.Event.DisplayOrder)
                .ThenBy(e => e.Member.LastName)
                .ThenBy(e => e.Member.FirstName)
                .Select(e => new ContestantReleaseData
                {
                    EventCode = e.CompetitionEvent.Event.Code,
                    EventName = e.CompetitionEvent.Event.Description,
                    MembershipNumber = e.Member.MemberNumber,
                    MembershipCD = e.Member.CardType?.LegacyPrefix,
                    TurnoutDesc = e.TurnoutData.Description,
                    LastName = e.Member.LastName,
                    FirstName = e.Member.FirstName,
                    NickName = e.Member.Nickname
                })
                .ToList();
        }
    }
}
