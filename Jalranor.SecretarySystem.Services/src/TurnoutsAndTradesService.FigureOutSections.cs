using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using System.Net.Http;
using System.Data.Entity.Core.Objects;

using Newtonsoft.Json;

using Jalranor.Common;
using Jalranor.Common.Models;
using Jalranor.Common.Enum;

using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Services.Models;
using Jalranor.SecretarySystem.Services.Contracts;

namespace Jalranor.SecretarySystem.Services
{
	#region Processing Turnouts and Trades services

	public partial class TurnoutsAndTradesService : ServiceBase, ITurnoutsAndTradesService
	{

		private bool FigureOutSections(TurnoutListServiceModel nextItem, int goNumber, int desiredCompetitionPosition, string eventString, EventEntry findExactEventEntry, List<CompetitionEvent> findCompEvents, List<EventEntry> existingEventEntries, out int tradeGoPosition, out CompetitionEvent findCompEvent, out int compEventId)
		{
			bool retVal = true;
			tradeGoPosition = 0;
			findCompEvent = null;
			compEventId = 0;

			// Section fitting only runs when there is no exact entry and more than one section.
			// Otherwise the outputs stay 0/null and true is returned.
			if (findExactEventEntry == null && findCompEvents != null && findCompEvents.Count() > 1)
			{
				var sectionNums = findCompEvents.Select(x => x.SectionNumber).ToList();
				var rangeMap = new Dictionary<int, Tuple<int, int, int, int, int, CompetitionEvent, List<EventEntry>>>(); // secN <start, end, startGo, endGo, entryCount, compEvent, eventEntries>

				foreach (var sectionNumber in sectionNums)
				{
					int startPerfPosition = 0;
					int endPerfPosition = 0;
					int startPerfPositionGo = 0;
					int endPerfPositionGo = 0;
					int eventEntryCount = 0;
					List<EventEntry> eventEntries = null;

					var findTheCompEvent = findCompEvents.FirstOrDefault(x => x.SectionNumber == sectionNumber);
					if (findTheCompEvent != null)
					{
						// Assumes existingEventEntries is not null; a null list would throw here.
						eventEntries = existingEventEntries.Where(x => x.CompetitionEventId == findTheCompEvent.CompetitionEventId).ToList();
						eventEntryCount = eventEntries?.Count ?? 0;
						if (eventEntryCount > 0)
						{
							startPerfPosition = eventEntries.Min(x => x.CompetitionPosition);
							endPerfPosition = eventEntries.Max(x => x.CompetitionPosition);
							// Go numbers come from the first entry holding each extreme position.
							// Duplicates at the same position are ignored.
							startPerfPositionGo = eventEntries.FirstOrDefault(x => x.CompetitionPosition == startPerfPosition)?.GoPosition ?? 0;
							endPerfPositionGo = eventEntries.FirstOrDefault(x => x.CompetitionPosition == endPerfPosition)?.GoPosition ?? 0;
						}
					}

					// Add throws if two sections share a section number.
					rangeMap.Add(sectionNumber, new Tuple<int, int, int, int, int, CompetitionEvent, List<EventEntry>>(startPerfPosition, endPerfPosition, startPerfPositionGo, endPerfPositionGo, eventEntryCount, findTheCompEvent, eventEntries));
				}

				// A section matches when the desired position lies inside its lowest-to-highest
				// position span. Empty sections have span 0 to 0 and never match a positive
				// position.
				var sectionRange = rangeMap.FirstOrDefault(x => desiredCompetitionPosition > 0 && x.Value.Item1 <= desiredCompetitionPosition && x.Value.Item2 >= desiredCompetitionPosition); // ex. | TO 123 -> 10 - 15 |  -or-   | TO 123 -> 20 - 30 |

				// Section number 0 doubles as "no match", since FirstOrDefault on the dictionary
				// returns a default pair with Key 0.
				if (sectionRange.Key > 0)
				{
					// Direction of go numbering in the section: -1 when the first entry's go is
					// above the last's, otherwise +1 (including a single entry, where both ends
					// are equal).
					var addGoValue = (sectionRange.Value.Item3 > sectionRange.Value.Item4) ? -1 : 1; // ex. | TO 123 -> Go 1 - ? |  -or-   | TO 123 -> Go 10 - ? |
					tradeGoPosition = 0; // safety valve, end result should be > 0 anyway

					findCompEvent = sectionRange.Value.Item6 ?? new CompetitionEvent(); // set here, will be available later as a return val

					int prevEventEntryPos = sectionRange.Value.Item7?.Where(x => x.CompetitionPosition < desiredCompetitionPosition)?.Max(x => (int?)x.CompetitionPosition) ?? 0;
					int afterEventEntryPos = sectionRange.Value.Item7?.Where(x => x.CompetitionPosition > desiredCompetitionPosition)?.Min(x => (int?)x.CompetitionPosition) ?? 0;

					// need to find what go that perf becomes
					var prevTurnout = sectionRange.Value.Item7?.FirstOrDefault(x => x.CompetitionPosition == prevEventEntryPos);
					// Only positions on either side are read; when none exist on a side the lookup
					// key is 0, which is assumed to match no real entry.
					var afterTurnout = sectionRange.Value.Item7?.FirstOrDefault(x => x.CompetitionPosition == afterEventEntryPos);

					// When both neighbours exist the one before wins, so the go number is counted
					// forward from the nearest earlier entry.
					if (prevEventEntryPos > 0) // we have a match before us, increment on that
					{
						if (prevTurnout != null)
							tradeGoPosition = prevTurnout.GoPosition + (desiredCompetitionPosition - prevTurnout.CompetitionPosition) * addGoValue; // ex. | count from here -> TO 123 -> Go 10 |
					}
					else if (afterTurnout != null) // we have a match only after us, decrement from that
					{
						tradeGoPosition = afterTurnout.GoPosition - (afterTurnout.CompetitionPosition - desiredCompetitionPosition) * addGoValue; // ex. | TO 123 -> Go 10 <- count from here |
					}
				}
				else
				{
					// sectionRange not able to match, this might be because person is sized - but in different sections, if its > or < than highest perf and lowest perf we can help
					var sectionsBefore = rangeMap.Where(x => x.Value.Item2 < desiredCompetitionPosition)?.OrderBy(x => x.Value.Item1)?.ToList();
					// Sections lying wholly after the desired position, ordered so First() is the
					// nearest one.
					var sectionsAfter = rangeMap.Where(x => x.Value.Item1 > desiredCompetitionPosition)?.OrderBy(x => x.Value.Item1)?.ToList();

					if (sectionsBefore != null && sectionsBefore.Any() && sectionsAfter != null && sectionsAfter.Any())
					{
						// can have two possible options here

						var beforeMatch = sectionsBefore.Last();
						var afterMatch = sectionsAfter.First();

						//normalize the counts take -> count from count difference that is lower
						//ex. | TO 123 -> M 3, M4, M5, M6, M7, M8 (before was pos 25) |    VS.     | TO 123 -> M 14, M15, M16, M17 (after was pos 33) |

						var beforeMatchPosEnd = beforeMatch.Value.Item5;
						var afterMatchPosEnd = afterMatch.Value.Item5;

						// Entry counts decide the side: the section with fewer entries receives
						// the entrant, placed one go beyond that section's end nearest the desired position.
						if (afterMatchPosEnd < beforeMatchPosEnd) // count from before
						{
							// Placed just outside the after section's first entry, stepping
							// against that section's go direction.
							tradeGoPosition = afterMatch.Value.Item3;

							if (afterMatch.Value.Item3 < afterMatch.Value.Item4) // section is go up
								tradeGoPosition = tradeGoPosition - 1;
							else
								tradeGoPosition = tradeGoPosition + 1;

							// use this comp event
							findCompEvent = findCompEvents.FirstOrDefault(x => x.SectionNumber == afterMatch.Key);
						}
						else // count from after
						{
							// Uses the before section's last-entry go, since that section ends
							// nearest the desired position.
							tradeGoPosition = beforeMatch.Value.Item4;

							if (beforeMatch.Value.Item3 < beforeMatch.Value.Item4) // section is go up
								tradeGoPosition = tradeGoPosition + 1;
							else
								tradeGoPosition = tradeGoPosition - 1;

							// use this comp event
							findCompEvent = findCompEvents.FirstOrDefault(x => x.SectionNumber == beforeMatch.Key);
						}
					}
					else if (sectionsAfter != null && sectionsAfter.Any())
					{
						// always for before

						var beforeMatch = sectionsAfter.First();
						var sectionNum = beforeMatch.Key;

						tradeGoPosition = beforeMatch.Value.Item3;

						if (beforeMatch.Value.Item3 < beforeMatch.Value.Item4) // section is go up
							tradeGoPosition = tradeGoPosition - 1;
						else
							tradeGoPosition = tradeGoPosition + 1;

						// use this comp event
						findCompEvent = findCompEvents.FirstOrDefault(x => x.SectionNumber == sectionNum);
					}
					else if (sectionsBefore != null && sectionsBefore.Any())
					{
						// always for after

						var afterMatch = sectionsBefore.Last();
						var sectionNum = afterMatch.Key;

						tradeGoPosition = afterMatch.Value.Item4;

						if (afterMatch.Value.Item3 < afterMatch.Value.Item4) // section is go up
							tradeGoPosition = tradeGoPosition + 1;
						else
							tradeGoPosition = tradeGoPosition - 1;

						// use this comp event
						findCompEvent = findCompEvents.FirstOrDefault(x => x.SectionNumber == sectionNum);
					}
					else
					{
						// didn't do anything, something is wrong finding a perf place to shift up too/down to

						AddErrorMessageToProcessItem(nextItem, $"Skipped processing {nextItem.Description}, could not determine which section to move Member #{nextItem.MemberNumber} into for {eventString} Go {goNumber} Perf/Slack Position {desiredCompetitionPosition}");
						// Only this path reports failure. Every other path returns true, even when
						// tradeGoPosition stays 0.
						retVal = false;
					}

				}

				// findCompEvent is null here when a FirstOrDefault found no section, or when the
				// error branch ran, so the id then stays 0.
				compEventId = findCompEvent?.CompetitionEventId ?? 0;
			}

			return retVal;
		}
		#endregion
	}
}
