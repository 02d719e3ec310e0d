/*
 * Reverses a recorded contestant replacement in one unit of work. The replacing member's entries
 * in the competition event are deleted. The teammate on the replacement team is moved back onto
 * the first team, and its entries are re-pointed. The replacement team and its members are then
 * deleted, and the history record is removed and saved. After that, the replacing member's
 * contestant-event record is removed if they no longer compete in that event.
 */
using Jalranor.Common.Logging;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services
{
    /// <summary>
    /// Service class for handle the replacements of contestants in an event
    /// </summary>
    /// 
    /// <seealso cref="T:Jalranor.SecretarySystem.Services.ServiceBase" />
    /// 
    /// <seealso cref="T:Jalranor.SecretarySystem.Services.Contracts.IReplacementService" />
    [SuppressMessage("ReSharper", "UnusedMember.Global", Justification = "This class is the collection point for replacement services.")]
    public partial class ReplacementService : ServiceBase, IReplacementService
    {
        /// <summary>
        /// Undoes the replacement.
        /// </summary>
        /// <param name="history">The history.</param>
        /// <returns>Task.</returns>
        public async Task UndoReplacement( ReplacementHistory history )
        {
            try
            {
                LoggerService.Instance.Audit("Undoing Replacement", history, history.RodeoId);

                // Every query, add and remove below goes through this one unit of work, so the
                // first save commits them together.
                var uow = UnitOfWork;

                if (history.MemberId2 != null && history.CompetitionEventId != null)
                {
                    var eventEntries = await GetEventEntriesForContestantCompetitionAsync(
                        history.MemberId2.Value, history.CompetitionEventId.Value, uow, true);
                    // A null result is treated like an empty one, and either leaves everything
                    // untouched, including the history record.
                    if (eventEntries?.Any() == true)
                    {
                        foreach (var entry in eventEntries)
                        {
                            entry.CompetitionEventId = null;
                            entry.TeamId = null;
                            uow.EventEntries.Remove(entry);
                        }

                        var removedTeamMember = history.Team2.Members
                            .FirstOrDefault(m => m.MemberId == history.MemberId2);
                        var mbr2Id = history.MemberId2.Value;
                        // Only the first Team2 member whose id differs from MemberId2 is treated
                        // as the teammate to move back.
                        var otherMember = history.Team2.Members.FirstOrDefault(m => m.MemberId != history.MemberId2);

                        if (otherMember != null)
                        {
                            // ToList loads the teammate's entries for this rodeo and the
                            // replacement team before the loop changes their team.
                            var others = uow.EventEntries.Where(e => e.RodeoId == history.RodeoId
                                    && e.TeamId == history.TeamId2
                                    && e.MemberId == otherMember.MemberId).ToList();

                            foreach (var other in others)
                            {
                                // The target is the first child of the history's competition event
                                // whose HasQuit is false. It doesn't depend on the loop entry, so
                                // every entry gets the same one.
                                var parent = CompetitionEventService.GetChildCompetitionEvents(
                                        history.RodeoId,
                                        uow.CompetitionEvents.FirstOrDefault(
                                            c => c.CompetitionEventId == history.CompetitionEventId))?.FirstOrDefault(c => c.HasQuit == false);

                                if (parent != null)
                                {
                                    other.CompetitionEventId = parent.CompetitionEventId;
                                }

                                // The team moves back to TeamId1 even when no child event was
                                // found, and then CompetitionEventId keeps its current value.
                                other.TeamId = history.TeamId1;
                            }
                        }

                        // This is the Team1 member who was not replaced, and its role decides the
                        // teammate's role below.
                        var team1 = history.Team1.Members.FirstOrDefault(m => m.MemberId != history.MemberId1);
                        if (otherMember != null)
                        {
                            // The teammate rejoins the first team in the role and slot opposite
                            // the kept member. For example, a kept member with EventId TD and
                            // SequenceNumber 1 yields LB and 2. Any other EventId yields TD, and
                            // any other SequenceNumber yields 1.
                            var newMember = new TeamMember
                            {
                                TeamId = team1.TeamId,
                                MemberId = otherMember.MemberId,
                                EventId = team1.EventId == Jalranor.Common.Enum.EventIds.TD ? Jalranor.Common.Enum.EventIds.LB : Jalranor.Common.Enum.EventIds.TD,
                                SequenceNumber = team1.SequenceNumber == 1 ? 2 : 1
                            };

                            uow.TeamMembers.Add(newMember);
                        }

                        // All membership rows of the replacement team are deleted, including the
                        // teammate's old row, before the team itself is removed.
                        var otherTeamMembers = uow.TeamMembers.Where(t => t.TeamId == history.TeamId2).ToList();
                        uow.TeamMembers.RemoveRange(otherTeamMembers);

                        var otherTeam =
                            uow.Teams.FirstOrDefault(t => t.TeamId == history.TeamId2);

                        if (otherTeam != null)
                        {
                            uow.Teams.Remove(otherTeam);
                        }

                        // The record is re-read by id so Remove gets the instance tracked by this
                        // unit of work, and from here history refers to that instance.
                        history = uow.ReplacementHistories.First(
                            h => h.ReplacementHistoryId == history.ReplacementHistoryId);
                        uow.ReplacementHistories.Remove(history);
                        await uow.SaveChangesAsync();

                        // mbr2Id and removedTeamMember were captured before the save. This check
                        // runs after it, so the deleted entries are already written.
                        var hasOtherEvents = await EventEntryService.IsContestantInEvent(history.RodeoId, mbr2Id,
                            removedTeamMember.EventId);
                        if (!hasOtherEvents)
                        {
                            var contestantEvent = await uow.ContestantEvents.FirstOrDefaultAsync(
                                c => c.EventId == removedTeamMember.EventId &&
                                     c.MemberId == mbr2Id &&
                                     c.RodeoId == history.RodeoId);

                            if (contestantEvent != null)
                            {
                                uow.ContestantEvents.Remove(contestantEvent);
                                // This second save commits only the contestant-event removal.
                                await uow.SaveChangesAsync();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerService.Instance.Error(ex);
                // A bare throw rethrows the same exception after logging, so callers keep its
                // original stack trace.
                throw;
            }
        }
    }
}
