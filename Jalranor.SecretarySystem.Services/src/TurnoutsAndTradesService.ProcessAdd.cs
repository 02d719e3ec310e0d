/*
 * Adds the people named by one turnout or trade item to a rodeo event. Each person can be added to
 * the event itself, to a team when the move is a team move, and to an event entry placed at a
 * computed running position. ProcessAdd refuses to act once any ride result exists for the event's
 * competition events. It then gathers the item's own member and its related persons, creating
 * Member records for those not yet found. The caller's lists of members, contestants, team
 * members, contestant events and event entries are updated in place as records are written, so
 * later steps and later items see them. Most failures record a message on the item and return at
 * once, and writes made before that point are not undone here.
 */
using Caliburn.Micro;
using Jalranor.Common;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
namespace Jalranor.SecretarySystem.Services
{
    public partial class TurnoutsAndTradesService : ServiceBase, Contracts.ITurnoutsAndTradesService
    {
        /// <summary>
        /// Does nothing unless the item's move is an add. members, contestants, teamMembers,
        /// existingContestantEvents and existingEventEntries are shared working state that gains
        /// the records created here. compEvents and rideResults are only read. GetMappedChildEvents
        /// supplies the event ids that count as this event, both when looking for ride results and
        /// when deciding whether a contestant is already in the event.
        /// </summary>
        private async Task ProcessAdd(int rodeoId, TurnoutListServiceModel nextItem, string processMsg, List<EventEntry> existingEventEntries, List<CompetitionEvent> compEvents, List<RodeoContestantModel> contestants, List<Member> members, string eventString,
            CardTypeIds defaultCardTypeId, List<TeamMember> teamMembers, List<Event> events, List<ContestantEvent> existingContestantEvents, List<RideResult> rideResults)
        {
            // peepsToAdd, contestantNumbersToAdd and teamIdsToAdd are parallel lists. Index i of
            // each belongs to the same person, who has no Member record yet, so they must always
            // be appended together.
            var peepsToAdd = new List<PersonModel>();
            var contestantNumbersToAdd = new List<int>();
            var teamIdsToAdd = new List<int>();
            // Maps each person who already has a Member to that member, their contestant number
            // and the team id to use. Duplicates are tested with ContainsKey, so that test depends
            // on how PersonModel compares.
            var personLookup = new Dictionary<PersonModel, Tuple<Member, int, int>>();
            var eventIds = EventService.GetMappedChildEvents(nextItem.EventId);
            if (nextItem.MoveItem.IsAdd)
            {
                var teamId = 0;
                // A ride result counts only when it belongs to a competition event whose event is
                // one of the mapped child events, and it carries a ride code or a recorded ride.
                // The competition event id list is rebuilt for each ride result.
                var rideResultsForCurrentComps = rideResults.Where(x =>
                {
                    if (x.CompetitionEventId.HasValue)
                    {
                        if (compEvents.Where(y => eventIds.Contains(y.EventId)).Select(d => d.CompetitionEventId).ToList().Contains(x.CompetitionEventId.Value))
                        {
                            if (x.RideCodeId.HasValue || x.HasRide())
                                return true;
                        }
                    }
                    return false;
                }).ToList();
                // Any matching result already has a ride code or a recorded ride, so the first one
                // found always sets the flag.
                var rideResultsSpotted = false;
                if (rideResultsForCurrentComps != null && rideResultsForCurrentComps.Any())
                {
                    foreach (var nextResult in rideResultsForCurrentComps)
                    {
                        if (nextResult.HasRide() || nextResult.RideCodeId.HasValue)
                        {
                            rideResultsSpotted = true;
                            break;
                        }
                    }
                }
                // Once any ride exists the event is treated as started, and nobody from the item
                // is added, not even people who are missing from it.
                if (rideResultsSpotted)
                {
                    AddErrorMessageToProcessItem(nextItem, $"Skipped processing {nextItem.Description}, could not add Member(s) to the Event as it appears to have already started");
                    return;
                }

                // Each tuple holds a member number, a card type and the ids of the teams found for
                // a member in members and teamMembers. A null team list becomes an empty one, so
                // the intersection below never meets null.
                var personTeamIds = new List<Tuple<int, CardTypeIds, List<int>>>();
                if (nextItem.MoveItem.IsTeamMove)
                {
                    // A member number of zero leaves the item's own member out of the team search.
                    if (nextItem.MoveItem.MemberNumber > 0)
                    {
                        var teamIds = FindTeamsForMember(nextItem.MoveItem.PersonId, nextItem.MoveItem.MemberNumber, nextItem.MoveItem.MemberCardTypeId ?? CardTypeIds.JALRANORCard, members, teamMembers);
                        personTeamIds.Add(new Tuple<int, CardTypeIds, List<int>>(nextItem.MoveItem.MemberNumber, nextItem.MoveItem.MemberCardTypeId ?? CardTypeIds.JALRANORCard, teamIds ?? new List<int>()));
                    }
                    if (nextItem.RelatedPersonModels?.Any() == true)
                    {
                        foreach (var contestant in nextItem.RelatedPersonModels)
                        {
                            // Skips a related person whose member number and card type match a
                            // tuple already in the list.
                            if (!personTeamIds.Any(x => x.Item1 == contestant.MemberNumber && x.Item2 == contestant.CardTypeId))
                            {
                                var teamIds = FindTeamsForMember(contestant.ZensavanId, contestant.MemberNumber, contestant.CardTypeId, members, teamMembers);
                                personTeamIds.Add(new Tuple<int, CardTypeIds, List<int>>(nextItem.MoveItem.MemberNumber, nextItem.MoveItem.MemberCardTypeId ?? CardTypeIds.JALRANORCard, teamIds ?? new List<int>()));
                            }
                        }
                    }
                    // The team everyone shares is found by intersection. It starts from the first
                    // non-empty team list and intersects each later non-empty one, and empty lists
                    // are skipped rather than clearing the result. Example: {5,7}, {}, {7,9} gives
                    // {5,7}, then {7}, so teamId becomes 7.
                    var commonTeamIds = personTeamIds.FirstOrDefault(x => x.Item3 != null && x.Item3.Count > 0)?.Item3 ?? new List<int>();
                    if (personTeamIds.Count > 1)
                    {
                        for (var i = 1; i < personTeamIds.Count; i++)
                        {
                            if (personTeamIds[i].Item3?.Any() == true)
                            {
                                commonTeamIds = commonTeamIds.Intersect(personTeamIds[i].Item3).ToList();
                            }
                        }
                    }
                    // FirstOrDefault yields 0 when no team is common or no list had teams, and 0
                    // later triggers creating a new team.
                    teamId = commonTeamIds.FirstOrDefault();
                }

                if (nextItem.RelatedPersonModels?.Any() == true)
                {
                    var ctr = 0;
                    foreach (var contestant in nextItem.RelatedPersonModels)
                    {
                        var contestantNumber = 0;
                        // Related persons are paired by position with
                        // RelatedPersonContestantNumbers. A person past the end of that list gets
                        // contestant number 0; with three persons and two numbers, the third gets
                        // 0.
                        if (ctr < nextItem.RelatedPersonContestantNumbers.Count)
                        {
                            contestantNumber = nextItem.RelatedPersonContestantNumbers[ctr];
                        }
                        // People without a Member go to the add lists, once per member number and
                        // card type. People with one go into personLookup with the shared teamId.
                        var foundMember = FindMember(contestant.ZensavanId, contestant.MemberNumber, contestant.CardTypeId, members);
                        if (foundMember == null)
                        {
                            if (!peepsToAdd.Any(x => x.MemberNumber == contestant.MemberNumber && x.CardTypeId == contestant.CardTypeId))
                            {
                                peepsToAdd.Add(contestant);
                                contestantNumbersToAdd.Add(contestantNumber);
                                teamIdsToAdd.Add(teamId);
                            }
                        }
                        else if (!personLookup.ContainsKey(contestant))
                        {
                            personLookup.Add(contestant, new Tuple<Member, int, int>(foundMember, contestantNumber, teamId));
                        }
                        ctr++;
                    }
                }
                // JALRANOR and Unsanctioned count as one card family. The item's own member is
                // then not added twice when the related list holds them under the other of the two
                // card types.
                var jalranorCardTypeIds = new List<CardTypeIds>(new[] { CardTypeIds.JALRANORCard, CardTypeIds.Unsanctioned });
                var isJalranor = jalranorCardTypeIds.Contains(nextItem.MoveItem.MemberCardTypeId.GetValueOrDefault());
                // The item's own member is handled here only if neither personLookup nor
                // peepsToAdd already holds the same member number with a matching card type.
                // Within the JALRANOR family either card type matches; outside it the card type
                // must be equal.
                if (!personLookup.Any(x => x.Key.MemberNumber == nextItem.MemberNumber && ((isJalranor && jalranorCardTypeIds.Contains(x.Key.CardTypeId)) || (!isJalranor && x.Key.CardTypeId == nextItem.MoveItem.MemberCardTypeId)))
                    && !peepsToAdd.Any(x => x.MemberNumber == nextItem.MemberNumber && ((isJalranor && jalranorCardTypeIds.Contains(x.CardTypeId)) || (!isJalranor && x.CardTypeId == nextItem.MoveItem.MemberCardTypeId)))
                )
                {
                    var zensavanId = nextItem.MoveItem.PersonId;
                    var memberNumber = nextItem.MemberNumber;
                    // A missing card type is treated as JALRANORCard both for the lookup and for
                    // the new person record.
                    var foundMember = FindMember(zensavanId, memberNumber, nextItem.MoveItem.MemberCardTypeId ?? CardTypeIds.JALRANORCard, members);
                    if (foundMember == null)
                    {
                        // A person with no Member gets a minimal record: empty name parts and
                        // PublishName from the move item. The organization is chosen from the card
                        // type, and JALRANOR, Unsanctioned, a missing card type or any card type
                        // not listed all fall to JALRANOR.
                        var newPerson = new PersonModel
                        {
                            MemberNumber = nextItem.MoveItem.MemberNumber,
                            CardTypeId = nextItem.MoveItem.MemberCardTypeId ?? CardTypeIds.JALRANORCard,
                            PublishName = nextItem.MoveItem.Name,
                            LastName = "",
                            FirstName = "",
                            MiddleName = "",
                            Nickname = "",
                            OrganizationId = ((nextItem.MoveItem.MemberCardTypeId == CardTypeIds.JALRANORCard) || (nextItem.MoveItem.MemberCardTypeId == CardTypeIds.Unsanctioned)) ? OrganizationIds.JALRANOR :
                            ((nextItem.MoveItem.MemberCardTypeId == CardTypeIds.WPCA) || (nextItem.MoveItem.MemberCardTypeId == CardTypeIds.WPCAPermit)) ? OrganizationIds.WPCA :
                            (nextItem.MoveItem.MemberCardTypeId == CardTypeIds.RSS) ? OrganizationIds.RSS :
                            ((nextItem.MoveItem.MemberCardTypeId == CardTypeIds.Headstall) || (nextItem.MoveItem.MemberCardTypeId == CardTypeIds.HeadstallPermit)) ? OrganizationIds.Headstall : OrganizationIds.JALRANOR,
                            ZensavanId = nextItem.MoveItem.PersonId
                        };
                        peepsToAdd.Add(newPerson);
                        // The own member uses the move item's ContestantNumber, not a number from
                        // RelatedPersonContestantNumbers.
                        contestantNumbersToAdd.Add(nextItem.MoveItem.ContestantNumber);
                        teamIdsToAdd.Add(teamId);
                    }
                    else
                    {
                        // The key built for an existing own member holds only number, card type,
                        // ZensavanId and name, which is all the later steps read from it.
                        var newPerson = new PersonModel
                        {
                            MemberNumber = nextItem.MoveItem.MemberNumber,
                            CardTypeId = nextItem.MoveItem.MemberCardTypeId ?? CardTypeIds.JALRANORCard,
                            ZensavanId = nextItem.MoveItem.PersonId,
                            PublishName = nextItem.MoveItem.Name
                        };
                        if (!personLookup.ContainsKey(newPerson))
                        {
                            personLookup.Add(newPerson, new Tuple<Member, int, int>(foundMember, nextItem.MoveItem.ContestantNumber, teamId));
                        }
                    }
                }
                if (peepsToAdd.Any())
                {
                    // AddMembers receives the three parallel lists together. A failure stops the
                    // item before anyone is placed in the event, team or event entry.
                    var result = await AddMembers(rodeoId, peepsToAdd, contestantNumbersToAdd, teamIdsToAdd);
                    if (!result.Success)
                    {
                        AddErrorMessageToProcessItem(nextItem, $"Skipped processing {nextItem.Description}, could not add Member(s): {result.ErrorMessage?.Trim() ?? "Unknown Error"}");
                        return;
                    }
                    else
                    {
                        nextItem.ProcessedSummaryMessages.Add($"Successfully added Contestant records in {eventString} for Member #s {string.Join(", ", peepsToAdd.Select(x => x.MemberNumber).ToList())}s");
                    }
                    // New members are read back by member number and appended to the caller's
                    // members list. FindMember below can then resolve them, and later items reuse
                    // them without adding them again.
                    var newMemberList = await ContestantService.GetMembersByMemberNumber(rodeoId, peepsToAdd.Select(x => x.MemberNumber).ToList());
                    if (newMemberList != null && newMemberList.Any())
                    {
                        members.AddRange(newMemberList);
                    }
                    // The same index pairs each added person with its contestant number and team
                    // id, and a missing slot falls back to 0. A person still not found after the
                    // add ends processing for the whole item.
                    var ctr = 0;
                    foreach (var personToAdd in peepsToAdd)
                    {
                        var contestantNumber = 0;
                        if (ctr < contestantNumbersToAdd.Count)
                        {
                            contestantNumber = contestantNumbersToAdd[ctr];
                        }
                        var teamIdToUse = 0;
                        if (ctr < teamIdsToAdd.Count)
                        {
                            teamIdToUse = teamIdsToAdd[ctr];
                        }
                        var foundMember = FindMember(personToAdd.ZensavanId, personToAdd.MemberNumber, personToAdd.CardTypeId, members);
                        if (foundMember != null)
                        {
                            // Unlike the ContainsKey tests above, duplicates here are recognized
                            // by member number and card type.
                            if (!personLookup.Any(x => x.Key.MemberNumber == personToAdd.MemberNumber && x.Key.CardTypeId == personToAdd.CardTypeId))
                            {
                                personLookup.Add(personToAdd, new Tuple<Member, int, int>(foundMember, contestantNumber, teamIdToUse));
                            }
                        }
                        else
                        {
                            AddErrorMessageToProcessItem(nextItem, $"Skipped processing {nextItem.Description}, Member #{personToAdd.MemberNumber} not found after attempting to add them");
                            return;
                        }
                        ctr++;
                    }
                }
                // These flags are never reset inside the loop. The closing "already in this Event"
                // message therefore appears only while every person handled so far was already in
                // both the event and an event entry.
                var anyNotInEvent = false;
                var anyNotInEventEntry = false;
                foreach (var personEntry in personLookup)
                {
                    var rodeoContestant = FindRodeoContestant(personEntry.Key.ZensavanId, personEntry.Key.MemberNumber, personEntry.Key.CardTypeId, contestants, members);
                    EventEntry findEventEntry = null;
                    var isInEvent = false;
                    var isInEventEntry = false;
                    if (rodeoContestant != null)
                    {
                        // Looks for this member's event entry for the item's event and original go
                        // number among existingEventEntries and compEvents. A person with no rodeo
                        // contestant counts as in neither the event nor an entry.
                        findEventEntry = FindEventEntry(0, rodeoContestant?.Contestant?.MemberId ?? 0, nextItem.EventId, nextItem.MoveItem.OriginalGoNumber, 0, existingEventEntries, compEvents);
                        // With an entry found, being in the event means the contestant's event
                        // list holds that entry's event. Without one, any of the mapped child
                        // events counts.
                        isInEvent = findEventEntry == null ? rodeoContestant.ContestantEventList?.Any(x => eventIds.Contains(x.EventId)) == true : rodeoContestant.ContestantEventList?.Any(x => x.EventId == findEventEntry.CompetitionEvent.EventId) == true;
                        // An entry counts only when it has a stored id above zero.
                        isInEventEntry = findEventEntry != null && findEventEntry.EventEntryId > 0;
                    }
                    if (!isInEvent)
                    {
                        anyNotInEvent = true;
                    }
                    if (!isInEventEntry)
                    {
                        anyNotInEventEntry = true;
                    }
                    var member = personEntry.Value.Item1;
                    ContestantEvent addedContestantEvent = null;
                    var actualAddEventId = nextItem.EventId;
                    // The unknown position event is turned into a concrete one. The item's own
                    // member gets the JALRANOR rigged position and everyone else gets the ACHA
                    // one. A member with no lookup falls to the second case.
                    if (actualAddEventId == EventIds.UnknownPositionEvent)
                    {
                        if (nextItem.MemberNumber == member?.MemberNumber)
                            actualAddEventId = EventIds.RaggedyJalranorRiggedPosition;
                    }
                    if (actualAddEventId == EventIds.UnknownPositionEvent)
                    {
                        if (nextItem.MemberNumber != member?.MemberNumber)
                            actualAddEventId = EventIds.RaggedyAchaRiggedPosition;
                    }
                    // Item2 is the contestant number paired with this person when they were put
                    // into personLookup.
                    var nextContestantNum = personEntry.Value.Item2;
                    // Reads the member's current contestant events from the service and creates a
                    // new one only when none has the target event id. Otherwise the existing one
                    // is reused. Fees are created only for a newly added contestant event.
                    if (!isInEvent)
                    {
                        if (member == null)
                        {
                            AddErrorMessageToProcessItem(nextItem, $"Skipped processing {nextItem.Description}, could not find Member #{nextItem.MemberNumber} to add to Event");
                            return;
                        }
                        ContestantEvent newContestantEvent = null;
                        // Reading, adding, fee creation and logging share this catch. A failure in
                        // CreateFees therefore stops the item after the contestant event from the
                        // preceding Add has already been written.
                        try
                        {
                            var allEvents = await ContestantEventService.GetEventsForContestant(rodeoId, member.MemberId);
                            if (allEvents?.Any(e => e.EventId == actualAddEventId) != true)
                            {
                                newContestantEvent = new ContestantEvent
                                {
                                    ContestantNumber = nextContestantNum,
                                    EventId = actualAddEventId,
                                    MemberId = member.MemberId,
                                    RodeoId = rodeoId,
                                    Unofficial = false
                                };
                                await ContestantEventService.Add(newContestantEvent);
                                await CreateFees(rodeoId, member, actualAddEventId);
                                Jalranor.Common.Logging.LoggerService.Instance.Log(LogLevel.Debug, LogTaskType.TurnoutTradeProcessLog, $"Added Contestant {nextContestantNum} to  event {actualAddEventId}.", "TurnoutsAndTradesService", "ProcessAdd", newContestantEvent);
                            }
                            else
                            {
                                addedContestantEvent = allEvents?.FirstOrDefault(x => x.EventId == actualAddEventId);
                            }
                        }
                        catch (Exception ex)
                        {
                            AddErrorMessageToProcessItem(nextItem, $"Skipped processing {nextItem.Description}, error creating Contestant Event record for Member #{nextItem.MemberNumber}: {ex.Message}");
                            Jalranor.Common.Logging.LoggerService.Instance.Error(LogTaskType.Services, ex, "Error adding 'Contestant Event'", rodeoId, newContestantEvent);
                            return;
                        }
                        // Only a contestant event that has an id after Add is recorded in
                        // existingContestantEvents, and only once per id.
                        if (newContestantEvent != null && newContestantEvent.ContestantEventId > 0)
                        {
                            if (!existingContestantEvents.Any(x => x.ContestantEventId == newContestantEvent.ContestantEventId))
                            {
                                existingContestantEvents.Add(newContestantEvent);
                            }
                            addedContestantEvent = newContestantEvent;
                        }
                        // The contestant's event list gains the added event. When the contestant
                        // event carries no loaded Event, a bare Event holding only its id is used,
                        // and that id is 0 when nothing was added. A person with no rodeo
                        // contestant yet gets a new RodeoContestantModel appended to contestants.
                        rodeoContestant = FindRodeoContestant(personEntry.Key.ZensavanId, personEntry.Key.MemberNumber, personEntry.Key.CardTypeId, contestants, members);
                        if (rodeoContestant != null)
                        {
                            if (rodeoContestant.ContestantEventList == null)
                            {
                                rodeoContestant.ContestantEventList = new List<Event>();
                            }
                            rodeoContestant.ContestantEventList.Add(addedContestantEvent?.Event ?? new Event { EventId = addedContestantEvent?.EventId ?? 0 });
                        }
                        else
                        {
                            var newRodeoContestant = new RodeoContestantModel
                            {
                                RodeoId = rodeoId,
                                Contestant = member,
                                ContestantEventList = new List<Event> { addedContestantEvent?.Event ?? new Event { EventId = addedContestantEvent?.EventId ?? 0 } },
                                ContestantNumber = addedContestantEvent?.ContestantNumber ?? 0,
                                EventEntryData = new List<EventEntry>()
                            };
                            contestants.Add(newRodeoContestant);
                        }
                    }
                    // teamId belongs to the whole call. The first person for whom no common team
                    // exists creates the team, and every later person in the loop joins that same
                    // team.
                    if (nextItem.MoveItem.IsTeamMove)
                    {
                        if (member == null)
                        {
                            AddErrorMessageToProcessItem(nextItem, $"Skipped processing {nextItem.Description}, could not find Member #{nextItem.MemberNumber} to add to Team");
                            return;
                        }
                        Team newTeam = null;
                        if (teamId == 0)
                        {
                            var emptyTeamMemberList = new List<TeamMember>();
                            // The team is created empty, and members are added below one at a time
                            // through AddMemberToTeam.
                            newTeam = await TeamService.CreateTeam(rodeoId, emptyTeamMemberList, TeamTypeIds.Event);
                            if (newTeam != null && newTeam.TeamId > 0)
                            {
                                teamId = newTeam.TeamId;
                                nextItem.ProcessedSummaryMessages.Add($"Successfully added Team for {eventString} with Member #{member.MemberNumber}");
                            }
                            else
                            {
                                AddErrorMessageToProcessItem(nextItem, $"Skipped processing {nextItem.Description}, Error adding new Team for {eventString} with Member #{member.MemberNumber}");
                                return;
                            }
                        }
                        // The item takes the team id and number only when it has none yet. The
                        // number comes from a loaded team member of that team, else from the team
                        // just created, else 0.
                        if (nextItem.TeamId == 0)
                        {
                            nextItem.TeamId = teamId;
                        }
                        if (nextItem.TeamNumber == 0)
                        {
                            // Takes the number from the first member of team teamId that has a
                            // Team loaded.
                            var existingTeamMember = teamMembers?.FirstOrDefault(x => x.Team != null && x.TeamId == teamId);
                            nextItem.TeamNumber = existingTeamMember?.Team?.Number ?? newTeam?.Number ?? 0;
                        }
                        // Skipped when the member is already on this team. Otherwise the sequence
                        // is one past the members this team already has in teamMembers; a team
                        // holding 2 members gives sequence 3.
                        if (teamMembers.FirstOrDefault(x => x.MemberId == member.MemberId && x.TeamId == teamId) == null)
                        {
                            var count = teamMembers.Where(x => x.TeamId > 0 && x.TeamId == teamId)?.Count() ?? 0;
                            var sequenceId = count + 1;
                            var eventId = nextItem.EventId;
                            // For the unknown position event the sequence is fixed instead: the
                            // item's own member gets the JALRANOR rigged position at sequence 1,
                            // and anyone else gets the ACHA one at sequence 2.
                            if (eventId == EventIds.UnknownPositionEvent && nextItem.MemberNumber == member.MemberNumber)
                            {
                                eventId = EventIds.RaggedyJalranorRiggedPosition;
                                sequenceId = 1;
                            }
                            if (eventId == EventIds.UnknownPositionEvent && nextItem.MemberNumber != member.MemberNumber)
                            {
                                eventId = EventIds.RaggedyAchaRiggedPosition;
                                sequenceId = 2;
                            }
                            var newTeamMember = new TeamMember
                            {
                                EventId = eventId,
                                MemberId = member.MemberId,
                                SequenceNumber = sequenceId,
                                TeamId = teamId
                            };
                            var reTeamMember = await TeamService.AddMemberToTeam(rodeoId, newTeamMember);
                            if (reTeamMember != null && reTeamMember.TeamMemberId > 0)
                            {
                                nextItem.ProcessedSummaryMessages.Add($"Successfully added Team Member record for {eventString} Member #{member.MemberNumber} Team Id {teamId}");
                                // Appending the returned record makes the next person's sequence
                                // count include this one.
                                teamMembers.Add(reTeamMember);
                            }
                            else
                            {
                                AddErrorMessageToProcessItem(nextItem, $"Skipped processing {nextItem.Description}, Error adding Team Member record for {eventString} Member #{member.MemberNumber} Team Id {teamId}");
                                return;
                            }
                        }
                    }
                    if (!isInEventEntry)
                    {
                        if (member == null)
                        {
                            AddErrorMessageToProcessItem(nextItem, $"Skipped processing {nextItem.Description}, could not find Member #{nextItem.MemberNumber} to add to Event Entry");
                            return;
                        }
                        // Candidate competition events must match the item's event id exactly, not
                        // the mapped child events. They must also match the original go number,
                        // and the original performance number compared as text with
                        // CompetitionNumber.
                        var findExistingCompEvents = compEvents.Where(x => (x.EventId == nextItem.EventId)
                                    && x.GoNumber == nextItem.MoveItem.OriginalGoNumber
                                    && x.Competition.CompetitionNumber == nextItem.MoveItem.OriginalPerfNumber.ToString())?.ToList() ?? new List<CompetitionEvent>();
                        // The first candidate is the default target, and it is replaced below when
                        // a same-spot entry or FigureOutSections picks another.
                        CompetitionEvent findCompEvent = findExistingCompEvents.FirstOrDefault();
                        var relevantCompEventIds = findExistingCompEvents?.Select(x => x.CompetitionEventId).ToList() ?? new List<int>();
                        var goPosition = nextItem.MoveItem.TradeGoPosition;
                        var competitionPosition = nextItem.MoveItem.OriginalCompetitionPosition;
                        var compEventId = findCompEvent?.CompetitionEventId ?? 0;
                        // Only entries with a competition position above 0 count toward the
                        // current end of the running order.
                        var relevantEventEntries = existingEventEntries.Where(x => x.CompetitionEventId.HasValue && relevantCompEventIds.Contains(x.CompetitionEventId.Value) && x.CompetitionPosition > 0)?.ToList();
                        // maxCompPosition is the highest competition position among those entries.
                        // maxGoPosition is the go position of an entry at that position, or 0 when
                        // there are no entries.
                        var maxCompPosition = (relevantEventEntries?.Any() == true) ? relevantEventEntries.Max(x => x.CompetitionPosition) : 0;
                        var maxGoPosition = relevantEventEntries?.FirstOrDefault(x => x.CompetitionPosition == maxCompPosition)?.GoPosition ?? 0;
                        // A zero original position means append to the end. With the last entry at
                        // competition 10, go 8, the person gets competition 11, go 9. These values
                        // are written back onto the move item.
                        if (nextItem.MoveItem.OriginalCompetitionPosition == 0)
                        {
                            nextItem.MoveItem.OriginalCompetitionPosition = maxCompPosition + 1;
                            nextItem.MoveItem.OriginalGoPosition = maxGoPosition + 1;
                        }
                        // If another entry already holds the target competition position, the new
                        // entry takes that entry's go position, competition position and
                        // competition event.
                        var existingSameSpotEvent = existingEventEntries.FirstOrDefault(x => x.CompetitionEventId.HasValue && relevantCompEventIds.Contains(x.CompetitionEventId.Value) && x.CompetitionPosition == nextItem.MoveItem.OriginalCompetitionPosition);
                        if (existingSameSpotEvent != null)
                        {
                            goPosition = existingSameSpotEvent.GoPosition;
                            competitionPosition = existingSameSpotEvent.CompetitionPosition;
                            compEventId = existingSameSpotEvent.CompetitionEventId ?? compEventId;
                            findCompEvent = findExistingCompEvents.FirstOrDefault(x => x.CompetitionEventId == compEventId);
                        }
                        else
                        {
                            // Otherwise the go position is shifted back from the last entry by the
                            // same gap as the competition position, and competitionPosition equals
                            // the original position. Example: last entry at 10, go 8, and original
                            // 7 give a difference of 3, so competition 7 and go 5. Original 11
                            // gives -1, so competition 11 and go 9.
                            var addOnDifference = maxCompPosition - nextItem.MoveItem.OriginalCompetitionPosition;
                            competitionPosition = maxCompPosition - addOnDifference;
                            goPosition = maxGoPosition - addOnDifference;
                        }
                        nextItem.MoveItem.TradeGoPosition = goPosition;
                        nextItem.MoveItem.TradeCompetitionPosition = competitionPosition;
                        // With more than one matching competition event, FigureOutSections picks
                        // the go position and competition event. A false result ends the item here
                        // without a message from this method.
                        if (findExistingCompEvents != null && findExistingCompEvents.Count() > 1)
                        {
                            int returnGoPosition = 0;
                            int returnCompPosition = 0;
                            CompetitionEvent returnCompEvent = null;
                            int returnCompEventId = 0;
                            if (!FigureOutSections(nextItem, nextItem.MoveItem.OriginalGoNumber, competitionPosition, eventString, existingSameSpotEvent, findExistingCompEvents, existingEventEntries, out returnGoPosition, out returnCompEvent, out returnCompEventId))
                            {
                                return;

                            }
                            goPosition = returnGoPosition;
                            findCompEvent = returnCompEvent;
                            compEventId = returnCompEventId;
                        }
                        // Go positions below 1 are raised to 1. Original 2 against a last entry at
                        // 10, go 8, gives go 0, stored as 1.
                        if (goPosition < 1)
                        {
                            goPosition = 1;
                        }
                        if (goPosition > 0)
                        {
                            nextItem.MoveItem.TradeGoPosition = goPosition;
                        }
                        if (competitionPosition > 0)
                        {
                            nextItem.MoveItem.TradeCompetitionPosition = competitionPosition;
                        }
                        // Ends the item when no competition event matched the event, go and
                        // performance.
                        if (findCompEvent == null)
                        {
                            AddErrorMessageToProcessItem(nextItem, $"Skipped processing {nextItem.Description}, could not locate a corresponding Competition Event record for {eventString} Go {nextItem.MoveItem.OriginalGoNumber} Perf/Slack #{nextItem.MoveItem.TradePerfNumber}");
                            return;
                        }
                        // The entry is stored at placeholder position 9999 for both competition
                        // and go position, with the computed positions kept as its originals.
                        // MoveToPosition then moves it to the trade positions. A MemberId,
                        // CompetitionEventId or TeamId of 0 is stored as null.
                        var eventEntryToAdd = new EventEntry
                        {
                            EventEntryId = 0,
                            MemberId = member.MemberId != 0 ? member.MemberId : (int?)null,
                            CompetitionEventId = findCompEvent.CompetitionEventId != 0 ? findCompEvent.CompetitionEventId : (int?)null,
                            OriginalCompetitionEventId = findCompEvent.CompetitionEventId != 0 ? findCompEvent.CompetitionEventId : (int?)null,
                            RodeoId = rodeoId,
                            CompetitionPosition = 9999,
                            OriginalCompetitionPosition = competitionPosition,
                            OriginalGoPosition = goPosition,
                            GoPosition = 9999,
                            TeamId = teamId != 0 ? teamId : (int?)null,
                            IsFeatured = false,
                            OldMemberId = null,
                            ZensavanId = 0,
                            StockId = null,
                            TurnoutCodeId = null
                        };
                        var newEE = await EventEntryService.AddEventEntry(eventEntryToAdd, rodeoId, true, false);
                        if (newEE != null && newEE.EventEntryId > 0)
                        {
                            nextItem.ProcessedSummaryMessages.Add($"Successfully added Event Entry record for {eventString} Member #{member.MemberNumber} Go {nextItem.MoveItem.OriginalGoNumber}");
                            try
                            {
                                // The last argument is true only for go 1. A failed move records a
                                // message but does not return, so the new entry is still added to
                                // existingEventEntries and later persons are still processed.
                                await EventEntryService.MoveToPosition(newEE, findCompEvent.CompetitionEventId, nextItem.MoveItem.TradeCompetitionPosition, nextItem.MoveItem.TradeGoPosition, nextItem.MoveItem.OriginalGoNumber == 1);
                                nextItem.ProcessedSummaryMessages.Add($"Successfully updated Position of Event Entry record for {eventString} Member #{member.MemberNumber} Go {nextItem.MoveItem.OriginalGoNumber} to {nextItem.MoveItem.TradeCompetitionPosition}");
                            }
                            catch (Exception ex)
                            {
                                AddErrorMessageToProcessItem(nextItem, $"Skipped processing {nextItem.Description}, Error moving the new Event Entry record for {eventString} Go {nextItem.MoveItem.OriginalGoNumber} Member #{nextItem.MemberNumber} to the correct position: {ex.Message}");
                            }
                            existingEventEntries.Add(newEE);
                        }
                        else
                        {
                            AddErrorMessageToProcessItem(nextItem, $"Skipped processing {nextItem.Description}, could not Add an Event Entry record for {eventString} Go {nextItem.MoveItem.OriginalGoNumber} Member #{nextItem.MemberNumber}");
                            // A failed add ends the item. Entries already added for earlier
                            // persons in this loop stay in place.
                            return;
                        }
                    }
                    // After any addition the re-found contestant's event list gains
                    // addedContestantEvent's event. It falls back to a bare Event with id 0 when
                    // no contestant event was added for this person.
                    if (!isInEvent || !isInEventEntry)
                    {
                        rodeoContestant = FindRodeoContestant(personEntry.Key.ZensavanId, personEntry.Key.MemberNumber, personEntry.Key.CardTypeId, contestants, members);
                        if (rodeoContestant != null)
                        {
                            if (rodeoContestant.ContestantEventList == null)
                            {
                                rodeoContestant.ContestantEventList = new List<Event>();
                            }
                            rodeoContestant.ContestantEventList.Add(addedContestantEvent?.Event ?? new Event { EventId = addedContestantEvent?.EventId ?? 0 });
                        }
                    }
                    else if (!anyNotInEvent && !anyNotInEventEntry)
                    {
                        nextItem.ProcessedSummaryMessages.Add($"Skipping Adding this Member to Event, they appear to already be in this Event...");
                    }
                    addedContestantEvent = null;
                }
            }
        }
    }
}
