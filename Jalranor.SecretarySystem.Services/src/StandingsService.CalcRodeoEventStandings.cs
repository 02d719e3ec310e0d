/*
 * Recalculates standings for the changed competition events of one rodeo and writes the resulting
 * place, tie and point values onto the rides of the affected entries. The changed events are
 * loaded with their Event, and their AllRidesComplete flags are refreshed from one batch call.
 * Each event is then matched to its event configuration, and an event whose group of related
 * events was already handled is skipped, so each group is ranked and saved once. Average events
 * rank by each entry's averaged score, Timed events by fastest time, and all others by highest
 * score. After every group is saved, go types may be updated through the aggregate step, and the
 * all-around runs once every competition event of the rodeo is complete.
 */
using Jalranor.Common.Data.Contracts;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Reporting;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services
{
   public partial class StandingsService : ServiceBase, IStandingsService
   {
      public async Task CalcRodeoEventStandings(int rodeoId, List<int> competitionEventIds)
      {
         var stopwatch = new Stopwatch();
         stopwatch.Start();

         // Ids of competition events already ranked as part of a related group; a later changed
         // event in the same group is not ranked again.
         var seenCompEvtIds = new List<int>();
         // Distinct event ids of the changed events, handed to the aggregate step at the end.
         var compEventEventIds = new List<EventIds>();
         var uow = UnitOfWork;

         // Starts true, and any changed event whose configuration rules out a go type update
         // clears it; nothing sets it back to true.
         var updateGoTypes = true;
         //preload these for efficiency
         if (uow?.CompetitionEvents != null)
         {
            var compEvts = await uow.CompetitionEvents.Where(c => competitionEventIds.Contains(c.CompetitionEventId))
               .Include(e => e.Event).ToListAsync();

            if (compEvts.Count > 0)
            {
               // Set AllRidesComplete for modified events before the aggregates are calculated to ensure correct values.
               // OPTIMIZATION: Use batch query to avoid N+1 query anti-pattern
               var setCompleteStopwatch = Stopwatch.StartNew();
               // One call returns completion per competition event id; an event missing from the
               // dictionary keeps the AllRidesComplete value it was loaded with.
               var compCompleteDict = await CompEventService.SetCompleteBatch(competitionEventIds);
               LoggerService.Instance.Info($"PERF: CalcRodeoEventStandings - SetCompleteBatch completed in {setCompleteStopwatch.ElapsedMilliseconds}ms for {competitionEventIds.Count} events", rodeoId: rodeoId);

               foreach (var compEvt in compEvts)
               {
                  if (!compEventEventIds.Contains(compEvt.EventId))
                     compEventEventIds.Add(compEvt.EventId);

                  // Lookup AllRidesComplete from batch result instead of calling SetComplete individually
                  if (compCompleteDict.ContainsKey(compEvt.CompetitionEventId))
                  {
                     compEvt.AllRidesComplete = compCompleteDict[compEvt.CompetitionEventId];
                  }

                  // Matched by event and rodeo; an event without a configuration is neither ranked
                  // nor able to clear updateGoTypes, though its event id was already collected
                  // above.
                  var compEvtConfig = await uow.EventConfigurations.FirstOrDefaultAsync(b =>
                     (int)b.EventId == (int)compEvt.EventId && b.RodeoId == compEvt.RodeoId);

                  //this determines whether one of the modified events doesn't override the GoType
                  if (compEvtConfig == null) continue;
                  // For example, a configuration with HasAverage false clears the flag, and so
                  // does a Short or Brackets go when AverageIncludesShortGos is false.
                  if (!compEvtConfig.HasAverage
                      || ((compEvt.GoType == GoType.Short || compEvt.GoType == GoType.Brackets) && !compEvtConfig.AverageIncludesShortGos))
                     updateGoTypes = false;

                  // Because this comes after the go type check, a changed event whose group was
                  // already ranked can still clear updateGoTypes.
                  if (seenCompEvtIds.Contains(compEvt.CompetitionEventId))
                     continue;

                  // The related events, chosen with the bracket setting, share one standing, so
                  // all their ids are marked as seen.
                  var relatedCompEvts =
                     await GetRelatedCompEvts(compEvt, compEvtConfig, compEvtConfig.UseBrackets);
                  seenCompEvtIds.AddRange(relatedCompEvts.Select(v => v.CompetitionEventId).ToList());
                  var standingCEIds = relatedCompEvts.Select(i => i.CompetitionEventId);

                  // Entries from every event in the group are loaded, so an entry's rides across
                  // the group are ranked together.
                  var evtEntries = await uow.EventEntries.Where(e =>
                     standingCEIds.Contains(e.CompetitionEventId.Value)).ToListAsync();
                  var evtEntriesIds = evtEntries.Select(s => s.EventEntryId);

                  var results = new List<RideResult>();
                  // Rides whose time was left blank; they get their blank back after placing.
                  var blankTimes = new List<RideResult>();
                  if (compEvt.Event.EventType == EventType.Average)
                  {
                     // Rides are grouped per entry, so money is summed and scores averaged across
                     // gos; for example, scores of 80 and 70 give a TotalScore of 75, and results
                     // are sorted from high to low.
                     results = uow.Rides.Where(rd => evtEntriesIds.Contains((int)rd.EventEntryId))
                        .GroupBy(r => new
                                    {
                                       r.RodeoId,
                                       r.EventEntryId,
                                       r.MemberId
                                    })
                        .Select(r =>
                           new RideResultModel
                           {
                              RodeoId = r.Key.RodeoId,
                              CompetitionEventId = r.Select(t => t.CompetitionEventId).FirstOrDefault(),
                              EventEntryId = (int)r.Key.EventEntryId,
                              MemberId = r.Key.MemberId,
                              StockId = r.Select(t => t.StockId).FirstOrDefault(),
                              GoPosition = r.Select(t => t.GoPosition).FirstOrDefault(),
                              CompetitionPosition = r.Select(t => t.CompetitionPosition).FirstOrDefault(),
                              RideCodeId = r.Select(t => t.RideCodeId).FirstOrDefault(),
                              RerideCodeId = r.Select(t => t.RerideCodeId).FirstOrDefault(),
                              GroundMoney = r.Sum(t => t.GroundMoney),
                              DayMoney = r.Sum(t => t.DayMoney),
                              StockName = r.Select(t => t.StockName).FirstOrDefault(),
                              TotalScore = r.Average(t => t.TotalScore),
                              ContractorName = r.Select(t => t.ContractorName).FirstOrDefault()
                           }).OrderByDescending(o => o.TotalScore).ToList().Select(p =>
                           {
                              // The projection yields RideResultModel objects, and copying them
                              // gives new RideResult objects rather than the loaded rides, so the
                              // loop below is what carries their places onto the stored rides.
                              var x = new RideResult();
                              x.CopyFrom(p);
                              return x;
                           }).ToList();
                  }
                  else
                  {
                     // Here the list holds the loaded rides themselves, one result per ride.
                     results = await uow.Rides.Where(d => evtEntriesIds.Contains((int)d.EventEntryId))
                        .ToListAsync();
                     // Captured before the 999 replacement, because after it a blank time and a
                     // zero time look the same.
                     blankTimes = results.Where(o => o.TotalTime == null).ToList();

                     // if total time is 0 set it to a great number.
                     foreach (var o in results)
                     {
                        // A time of 0 or blank means no time, so it is pushed past every real time
                        // before the ascending sort. For example, times 0, 8.2 and 7.5 sort as 7.5,
                        // 8.2, then 999.
                        if ((o.TotalTime ?? 0) == 0)
                        {
                           o.TotalTime = 999;
                        }
                     }

                     // Timed events rank by the fastest time, all others by the highest score.
                     results = compEvt.Event.EventType == EventType.Timed
                        ? results.OrderBy(o => o.TotalTime).ToList()
                        : results.OrderByDescending(o => o.TotalScore).ToList();
                  }

                  // The loop below reads StandingPointScore, StandingPlace and StandingTies from
                  // each result, after the list has been sorted.
                  CalcPlaces(results, compEvt.Event.EventType == EventType.Timed);

                  foreach (var res in results)
                  {
                     // Each ride of the result's entry in this rodeo receives the result's
                     // standing fields.
                     var evtResults = await uow.Rides.Where(x =>
                        x.RodeoId == res.RodeoId && x.EventEntryId == res.EventEntryId).ToListAsync();

                     evtResults.ForEach(p =>
                     {
                        p.StandingPointScore = res.StandingPointScore;
                        p.StandingPlace = res.StandingPlace;
                        p.StandingTies = res.StandingTies;
                     });
                  }

                  //if timed event, set the placeholder times back to 0's
                  if (compEvt.Event.EventType == EventType.Timed)
                  {
                     foreach (var o in results)
                     {
                        // For example, a blank time goes from null to 999 to 0 here, and the next
                        // step returns it to null, while a zero time ends at 0.
                        if (o.TotalTime == 999)
                        {
                           o.TotalTime = 0;
                        }
                     }
                  }

                  // Restores the blanks captured before sorting, in every event type that took the
                  // non-average branch.
                  blankTimes.ForEach(o => o.TotalTime = null);

                  // Saved once per group, so each group's standings are stored before the next
                  // group is ranked.
                  await uow.SaveChangesAsync();
               }

               //update go types after to ensure the full brackets get set properly.
               if (updateGoTypes)
               {
                  // Runs only after every group has been ranked and saved, and only if no changed
                  // event cleared updateGoTypes.
                  await CalcRodeoEventAggregate(rodeoId, compEventEventIds, true);
               }

               //when every event of the rodeo is complete, calculate the all-around
               var isComplete = await UnitOfWork.CompetitionEvents.Where(c => c.RodeoId == rodeoId)
                  .AllAsync(c => c.AllRidesComplete);
               // The check covers every competition event of the rodeo, not only the changed ones.
               if (isComplete)
               {
                  await CalcAllAround(rodeoId, true, true, 2);
               }
            }
         }
      }
   }
}
