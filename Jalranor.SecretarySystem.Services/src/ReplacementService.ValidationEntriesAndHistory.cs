/*
 * Checks whether one rodeo contestant can replace another, and reads or builds the records of such
 * replacements. GetDataAndValidateReplacementAsync loads the original member's event entries from
 * the selected competition onward and the new member's contestant events. It then passes the
 * filled model to ValidateReplacement, which returns warnings or a failure. The other methods load
 * entries that have no ride recorded, load one replacement history with both teams' members, or
 * construct a new history record without saving it.
 */
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Services
{
    public partial class ReplacementService : ServiceBase, IReplacementService
    {
		public async Task<ServiceResponse> GetDataAndValidateReplacementAsync(Member originalMember, int selectedCompetitionCompetitionId, Member newMember, Member otherTeamMember, int rodeoId)
		{
			var uow = UnitOfWork;
			var model = new ReplacementValidationModel(){OriginalMember = originalMember, NewMember = newMember, OtherTeamMember = otherTeamMember, RodeoId = rodeoId};
			// Matches entries whose competition id is equal to or above the selected one: with 5
			// selected, entries in competitions 5 and 6 are included and those in 4 are not.
			model.MemberEvents = await uow.EventEntries.Include(c => c.CompetitionEvent).Where(c => c.RodeoId == model.RodeoId && c.MemberId == originalMember.MemberId && c.CompetitionEvent.CompetitionId >= selectedCompetitionCompetitionId).ToListAsync();
			model.NewMemberEvents = await uow.ContestantEvents
				.Where(c => c.RodeoId == model.RodeoId && c.MemberId == newMember.MemberId).ToListAsync();

			// Both counts are zero on this path, so the subsequent-go warning in
			// ValidateReplacement is not raised here.
			model.FirstSubsequentGoReplacementCount = 0;
			model.SecondSubsequentGoReplacementCount = 0;

			return ValidateReplacement(model);
		}
		public ServiceResponse ValidateReplacement(ReplacementValidationModel model)
		{
			// Success starts true and warnings never change it; only the teammate check below sets
			// it to false.
			var resp = new ServiceResponse(){Success = true, WarningMessages = new List<string>()};

            // A null model gets this warning and the next one, and the null check at the teammate
            // test keeps it from being dereferenced there. Otherwise the warning is added only on
            // the first go when none of the new member's events has model.EventId but at least one
            // is BR or SW.
            if (model == null || (model.IsFirstGo && model.NewMemberEvents.All(n => n.EventId != model.EventId) && model.NewMemberEvents.Any(n => n.EventId == EventIds.BR || n.EventId == EventIds.SW)))
			{
				resp.AddWarning(SameRopingEvent);
			}

			if (model == null || model.FirstSubsequentGoReplacementCount > 1 || model.SecondSubsequentGoReplacementCount > 1)
			{
				resp.AddWarning(MessageMoreThanTwoReplacementsInSubsequentGos);
			}

            // A non-null result from AreMembersTeammates counts as already being teammates; any
            // warnings added above stay in the failed response.
            if (model != null && model.OtherTeamMember != null && this.TeamService.AreMembersTeammates(model.RodeoId, model.NewMember.MemberId, model.OtherTeamMember.MemberId) != null)
                {
					resp.Message = $"Members '{model.NewMember.GetName()}' and '{model.OtherTeamMember.GetName()}' are already teammates.";
                    resp.Success = false;
                    return resp;
                }

            return resp;
		}

		public async Task<List<EventEntry>> GetUnscoredEventEntriesForContestantAsync(int memberId, int rodeoid)
		{
			// Collects the ids of entries that have a ride, across every rodeo for the member; an
			// entry with no ride is treated as unscored.
			var rides = UnitOfWork.Rides.Where(r => r.MemberId == memberId).Select(s => s.EventEntryId).ToList();
			return await UnitOfWork.EventEntries.Where(e => e.MemberId == memberId && e.RodeoId == rodeoid && !rides.Contains(e.EventEntryId)).Include(e => e.CompetitionEvent).ToListAsync();
		}

		private static async Task<List<EventEntry>> GetEventEntriesForContestantCompetitionAsync(int memberId, int? competitionEventId, ISecretarySystemUnitOfWork uow, bool getCompletedRides = true)
		{
			// Ride entry ids for this member in the given competition event only.
			var rides = uow.Rides.Where(r => r.MemberId == memberId && r.CompetitionEventId == competitionEventId).Select(s => s.EventEntryId).ToList();
			// With getCompletedRides false, an entry that already has a ride cannot be picked as
			// the starting entry.
			var entry = await uow.EventEntries.Include(e => e.CompetitionEvent).Include(e => e.CompetitionEvent.Competition).Include(e => e.CompetitionEvent.Event)
				.FirstOrDefaultAsync(e => e.CompetitionEventId == competitionEventId && e.MemberId == memberId && (getCompletedRides || !rides.Contains(e.EventEntryId)));
			// If no starting entry is found, the result is an empty list and not null.
			if (entry == null)
			{
				return new List<EventEntry>();
			}
			// Both branches keep the member, event and rodeo of the starting entry. For a starting
			// entry in go 2, true returns go 2 and every later go, while false returns go 2 only.
			// The false branch does not filter out entries that have rides.
			var entries = getCompletedRides ? 
				await uow.EventEntries.Include(e => e.CompetitionEvent).Include(e => e.CompetitionEvent.Competition).Include(e => e.CompetitionEvent.Event).Include(e => e.TurnoutData)
					.Where(e => e.MemberId == memberId && e.CompetitionEvent.EventId == entry.CompetitionEvent.EventId 
							&& e.CompetitionEvent.GoNumber >= entry.CompetitionEvent.GoNumber && e.RodeoId == entry.RodeoId).ToListAsync() 
				: await uow.EventEntries.Include(e => e.CompetitionEvent).Include(e => e.CompetitionEvent.Competition).Include(e => e.CompetitionEvent.Event).Include(e => e.TurnoutData)
					.Where(e => e.MemberId == memberId && e.CompetitionEvent.EventId == entry.CompetitionEvent.EventId 
							&& e.CompetitionEvent.GoNumber == entry.CompetitionEvent.GoNumber && e.RodeoId == entry.RodeoId).ToListAsync();
			return entries;
		}

		public async Task<ReplacementHistory> GetReplacementHistory(int activeRodeoId, int memberId, bool includeMember2 = false)
		{
			var uow = UnitOfWork;
			// With includeMember2 set, a record naming the member as MemberId2 also matches,
			// limited to activeRodeoId like the MemberId1 case.
			var history = await uow.ReplacementHistories.Include(r => r.Member1).Include(r => r.Member2).Include(r => r.Team1).Include(r => r.Team2).Include(r => r.CompetitionEvent).FirstOrDefaultAsync(r => r.RodeoId == activeRodeoId && (r.MemberId1 == memberId || (includeMember2 && r.MemberId2 == memberId)));
			if (history != null)
			{

				// Team members are queried separately, with each Member included, and assigned
				// onto the loaded teams.
				history.Team1.Members = await uow.TeamMembers.Include(t => t.Member).Where(t => t.TeamId == history.TeamId1).ToListAsync();
				history.Team2.Members = await uow.TeamMembers.Include(t => t.Member).Where(t => t.TeamId == history.TeamId2).ToListAsync();
			}
			return history;
		}
		/// <summary>
		/// The selectedCompetitionCompetitionId argument is stored as CompetitionEventId, and
		/// ReplacementTime uses local time.
		/// </summary>
		private ReplacementHistory BuildHistory(Member originalMember, int selectedCompetitionCompetitionId, Member newMember, int rodeoId, int teamId, int newTeamId)
		{
			var replacementHistory = new ReplacementHistory
			{
				RodeoId = rodeoId,
				CompetitionEventId = selectedCompetitionCompetitionId,
				MemberId1 = originalMember.MemberId,
				MemberId2 = newMember.MemberId,
				ReplacementTime = DateTime.Now,
				TeamId1 = teamId,
				TeamId2 = newTeamId
			};
			return replacementHistory;
		}
	}
}
