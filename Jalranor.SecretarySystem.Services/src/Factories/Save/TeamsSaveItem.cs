/*
 * Brings a rodeo's local teams and team members in line with the downloaded score data, matching
 * teams by type and number and members by local team, mapped contestant and event. A first pass
 * updates or creates teams and finds unmatched local ones, which are deleted together with their
 * members. Changes are saved before the teams are reloaded, and a second pass then resolves parent
 * and substitution links and merges each team's members. In preview mode nothing is written, but
 * the new, updated, deleted and unchanged counts are still filled in.
 */
using Jalranor.ScoreService.Entity;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Services.Factories.Download;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System;
using System.Linq;
using Jalranor.Common.Services.Models.ScoreService;
using Jalranor.Common.Services.Models.SecretarySystemService;
using Team = Jalranor.SecretarySystem.Data.Local.Entity.Team;
using TeamMember = Jalranor.SecretarySystem.Data.Local.Entity.TeamMember;
using Member = Jalranor.ScoreService.Entity.Member;

namespace Jalranor.SecretarySystem.Services.Factories.Save
{
    public class TeamsSaveItem : SaveItemBase, ISaveItem
    {
        public TeamsSaveItem(ISecretarySystemUnitOfWork unitOfWork) : base(unitOfWork)
        {

        }

        public string Description { get { return "Teams"; } }

        /// <summary>
        /// Save Order for dependent tables from this table
        /// </summary>
        public int Order { get { return 19; } }

        /// <summary>
        /// Save All Teams
        /// </summary>
        public async Task<ServiceResponse> Save(RodeoSaveOperationArgs saveOperationArgs, CancellationToken token)
        {
            // Any exception goes to CreateError with the rodeo id, and the method still returns
            // Response instead of throwing; the summary stays unfilled if the failure comes before
            // it.
            try
            {
                // With null or empty downloaded teams the method does nothing: no local team or
                // member is deleted and the download summary is left untouched.
                if (saveOperationArgs.DownloadedRodeoData.Teams != null &&
                    saveOperationArgs.DownloadedRodeoData.Teams.Count > 0)
                {
                    // Snapshot of this rodeo's local teams, used both to match downloaded teams
                    // and to find local teams missing from the download.
                    List<Team> existingTeams = UnitOfWork.Teams.AsNoTrackingIf(saveOperationArgs.PreviewOnly).Where(x => x.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId).ToList();
                    List<int> existingTeamIds = existingTeams.Select(x => x.TeamId).ToList();

                    // Members of local teams as they were before this run; teams created here have
                    // none, so all their downloaded members become inserts.
                    List<TeamMember> existingTeamMembers = UnitOfWork.TeamMembers.AsNoTrackingIf(saveOperationArgs.PreviewOnly).Where(x => existingTeamIds.Contains(x.TeamId)).ToList();

                    List<Team> addTeams = new List<Team>();
                    // Local ids matched by some downloaded team; any local team whose id is not
                    // here is deleted.
                    List<int> findExistingTeamIDs = new List<int>();
                    // Matched teams whose fields or links changed, kept distinct so each team
                    // counts once as Updated.
                    List<int> actualUpdatedTeamIds = new List<int>();

                    // Member lists follow the same pattern as the team lists: inserts, matched
                    // local ids, and distinct updated ids.
                    List<TeamMember> addTeamMembers = new List<TeamMember>();
                    List<int> findExistingTeamMemberIDs = new List<int>();
                    List<int> actualUpdatedTeamMemberIds = new List<int>();

                    foreach (var team in saveOperationArgs.DownloadedRodeoData.Teams)
                    {
                        // Teams match on TeamTypeId plus Number, not on the score service id; with
                        // no match a blank Team with TeamId 0 is used and later inserted.
                        Team findTeam = existingTeams.FirstOrDefault(x => x.TeamTypeId == team.TeamTypeId &&
                                                                x.Number == team.Number) ?? new Team();
                        // Links are cleared on every matched team and set again in the second
                        // pass, once every team has a local id, so a parent that is itself new can
                        // be referenced.
                        findTeam.ParentTeamId = null;
                        findTeam.SubstitutionTeamId = null;
                        // Cleared links are not part of this comparison, so clearing them alone
                        // does not count a team as updated.
                        if (findTeam.RodeoId != saveOperationArgs.ExistingRodeo.RodeoId ||
                            findTeam.TeamTypeId != team.TeamTypeId ||
                            findTeam.Number != team.Number ||
                            findTeam.Name != team.Name ||
                            findTeam.LogoURL != team.LogoURL ||
                            findTeam.InitialPoints != team.InitialPoints ||
                            findTeam.Uniform != team.Uniform ||
                            findTeam.ScoreServeId != team.TeamId)
                        {
                            findTeam.RodeoId = saveOperationArgs.ExistingRodeo.RodeoId;
                            findTeam.TeamTypeId = team.TeamTypeId;
                            findTeam.Number = team.Number;
                            findTeam.Name = team.Name;
                            findTeam.LogoURL = team.LogoURL;
                            findTeam.InitialPoints = team.InitialPoints;
                            findTeam.Uniform = team.Uniform;
                            findTeam.ScoreServeId = team.TeamId;
                            // TeamId 0 marks a new team, which is counted as New rather than
                            // Updated.
                            if (findTeam.TeamId > 0 && !actualUpdatedTeamIds.Contains(findTeam.TeamId))
                            {
                                actualUpdatedTeamIds.Add(findTeam.TeamId);
                            }
                        }
                        if (findTeam.TeamId == 0)
                        {
                            addTeams.Add(findTeam);
                        }
                        else
                        {
                            findExistingTeamIDs.Add(findTeam.TeamId);
                        }
                    }
                    // In preview no inserts are queued, so new teams never reach the database.
                    if (!saveOperationArgs.PreviewOnly)
                    {
                        if (addTeams.Count > 0)
                        {
                            UnitOfWork.Teams.AddRange(addTeams);
                        }
                    }
                    // Example: local teams type 1 numbers 1 and 2 against a download of type 1
                    // numbers 1 and 3 gives number 2 removed here and number 3 in addTeams.
                    List<Team> removedTeams = existingTeams.Where(x => !findExistingTeamIDs.Contains(x.TeamId)).ToList();
                    int removedChildTeamMemberRecords = 0;
                    if (removedTeams.Count > 0)
                    {
                        List<int> teamIds = removedTeams.Select(x => x.TeamId).ToList();
                        if (teamIds.Count > 0)
                        {
                            // Members of removed teams are deleted and saved before the teams
                            // themselves, so no member row is left pointing at a deleted team.
                            List<TeamMember> delTeamMembers = UnitOfWork.TeamMembers.AsNoTrackingIf(saveOperationArgs.PreviewOnly).
                                Where(x => teamIds.Contains(x.TeamId)).ToList();
                            if (!saveOperationArgs.PreviewOnly)
                            {
                                if (delTeamMembers.Count > 0)
                                {
                                    UnitOfWork.TeamMembers.RemoveRange(delTeamMembers);
                                }
                                await UnitOfWork.SaveChangesAsync();
                            }
                            // Counted even in preview, where nothing is deleted; the total is
                            // added to the member Deleted figure.
                            removedChildTeamMemberRecords = delTeamMembers.Count;
                        }
                        if (!saveOperationArgs.PreviewOnly)
                        {
                            UnitOfWork.Teams.RemoveRange(removedTeams);
                        }
                    }
                    if (!saveOperationArgs.PreviewOnly)
                    {
                        // Persists inserts, field changes, cleared links and team removals before
                        // the reload; skipped in preview.
                        await UnitOfWork.SaveChangesAsync();
                    }

                    // Reloaded so teams inserted above are found with their stored TeamId; in
                    // preview new teams were never added, so they are not found and the else
                    // branch logs a warning for each.
                    existingTeams = UnitOfWork.Teams.AsNoTrackingIf(saveOperationArgs.PreviewOnly).Where(x => x.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId).ToList() ?? new List<Team>();

                    foreach (var team in saveOperationArgs.DownloadedRodeoData.Teams)
                    {
                        // Same type-and-number match as the first pass, now against the reloaded
                        // list.
                        Team findTeam = existingTeams.FirstOrDefault(x => x.TeamTypeId == team.TeamTypeId &&
                                                                x.Number == team.Number);
                        if (findTeam != null)
                        {
                            // Parent and substitution ids are score service TeamIds within the
                            // download; each is resolved to a downloaded team and then to the
                            // local team with the same type and number. Example: ParentTeamId 40
                            // points at downloaded team 40 of type 2 number 7, and the local team
                            // of type 2 number 7, say TeamId 12, becomes the parent.
                            Jalranor.ScoreService.Entity.Team findDownloadedParentTeam = team.ParentTeamId > 0 ? saveOperationArgs.DownloadedRodeoData.Teams.FirstOrDefault(x => x.TeamId == team.ParentTeamId) : null;
                            Jalranor.ScoreService.Entity.Team findDownloadedSubstitutionTeam = team.SubstitutionTeamId > 0 ? saveOperationArgs.DownloadedRodeoData.Teams.FirstOrDefault(x => x.TeamId == team.SubstitutionTeamId) : null;
                            if (team.ParentTeamId > 0)
                            {
                                if (findDownloadedParentTeam != null)
                                {
                                    Team findParentTeam = existingTeams.FirstOrDefault(x => x.TeamTypeId == findDownloadedParentTeam.TeamTypeId && x.Number == findDownloadedParentTeam.Number);
                                    if (findParentTeam != null && findParentTeam.TeamId > 0)
                                    {
                                        findTeam.ParentTeamId = findParentTeam.TeamId;
                                        // Since the first pass cleared the link, a team that gets
                                        // a parent here is always counted as updated, even when it
                                        // had the same parent before.
                                        if (findTeam.TeamId > 0 && !actualUpdatedTeamIds.Contains(findTeam.TeamId))
                                        {
                                            actualUpdatedTeamIds.Add(findTeam.TeamId);
                                        }
                                    }
                                    else
                                    {
                                        // Logged at error level but processing goes on; no parent
                                        // is assigned in this case.
                                        Response = AddWarningToResponseAndLog(Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID, TaskType.DOWNLOAD, LogLevel.ERROR, 
                                            $"Team #{findDownloadedParentTeam.Number} ID {findDownloadedParentTeam.TeamId}{(findDownloadedParentTeam.Name.SafeTrim() != string.Empty ? " " + findDownloadedParentTeam.Name.SafeTrim() : string.Empty)} not found in local database to set as Parent team to Team #{findTeam.Number} ID {findTeam.TeamId}{(findTeam.Name.SafeTrim() != string.Empty ? " " + findTeam.Name.SafeTrim() : string.Empty)}");
                                    }
                                }
                                else
                                {
                                    // The parent id is not among the downloaded teams, so there is
                                    // nothing to map to a local team.
                                    Response = AddWarningToResponseAndLog(Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID, TaskType.DOWNLOAD, LogLevel.ERROR,
                                            $"Team ID {team.ParentTeamId} not found in download data to set as Parent team to Team #{findTeam.Number} ID {findTeam.TeamId}{(findTeam.Name.SafeTrim() != string.Empty ? " " + findTeam.Name.SafeTrim() : string.Empty)}");
                                }
                            }
                            // Substitution links use the same two-step lookup, update counting and
                            // warnings as the parent link.
                            if (team.SubstitutionTeamId > 0)
                            {
                                if (findDownloadedSubstitutionTeam != null)
                                {
                                    Team findSubstitutionTeam = existingTeams.FirstOrDefault(x => x.TeamTypeId == findDownloadedSubstitutionTeam.TeamTypeId && x.Number == findDownloadedSubstitutionTeam.Number);
                                    if (findSubstitutionTeam != null && findSubstitutionTeam.TeamId > 0)
                                    {
                                        findTeam.SubstitutionTeamId = findSubstitutionTeam.TeamId;
                                        if (findTeam.TeamId > 0 && !actualUpdatedTeamIds.Contains(findTeam.TeamId))
                                        {
                                            actualUpdatedTeamIds.Add(findTeam.TeamId);
                                        }
                                    }
                                    else
                                    {
                                        Response = AddWarningToResponseAndLog(Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID, TaskType.DOWNLOAD, LogLevel.ERROR, 
                                            $"Team #{findDownloadedSubstitutionTeam.Number} ID {findDownloadedSubstitutionTeam.TeamId}{(findDownloadedSubstitutionTeam.Name.SafeTrim() != string.Empty ? " " + findDownloadedSubstitutionTeam.Name.SafeTrim() : string.Empty)} not found in local database to set as Substitution team for Team #{findTeam.Number} ID {findTeam.TeamId}{(findTeam.Name.SafeTrim() != string.Empty ? " " + findTeam.Name.SafeTrim() : string.Empty)}");
                                    }
                                }
                                else
                                {
                                    Response = AddWarningToResponseAndLog(Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID, TaskType.DOWNLOAD, LogLevel.ERROR,
                                            $"Team ID {team.SubstitutionTeamId} not found in download data to set as Substitution team for Team #{findTeam.Number} ID {findTeam.TeamId}{(findTeam.Name.SafeTrim() != string.Empty ? " " + findTeam.Name.SafeTrim() : string.Empty)}");
                                }
                            }

                            // Members are merged only for teams found locally, picking downloaded
                            // members by the downloaded team's score service TeamId.
                            if (saveOperationArgs.DownloadedRodeoData.TeamMembers != null && saveOperationArgs.DownloadedRodeoData.TeamMembers.Count > 0)
                            {
                                List<Jalranor.ScoreService.Entity.TeamMember> downloadedTeamMembers = saveOperationArgs.DownloadedRodeoData.TeamMembers.Where(x => x.TeamId == team.TeamId).ToList() ?? new List<Jalranor.ScoreService.Entity.TeamMember>();

                                if (downloadedTeamMembers != null && downloadedTeamMembers.Count > 0)
                                {
                                    foreach(var teamMember in downloadedTeamMembers)
                                    {
                                        // A member is merged only when its score service MemberId
                                        // maps to a local contestant with a positive MemberId;
                                        // otherwise a warning is logged and the member is skipped,
                                        // so an existing local row for it is deleted below.
                                        if (saveOperationArgs.SSToLocalContestantMapping.ContainsKey(teamMember.MemberId) &&
                                            saveOperationArgs.SSToLocalContestantMapping[teamMember.MemberId].MemberId > 0)
                                        {
                                            // Existing members match on local team, local member
                                            // and event. Example: score service member 900 mapped
                                            // to local MemberId 33 for event 5 matches the row
                                            // with this TeamId, MemberId 33 and EventId 5.
                                            TeamMember findTeamMember = existingTeamMembers.FirstOrDefault(x => x.TeamId == findTeam.TeamId && 
                                                x.MemberId == saveOperationArgs.SSToLocalContestantMapping[teamMember.MemberId].MemberId && 
                                                x.EventId == teamMember.EventId) ?? new TeamMember();
                                            if (findTeamMember.TeamId != findTeam.TeamId ||
                                                findTeamMember.MemberId != saveOperationArgs.SSToLocalContestantMapping[teamMember.MemberId].MemberId ||
                                                findTeamMember.EventId != teamMember.EventId ||
                                                findTeamMember.SequenceNumber != teamMember.SequenceNumber ||
                                                findTeamMember.ScoreServeId != teamMember.TeamMemberId)
                                            {
                                                // A blank TeamMember always differs on some field
                                                // here, so it gets all its values; an existing one
                                                // is counted as updated only when a field changed.
                                                findTeamMember.TeamId = findTeam.TeamId;
                                                findTeamMember.MemberId = saveOperationArgs.SSToLocalContestantMapping[teamMember.MemberId].MemberId;
                                                findTeamMember.EventId = teamMember.EventId;
                                                findTeamMember.SequenceNumber = teamMember.SequenceNumber;
                                                findTeamMember.ScoreServeId = teamMember.TeamMemberId;
                                                if (findTeamMember.TeamMemberId > 0 && !actualUpdatedTeamMemberIds.Contains(findTeamMember.TeamMemberId))
                                                {
                                                    actualUpdatedTeamMemberIds.Add(findTeamMember.TeamMemberId);
                                                }
                                            }
                                            // TeamMemberId 0 marks an insert; otherwise the id is
                                            // kept so the row is spared in the removal step.
                                            if (findTeamMember.TeamMemberId == 0)
                                            {
                                                addTeamMembers.Add(findTeamMember);
                                            }
                                            else
                                            {
                                                findExistingTeamMemberIDs.Add(findTeamMember.TeamMemberId);
                                            }
                                        }
                                        else
                                        {
                                            // The downloaded contestant is looked up only to
                                            // describe the warning; an empty Member is used when
                                            // none is found so the message can still be built.
                                            Member findContestant = (saveOperationArgs.DownloadedRodeoData.Contestants != null ? saveOperationArgs.DownloadedRodeoData.Contestants.FirstOrDefault(x => x.MemberId == teamMember.MemberId) : null) ?? new Member();
                                            Response = AddWarningToResponseAndLog(Response,
                                            null,
                                            saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID,
                                            TaskType.DOWNLOAD,
                                            LogLevel.ERROR,
                                            $"Contestant ID {teamMember.MemberId}: {findContestant.CardTypeId.GetDescription()} {findContestant.MemberNumber} {findContestant.FirstName.SafeTrim()} {findContestant.LastName.SafeTrim()} for Event {teamMember.EventId} not found in local database to add to Team #{findTeam.Number} ID {findTeam.TeamId}{(findTeam.Name.SafeTrim() != string.Empty ? " " + findTeam.Name.SafeTrim() : string.Empty)}");
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A downloaded team with no local match, as with every new team in
                            // preview, gets no links or members.
                            Response = AddWarningToResponseAndLog(Response,
                                            null,
                                            saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID,
                                            TaskType.DOWNLOAD,
                                            LogLevel.ERROR,
                                            $"Team #{team.Number} ID {team.TeamId}{(team.Name.SafeTrim() != string.Empty ? " " + team.Name.SafeTrim() : string.Empty)} not found in local database to add team members to");
                        }
                    }

                    // Unmatched local members are deleted, except those of removed teams, which
                    // were already deleted with their team and counted in
                    // removedChildTeamMemberRecords.
                    List<TeamMember> removedTeamMembers = existingTeamMembers.Where(x => !findExistingTeamMemberIDs.Contains(x.TeamMemberId) && !removedTeams.Any(t => t.TeamId == x.TeamId)).ToList();

                    // In preview nothing is added or removed, but the summary below still reports
                    // what would change.
                    if (!saveOperationArgs.PreviewOnly)
                    {
                        if (addTeamMembers != null && addTeamMembers.Count > 0)
                        {
                            UnitOfWork.TeamMembers.AddRange(addTeamMembers);
                        }
                        if (removedTeamMembers != null && removedTeamMembers.Count > 0)
                        {
                            UnitOfWork.TeamMembers.RemoveRange(removedTeamMembers);
                        }
                        // Final save for member inserts and removals and for the link values set
                        // in the second pass.
                        await UnitOfWork.SaveChangesAsync();
                    }

                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.Teams.PreviewOnly = saveOperationArgs.PreviewOnly;
                    // New counts teams that would be inserted, including in preview, where none
                    // actually are.
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.Teams.New = addTeams != null ? addTeams.Count : 0;
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.Teams.Updated = actualUpdatedTeamIds != null ? actualUpdatedTeamIds.Count : 0;
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.Teams.Deleted = removedTeams != null ? removedTeams.Count : 0;
                    // Unchanged counts matched teams not marked updated; in the earlier example
                    // with number 1 renamed, number 2 removed and number 3 added, this gives New
                    // 1, Updated 1, Deleted 1, Unchanged 0.
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.Teams.Unchanged = findExistingTeamIDs.Count(x => !actualUpdatedTeamIds.Contains(x));

                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.TeamMembers.PreviewOnly = saveOperationArgs.PreviewOnly;
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.TeamMembers.New = addTeamMembers != null ? addTeamMembers.Count : 0;
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.TeamMembers.Updated = actualUpdatedTeamMemberIds != null ? actualUpdatedTeamMemberIds.Count : 0;
                    // Deleted members include both unmatched members of kept teams and the members
                    // removed along with deleted teams.
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.TeamMembers.Deleted = (removedTeamMembers != null ? removedTeamMembers.Count : 0) + removedChildTeamMemberRecords;
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.TeamMembers.Unchanged = findExistingTeamMemberIDs.Count(x => !actualUpdatedTeamMemberIds.Contains(x));
                }
            }
            catch (Exception e)
            {
                // Only the rodeo id and a message prefix are passed along with the exception.
                CreateError(e, saveOperationArgs.ExistingRodeo.RodeoId, "Error in Save Teams:");
            }

            return Response;
        }
    }
}
