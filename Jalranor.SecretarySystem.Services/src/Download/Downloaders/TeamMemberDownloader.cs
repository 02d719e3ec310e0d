/*
 * Downloads the team memberships of the destination rodeo and points each one at local Member and
 * Team rows. Process first lets the base class map the record. It then resolves the source
 * PersonId to a member by ZensavanPersonId and the source TeamId to a team by ZensavanId. These
 * lookups use the Members and Teams caches, which EnsureReferenceDataLoadedAsync fills from all
 * SourceItems. Existing rows are found by ZensavanId within the rodeo, which reads the Team
 * navigation that GetDestinationItemsSet includes.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Jalranor.SecretarySystem.Services.Download.Common;

namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
    /// <summary>
    /// Unlike TeamDownloader, records are matched by ZensavanId alone, with no Number fallback.
    /// </summary>
    public class TeamMemberDownloader : DownloaderBase<TeamMemberModel, TeamMember>
    {
        /// <summary>
        /// Cached list of Member entities mapped to corresponding ZensavanPersonIds on TeamMembersModel instances in SourceItems.
        /// </summary>
        public List<Member> Members { get; set; }

        /// <summary>
        /// Cached list of Team entities mapped to corresponding TeamIds on TeamMembersModel instances in SourceItems.
        /// </summary>
        public List<Team> Teams { get; set; }

        public TeamMemberDownloader(ISecretarySystemUnitOfWork unitOfWork,
            IDownloadApiClient downloadApiClient,
            ILogWebApiClient logApiClient) : base(unitOfWork, downloadApiClient, logApiClient)
        {
            DeleteRecords = true;
        }

        protected override DownloadAction DownloadAction => DownloadAction.TeamMember;

        protected override RestoreAction RestoreAction => RestoreAction.RestoreTeamMember;

        /// <summary>
        /// Includes MemberDownloader and TeamDownloader because Process resolves each record
        /// against local Member and Team rows of the rodeo.
        /// </summary>
        public override List<Type> GetDependencies()
        {
            return new List<Type>()
            {
                typeof(RodeoDownloader),
                typeof(MemberDownloader),
                typeof(TeamDownloader),
                typeof(ContestantEventDownloader)
            };
        }

        protected override int GetPrimaryKey(TeamMember item) => item.TeamMemberId;

        protected override Expression<Func<TeamMember, bool>> GetDestinationCriteria()
        {
            // The rodeo filter goes through the Team navigation.
            return m => m.Team.RodeoId == DestinationRodeoId;
        }

        protected override IQueryable<TeamMember> GetDestinationItemsSet()
        {
            return base.GetDestinationItemsSet().Include(x => x.Team);
        }

        /// <summary>
        /// Matches on ZensavanId alone within the rodeo; the Team navigation is filled by the Include in
        /// GetDestinationItemsSet.
        /// </summary>
        protected override Func<TeamMember, bool> GetDestinationItemExpression(TeamMemberModel source)
        {
            return delegate (TeamMember d)
            {
                return d.Team.RodeoId == DestinationRodeoId
                    && d.ZensavanId == source.ZensavanId;
            };
        }

        protected override Expression<Func<TeamMember, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            // As in TeamDownloader, deletion keys come from GetRestoreItemsToDeleteCriteria; with
            // DeleteRecords false and no restore the predicate selects nothing.
            if (isRestore || DeleteRecords)
            {
                var ids = GetRestoreItemsToDeleteCriteria();
                return c => ids.Contains(c.TeamMemberId);
            }
            return c => DeleteRecords;
        }

        protected override async Task<DownloaderResult> Process(TeamMemberModel source, TeamMember destination)
        {
            var retval = await base.Process(source, destination);

            // Queries run only while a cache is null or empty, so normally just the first record
            // pays for them; an empty result is queried again on the next record.
            await EnsureReferenceDataLoadedAsync();

            // An event id that LegacyUtil.ToEventId returns null for is stored as 0.
            destination.EventId = LegacyUtil.ToEventId(source.EventId) ?? 0;

            var member = Members.FirstOrDefault(m => m.ZensavanPersonId == source.PersonId);
            // A missing member marks the result failed but leaves MemberId as the base mapping set
            // it; processing continues, so the team lookup still runs.
            if (member != null)
            {
                destination.MemberId = member.MemberId;
            }
            else
            {
                retval.Success = false;
                retval.ErrorMessage = "TeamMemberDownloader: member is null";
            }

            // Source TeamId holds the web service id, so it is compared with the local ZensavanId, not
            // the local TeamId.
            var team = Teams.FirstOrDefault(m =>
                m.RodeoId == DestinationRodeoId
                && m.ZensavanId == source.TeamId);
            if (team != null)
            {
                destination.TeamId = team.TeamId;
            }
            else
            {
                retval.Success = false;
                // When both lookups fail, this message replaces the member one, so only the team
                // failure is reported.
                retval.ErrorMessage = "TeamMemberDownloader: team is null";
            }

            return retval;
        }

        public override bool AppliesTo(DownloadType type)
        {
            return type == DownloadType.Full;
        }

        /// <summary>
        /// Loads Members and Teams properties if not already loaded.
        /// </summary>
        async Task EnsureReferenceDataLoadedAsync()
        {
            if (Members == null || !Members.Any())
            {
                // Only source records with a nonzero PersonId are considered, and members are
                // limited to the destination rodeo.
                var memberIds = SourceItems.Where(e => e.PersonId != 0).Select(e => e.PersonId);

                Members = await UnitOfWork.Members.AsNoTracking().Where(m => memberIds.Contains(m.ZensavanPersonId) && m.RodeoId == DestinationRodeoId).ToListAsync();
            }

            if (Teams == null || !Teams.Any())
            {
                // The id query is deferred and becomes the list that Contains checks against when
                // the Teams query runs.
                var teamIds = SourceItems.Where(e => e.TeamId != 0).Select(e => e.TeamId);

                // A null ZensavanId is read as 0, which the zero filter above keeps from matching.
                Teams = await UnitOfWork.Teams.AsNoTracking().Where(t => t.RodeoId == DestinationRodeoId && teamIds.Contains(t.ZensavanId ?? 0)).ToListAsync();
            }
        }
    }
}
