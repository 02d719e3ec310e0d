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
            // Dependents are queued before the team itself so the single save removes children
            // alongside their parent.
            uow.EventEntries.RemoveRange(uow.EventEntries.Where(x => x.TeamId == history.TeamId2));
            uow.TeamMembers.RemoveRange(uow.TeamMembers.Where(x => x.TeamId == history.TeamId2));
            uow.Teams.RemoveRange(uow.Teams.Where(x => x.TeamId == history.TeamId2));
            uow.ReplacementHistories.RemoveRange(uow.ReplacementHistories.Where(x => x.TeamId2 == history.TeamId2));
            await uow.SaveChangesAsync();

            // Read from the in-memory navigation after the save, since the database rows are gone;
            // assumes Team2 and its members are already loaded.
            var removedTeamMember = history.Team2.Members.FirstOrDefault(x => x.MemberId == history.MemberId2);
            var mbr2Id = history.MemberId2.Value;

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
