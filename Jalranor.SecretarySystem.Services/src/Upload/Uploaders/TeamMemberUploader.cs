/*
 * Uploads the TeamMember rows whose Team belongs to one rodeo, under UploadAction.TeamMember.
 * GetData filters on the Team navigation's RodeoId and loads that team with each member. Validate
 * adds an error when the query finds no members. GetSourceItemsAsync applies
 * SetZeroZensavanIdsToNegativePrimaryKey keyed on TeamMemberId before returning the list.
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
    public class TeamMemberUploader : UploaderBase
    {
        public TeamMemberUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient) : base(unitOfWork, uploadApiClient, UploadAction.TeamMember)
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
                result.AddError("Rodeo is missing stock records.");
            }
            return result;
        }

        protected override async Task<IEnumerable> GetSourceItemsAsync(int rodeoId, UploadType uploadType)
        {
            var teamMembers = await GetData(rodeoId).ToListAsync();
            SetZeroZensavanIdsToNegativePrimaryKey(teamMembers, nameof(TeamMember.TeamMemberId));
            return teamMembers;
        }

        private IQueryable<TeamMember> GetData(int rodeoId)
        {
            return UnitOfWork.TeamMembers.AsNoTracking()
                .Include(x => x.Team)
                .Where(x => x.Team != null && x.Team.RodeoId == rodeoId);
        }
    }
}
