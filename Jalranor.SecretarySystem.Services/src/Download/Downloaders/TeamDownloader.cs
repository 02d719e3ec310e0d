/*
 * Copies the teams of one rodeo from the web service into local Team rows and keeps their parent
 * and substitution links pointing at local keys. The base downloader pairs each source TeamModel
 * with a local row through GetDestinationItemExpression and fills it in Process. Before teams are
 * removed, DeleteChildItems drops their team members and event entries. Process always clears the
 * two links because they name source teams, and FinalProcessing sets them again once the rodeo's
 * local teams can be matched to source teams.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Jalranor.SecretarySystem.Services.Download.Common;

namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
    /// <summary>
    /// Downloads the teams of one rodeo and matches them to local teams by ZensavanId, or by Number when
    /// the source has no ZensavanId.
    /// </summary>
    public class TeamDownloader : DownloaderBase<TeamModel, Team>
    {
        public TeamDownloader(ISecretarySystemUnitOfWork unitOfWork,
            IDownloadApiClient downloadApiClient,
            ILogWebApiClient logWebApiClient) : base(unitOfWork, downloadApiClient, logWebApiClient)
        {
            // Setting DeleteRecords makes GetItemsToDeleteCriteria take the key-list branch for
            // ordinary downloads as well as restores.
            DeleteRecords = true;
        }

        protected override DownloadAction DownloadAction => DownloadAction.Team;

        protected override RestoreAction RestoreAction => RestoreAction.Team;

        /// <summary>
        /// RodeoDownloader is the only prerequisite; every team query here is scoped to
        /// DestinationRodeoId.
        /// </summary>
        public override List<Type> GetDependencies()
        {
            return new List<Type>()
            {
                typeof(RodeoDownloader)
            };
        }

        protected override int GetPrimaryKey(Team item) => item.TeamId;

        protected override Func<Team, bool> GetDestinationItemExpression(TeamModel source)
        {
            // A positive source ZensavanId matches only on ZensavanId; a source ZensavanId of zero or less falls
            // back to Number, so two unnumbered teams without ZensavanId would match the same local
            // row.
            return m =>
                m.RodeoId == DestinationRodeoId
                    && ((m.ZensavanId > 0
                        && source.ZensavanId > 0
                        && m.ZensavanId == source.ZensavanId)
                        || (source.ZensavanId <= 0
                        && m.Number == (source.Number ?? 0)));
        }

        protected override Expression<Func<Team, bool>> GetDestinationCriteria()
        {
            return t => t.RodeoId == DestinationRodeoId;
        }

        protected override IQueryable<Team> GetDestinationItemsSet()
        {
            return base.GetDestinationItemsSet();
        }

        protected override Expression<Func<Team, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            // Deletion uses the keys from GetRestoreItemsToDeleteCriteria; the fallback predicate
            // returns DeleteRecords itself, so with DeleteRecords false and no restore it selects
            // nothing.
            if (isRestore || DeleteRecords)
            {
                var ids = GetRestoreItemsToDeleteCriteria();
                return c => ids.Contains(c.TeamId);
            }
            return c => DeleteRecords;
        }

        protected override void DeleteChildItems(List<Team> itemsToDelete)
        {
            // A null or empty list runs no queries; otherwise team members and event entries of
            // the teams are removed alongside them.
            if (itemsToDelete != null && itemsToDelete.Any())
            {
                var teamIds = itemsToDelete.Select(x => x.TeamId).ToList();
                var toRemove = UnitOfWork.TeamMembers.Where(x => teamIds.Contains(x.TeamId)).ToList();
                if (toRemove != null && toRemove.Any())
                {
                    UnitOfWork.TeamMembers.RemoveRange(toRemove);
                }
                // TeamId > 0 drops entries without a team before TeamId.Value is read, and the
                // rodeo filter leaves entries of other rodeos untouched.
                var teamEvents = UnitOfWork.EventEntries.Where(x => x.RodeoId == DestinationRodeoId && x.TeamId > 0 && teamIds.Contains(x.TeamId.Value)).ToList();
                if (teamEvents != null && teamEvents.Any())
                {
                    UnitOfWork.EventEntries.RemoveRange(teamEvents);
                }
            }
        }

        protected override async Task<DownloaderResult> Process(TeamModel source, Team destination)
        {
            // The base mapping runs first, so the fields set below overwrite anything it copied;
            // an exception while setting them becomes a failed result instead of escaping.
            var retval = await base.Process(source, destination);
            try
            {
                if (DestinationRodeoId.HasValue) { destination.RodeoId = DestinationRodeoId.Value; }
                destination.TeamTypeId = TeamTypeIds.ZENSAVAN;
                destination.LogoURL = source.LogoUrl;
                // A missing source Number is stored as 0, the same value
                // GetDestinationItemExpression compares against.
                destination.Number = source.Number ?? 0;
                destination.ZensavanId = source.ZensavanId;
                // Links are cleared because source ids name remote teams; FinalProcessing fills
                // them with local TeamIds.
                destination.ParentTeamId = null;
                destination.SubstitutionTeamId = null;
            }
            catch (Exception ex)
            {
                retval.Success = false;
                retval.ErrorMessage = ex.Message;
            }
            return retval;
        }

        protected override async Task FinalProcessing(IList<Team> destinationItems)
        {
            var localTeams = await UnitOfWork.Teams.Where(x => x.RodeoId == DestinationRodeoId).ToListAsync();
            if (localTeams != null && localTeams.Any())
            {
                foreach (var originalSourceItem in SourceItems)
                {
                    var teamToUpdate = localTeams.FirstOrDefault(GetDestinationItemExpression(originalSourceItem));
                    if (teamToUpdate != null)
                    {
                        teamToUpdate.ParentTeamId = null;
                        teamToUpdate.SubstitutionTeamId = null;

                        // Source links use source TeamIds: a source team with ParentTeamId 3 finds
                        // the source item whose TeamId is 3, that item is matched to a local row
                        // by ZensavanId or Number, and that row's local TeamId becomes the new
                        // ParentTeamId.
                        var parentTeam = SourceItems?.FirstOrDefault(x => x.TeamId == originalSourceItem.ParentTeamId);
                        if (parentTeam != null)
                        {
                            var parentTeamToUpdate = localTeams.FirstOrDefault(GetDestinationItemExpression(parentTeam));
                            if (parentTeamToUpdate != null) { teamToUpdate.ParentTeamId = parentTeamToUpdate?.TeamId; }
                        }

                        // Substitution links resolve the same way; if the linked source team or
                        // its local row is missing, the link stays null.
                        var substitutionTeam = SourceItems?.FirstOrDefault(x => x.TeamId == originalSourceItem.SubstitutionTeamId);
                        if (substitutionTeam != null)
                        {
                            var substitutionTeamToUpdate = localTeams.FirstOrDefault(GetDestinationItemExpression(substitutionTeam));
                            if (substitutionTeamToUpdate != null) { teamToUpdate.SubstitutionTeamId = substitutionTeamToUpdate?.TeamId; }
                        }
                    }
                }
            }
            await base.FinalProcessing(destinationItems);
        }

        /// <summary>
        /// Teams are downloaded only for full downloads.
        /// </summary>
        public override bool AppliesTo(DownloadType type)
        {
            return type == DownloadType.Full;
        }
    }
}
