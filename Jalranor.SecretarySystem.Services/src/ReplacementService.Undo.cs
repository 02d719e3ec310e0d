using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.Common.Logging;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;

namespace Jalranor.SecretarySystem.Services
{
    public partial class ReplacementService : ServiceBase, IReplacementService
    {
        /// <summary>
        /// Reverses a replacement keyed by its second team: that team's entries, members and team
        /// row, plus every replacement record pointing at it, are removed in one save. The
        /// contestant's event registration is dropped afterwards only when they hold no other entry
        /// in that event.
        /// </summary>
        public async Task Undo(ReplacementHistory history)
        {
            LoggerService.Instance.Audit("Undoing Replacement", history, history.RodeoId);

            var uow = UnitOfWork;
            // Read from the loaded navigation before the removal: the save below detaches the
            // removed rows and clears history.Team2 when the history was loaded through this unit.
            // Assumes Team2 and its members are already loaded.
            var removedTeamMember = history.Team2.Members.FirstOrDefault(x => x.MemberId == history.MemberId2);
            var mbr2Id = history.MemberId2.Value;
            // Kept apart: removing the team clears TeamId2 on a history this unit tracks.
            var teamId2 = history.TeamId2;

            // Dependents are queued before the team itself so the single save removes children
            // alongside their parent.
            uow.EventEntries.RemoveRange(uow.EventEntries.Where(x => x.TeamId == teamId2));
            uow.TeamMembers.RemoveRange(uow.TeamMembers.Where(x => x.TeamId == teamId2));
            uow.Teams.RemoveRange(uow.Teams.Where(x => x.TeamId == teamId2));
            uow.ReplacementHistories.RemoveRange(uow.ReplacementHistories.Where(x => x.TeamId2 == teamId2));
            await uow.SaveChangesAsync();

            // Still entered in this event through another team, so the registration stays.
            if (await EventEntryService.IsContestantInEvent(history.RodeoId, mbr2Id, removedTeamMember.EventId))
            {
                return;
            }

            var contestantRecord = await uow.ContestantEvents.FirstOrDefaultAsync(c =>
                c.EventId == removedTeamMember.EventId && c.MemberId == mbr2Id &&
                c.RodeoId == history.RodeoId);
            if (contestantRecord == null)
            {
                return;
            }

            uow.ContestantEvents.Remove(contestantRecord);
            await uow.SaveChangesAsync();
        }
    }
}
