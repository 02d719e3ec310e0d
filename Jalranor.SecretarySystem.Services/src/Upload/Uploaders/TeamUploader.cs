/*
 * Uploads the Team rows of one rodeo under UploadAction.Team. Validate reports an error when the
 * rodeo has no teams, using the same GetData query that the upload reads. GetSourceItemsAsync
 * loads the teams and applies the key helper on TeamId. It then gives each team whose Name is null
 * or empty a name built from its Number.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Services.Upload.Uploaders
{
    public class TeamUploader : UploaderBase
    {
        public TeamUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient) : base(unitOfWork, uploadApiClient, UploadAction.Team)
        {
        }

        public override List<Type> GetDependencies()
        {
            return new List<Type>();
        }

        public override async Task<ValidationResult> Validate(int rodeoId, UploadType uploadType)
        {
            var result = new ValidationResult();
            var qry = GetData(rodeoId);
            var exists = await qry.AnyAsync();
            if (!exists)
            {
                result.AddError("Teams not defined");
            }
            return result;
        }

        protected override async Task<IEnumerable> GetSourceItemsAsync(int rodeoId, UploadType uploadType)
        {
            var teams = await GetData(rodeoId).ToListAsync();
            SetZeroZensavanIdsToNegativePrimaryKey(teams, nameof(Team.TeamId));
            foreach (var team in teams)
            {
                // Only null or empty names are replaced, so a name made only of spaces is kept.
                // For example, a team with Number 4 and no name becomes Team 4.
                if (string.IsNullOrEmpty(team.Name))
                {
                    // The teams are untracked, so the generated name exists only in the returned
                    // list, not in the local store.
                    team.Name = "Team " + team.Number;
                }
            }
            return teams;
        }

        private IQueryable<Team> GetData(int rodeoId)
        {
            return UnitOfWork.Teams.AsNoTracking().Where(t => t.RodeoId == rodeoId);
        }
    }
}
