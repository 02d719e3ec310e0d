/*
 * Pairs a team model with a team member model so both halves of a teams partial download travel
 * together.
 */
using Jalranor.ScoreService.Entity;
using Jalranor.SecretarySystem.Services.Models.Interfaces;
using TeamMember = Jalranor.SecretarySystem.Data.Local.Entity.TeamMember;

namespace Jalranor.SecretarySystem.Services.Models
{
    public class PartialDownloadTeamsModel : ICompositePartialDownloadItemModel
    {
        public IPartialDownloadItemModel<Team, Data.Local.Entity.Team> PartialDownloadTeam { get; set; }
        public IPartialDownloadItemModel<ScoreService.Entity.TeamMember, TeamMember> PartialDownloadTeamMember { get; set; }

        /// <summary>
        /// Both parts start as empty concrete models, so neither property is null until a caller
        /// replaces it.
        /// </summary>
        public PartialDownloadTeamsModel()
        {
                PartialDownloadTeam = new PartialDownloadTeamModel();
                PartialDownloadTeamMember = new PartialDownloadTeamMemberModel();
        }
    }
}
