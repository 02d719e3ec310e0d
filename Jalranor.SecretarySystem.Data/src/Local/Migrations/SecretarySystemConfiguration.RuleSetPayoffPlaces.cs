/*
 * Seeds the payoff-place rules for one rodeo type. For each of ten events it stores rows that map
 * a go-round range, a money range and a finals flag to a number of paying places. The single
 * private method first resolves the rodeo type row, then runs the same guarded block once per
 * event. Each block either leaves that event's rows alone or deletes them and stages a fresh list,
 * depending on the skip flag and on what the database already holds. All work is only staged on
 * the passed context, because nothing here saves it; the caller decides when the changes are
 * written.
 */
namespace Jalranor.SecretarySystem.Data.Local.Migrations
{
    using System.Collections.Generic;
    using System.Data.Entity.Migrations;
    using System.Linq;
    using Jalranor.Common.Enum;
    using Entity;

    public partial class SecretarySystemConfiguration : DbMigrationsConfiguration<SecretarySystemUnitOfWork>
    {

        /// <summary>
        /// Rebuilds the payoff-place rows, event by event, for the given rodeo type. With
        /// skipPopulationIfRecords false, every event's rows are removed and re-added, so each run
        /// ends with the same lists. With true, an event that already has any stored row for this
        /// rodeo type is left untouched, even if those rows differ from the lists below. Events are
        /// checked separately, so a table that holds only some events gets just the missing ones
        /// filled.
        /// </summary>
        private void SeedRuleSetPayoffPlaces(SecretarySystemUnitOfWork context, RodeoTypeIds rodeoTypeNum, bool skipPopulationIfRecords)
        {
            // FirstOrDefault yields null when the RodeoTypes table has no row with this id.
            var rodeoType = context.RodeoTypes.Where(x => x.RodeoTypeId == rodeoTypeNum).FirstOrDefault();

            // When the rodeo type row is missing, the whole method does nothing: no rows are
            // removed and none are added. RodeoTypes must therefore be seeded before this method
            // runs, or the payoff places for that type stay empty.
            if (rodeoType != null && rodeoType.RodeoTypeId == rodeoTypeNum)
            {
                // The id is taken from the stored row and reused by every query and every new row
                // below, so all of them share one value.
                var rodeoTypeId = rodeoType.RodeoTypeId;
                // One flag is shared by all ten blocks. It is reset to false before each event's
                // check, because a skip decided for one event must not carry over to the next.
                var skip = false;

                // The existence check only runs when the caller asks to keep existing data;
                // otherwise every block goes straight to replacing its rows.
                if (skipPopulationIfRecords)
                {
                    // Any sends a query to the database. Rows staged by AddRange earlier on this
                    // same context, and not yet saved, are therefore not counted here.
                    if (context.RuleSetPayoffPlaces.Any(x => x.RodeoTypeId == rodeoTypeId && x.EventId == EventIds.AnimalTeamRopingHeader))
                    {
                        skip = true;
                    }
                }
                // Reached on every run when skipping is off, or when the database has no row yet
                // for this rodeo type and event.
                if (!skip)
                {
                    // RemoveRange runs the query and marks each returned row as Deleted. Removing
                    // before adding keeps the event from holding both the old and the new lists
                    // once the context is saved. On an empty table the query returns nothing, and
                    // only the add takes effect.
                    context.RuleSetPayoffPlaces.RemoveRange(context.RuleSetPayoffPlaces.Where(r => r.RodeoTypeId == rodeoTypeId && r.EventId == EventIds.AnimalTeamRopingHeader));
                    // The rows form two ladders, told apart by HasFinals, and all of them span go
                    // rounds 1 to 999. The no-finals bands start at 0.00, 3000.00 and 6000.00; the
                    // finals bands start at 0.00, 3000.00 and 7000.00. Both ladders pay 4, 6, then
                    // 8 places. Example: 6500.00 gives 8 places without finals but 6 places with
                    // finals.
                    context.RuleSetPayoffPlaces.AddRange(new List<RuleSetPayoffPlaces>()
                    {
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.AnimalTeamRopingHeader,LowerGo=1,UpperGo=999,LowerMoney=0.00M,UpperMoney=2999.98M,HasFinals=true,NumberPlaces=4},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.AnimalTeamRopingHeader,LowerGo=1,UpperGo=999,LowerMoney=0.00M,UpperMoney=2999.99M,HasFinals=false,NumberPlaces=4},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.AnimalTeamRopingHeader,LowerGo=1,UpperGo=999,LowerMoney=3000.00M,UpperMoney=5999.99M,HasFinals=false,NumberPlaces=6},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.AnimalTeamRopingHeader,LowerGo=1,UpperGo=999,LowerMoney=3000.00M,UpperMoney=6999.99M,HasFinals=true,NumberPlaces=6},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.AnimalTeamRopingHeader,LowerGo=1,UpperGo=999,LowerMoney=6000.00M,UpperMoney=999999999.99M,HasFinals=false,NumberPlaces=8},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.AnimalTeamRopingHeader,LowerGo=1,UpperGo=999,LowerMoney=7000.00M,UpperMoney=999999999.99M,HasFinals=true,NumberPlaces=8},
                    });
                }

                // Reset so the previous event's check does not decide this one.
                skip = false;
                if (skipPopulationIfRecords)
                {
                    // Checks only this event for this rodeo type, so existing rows of the previous
                    // event have no effect here.
                    if (context.RuleSetPayoffPlaces.Any(x => x.RodeoTypeId == rodeoTypeId && x.EventId == EventIds.RopingCalfHeader))
                    {
                        skip = true;
                    }
                }
                if (!skip)
                {
                    // Same delete-then-add replacement as above, limited to this event and rodeo
                    // type. Rows of other events and other rodeo types are not touched.
                    context.RuleSetPayoffPlaces.RemoveRange(context.RuleSetPayoffPlaces.Where(r => r.RodeoTypeId == rodeoTypeId && r.EventId == EventIds.RopingCalfHeader));
                    // RopingCalfHeader repeats the bounds and place counts of
                    // AnimalTeamRopingHeader. Each list is written out on its own, so editing one
                    // table leaves the other unchanged.
                    context.RuleSetPayoffPlaces.AddRange(new List<RuleSetPayoffPlaces>()
                    {
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.RopingCalfHeader,LowerGo=1,UpperGo=999,LowerMoney=0.00M,UpperMoney=2999.98M,HasFinals=true,NumberPlaces=4},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.RopingCalfHeader,LowerGo=1,UpperGo=999,LowerMoney=0.00M,UpperMoney=2999.99M,HasFinals=false,NumberPlaces=4},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.RopingCalfHeader,LowerGo=1,UpperGo=999,LowerMoney=3000.00M,UpperMoney=5999.99M,HasFinals=false,NumberPlaces=6},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.RopingCalfHeader,LowerGo=1,UpperGo=999,LowerMoney=3000.00M,UpperMoney=6999.99M,HasFinals=true,NumberPlaces=6},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.RopingCalfHeader,LowerGo=1,UpperGo=999,LowerMoney=6000.00M,UpperMoney=999999999.99M,HasFinals=false,NumberPlaces=8},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.RopingCalfHeader,LowerGo=1,UpperGo=999,LowerMoney=7000.00M,UpperMoney=999999999.99M,HasFinals=true,NumberPlaces=8},
                    });
                }
                // Cleared again before the Aggregate check.
                skip = false;
                if (skipPopulationIfRecords)
                {
                    // Looks for any stored Aggregate row, in either go-round group, for this rodeo
                    // type.
                    if (context.RuleSetPayoffPlaces.Any(x => x.RodeoTypeId == rodeoTypeId && x.EventId == EventIds.Aggregate))
                    {
                        skip = true;
                    }
                }
                if (!skip)
                {
                    // Removes every stored Aggregate row for this rodeo type, including the
                    // go-round-1-only rows, before the full set below is staged.
                    context.RuleSetPayoffPlaces.RemoveRange(context.RuleSetPayoffPlaces.Where(r => r.RodeoTypeId == rodeoTypeId && r.EventId == EventIds.Aggregate));
                    // There are two groups. The first group applies only to go round 1, because
                    // LowerGo and UpperGo are both 1; from 10000.01 it pays 12 places up to
                    // 15000.00 and 15 places above that. The second group covers go rounds 1 to
                    // 999. In it, one finals row covers every amount from 0.00 with 4 places,
                    // while the no-finals bands pay 4, 6, 8 and 10 places, each new band starting
                    // one cent above the last upper bound. Example: 4200.00 without finals falls
                    // in 3500.01 to 6000.00 and gives 8 places.
                    context.RuleSetPayoffPlaces.AddRange(new List<RuleSetPayoffPlaces>()
                    {
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.Aggregate,LowerGo=1,UpperGo=1,LowerMoney=10000.01M,UpperMoney=15000.00M,HasFinals=false,NumberPlaces=12},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.Aggregate,LowerGo=1,UpperGo=1,LowerMoney=15000.01M,UpperMoney=999999999.99M,HasFinals=false,NumberPlaces=15},

                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.Aggregate,LowerGo=1,UpperGo=999,LowerMoney=0.00M,UpperMoney=2000.00M,HasFinals=false,NumberPlaces=4},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.Aggregate,LowerGo=1,UpperGo=999,LowerMoney=0.00M,UpperMoney=999999999.99M,HasFinals=true,NumberPlaces=4},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.Aggregate,LowerGo=1,UpperGo=999,LowerMoney=2000.01M,UpperMoney=3500.00M,HasFinals=false,NumberPlaces=6},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.Aggregate,LowerGo=1,UpperGo=999,LowerMoney=3500.01M,UpperMoney=6000.00M,HasFinals=false,NumberPlaces=8},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.Aggregate,LowerGo=1,UpperGo=999,LowerMoney=6000.01M,UpperMoney=10000.00M,HasFinals=false,NumberPlaces=10},
                    });
                }

                // Reset before the HorseTeamRopingHeader check.
                skip = false;
                if (skipPopulationIfRecords)
                {
                    if (context.RuleSetPayoffPlaces.Any(x => x.RodeoTypeId == rodeoTypeId && x.EventId == EventIds.HorseTeamRopingHeader))
                    {
                        skip = true;
                    }
                }
                if (!skip)
                {
                    // Clears the stored HorseTeamRopingHeader rows for this rodeo type so the
                    // twelve rows below replace them.
                    context.RuleSetPayoffPlaces.RemoveRange(context.RuleSetPayoffPlaces.Where(r => r.RodeoTypeId == rodeoTypeId && r.EventId == EventIds.HorseTeamRopingHeader));
                    // Each band appears twice, once per HasFinals value, with the same bounds and
                    // places, so the finals flag never changes the count for this event. Bands
                    // start at 0.00, 3000.01, 6000.01, 10000.01, 13000.01 and 17000.01 and pay 4,
                    // 6, 8, 10, 12 and 15 places. Example: 13000.00 gives 10 places, and 13000.01
                    // gives 12.
                    context.RuleSetPayoffPlaces.AddRange(new List<RuleSetPayoffPlaces>()
                    {
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.HorseTeamRopingHeader,LowerGo=1,UpperGo=999,LowerMoney=0.00M,UpperMoney=3000.00M,HasFinals=true,NumberPlaces=4},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.HorseTeamRopingHeader,LowerGo=1,UpperGo=999,LowerMoney=0.00M,UpperMoney=3000.00M,HasFinals=false,NumberPlaces=4},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.HorseTeamRopingHeader,LowerGo=1,UpperGo=999,LowerMoney=3000.01M,UpperMoney=6000.00M,HasFinals=true,NumberPlaces=6},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.HorseTeamRopingHeader,LowerGo=1,UpperGo=999,LowerMoney=3000.01M,UpperMoney=6000.00M,HasFinals=false,NumberPlaces=6},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.HorseTeamRopingHeader,LowerGo=1,UpperGo=999,LowerMoney=6000.01M,UpperMoney=10000.00M,HasFinals=true,NumberPlaces=8},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.HorseTeamRopingHeader,LowerGo=1,UpperGo=999,LowerMoney=6000.01M,UpperMoney=10000.00M,HasFinals=false,NumberPlaces=8},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.HorseTeamRopingHeader,LowerGo=1,UpperGo=999,LowerMoney=10000.01M,UpperMoney=13000.00M,HasFinals=true,NumberPlaces=10},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.HorseTeamRopingHeader,LowerGo=1,UpperGo=999,LowerMoney=10000.01M,UpperMoney=13000.00M,HasFinals=false,NumberPlaces=10},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.HorseTeamRopingHeader,LowerGo=1,UpperGo=999,LowerMoney=13000.01M,UpperMoney=17000.00M,HasFinals=true,NumberPlaces=12},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.HorseTeamRopingHeader,LowerGo=1,UpperGo=999,LowerMoney=13000.01M,UpperMoney=17000.00M,HasFinals=false,NumberPlaces=12},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.HorseTeamRopingHeader,LowerGo=1,UpperGo=999,LowerMoney=17000.01M,UpperMoney=999999999.99M,HasFinals=true,NumberPlaces=15},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.HorseTeamRopingHeader,LowerGo=1,UpperGo=999,LowerMoney=17000.01M,UpperMoney=999999999.99M,HasFinals=false,NumberPlaces=15},
                    });
                }
                // Reset before the SteerRidingGo check.
                skip = false;
                if (skipPopulationIfRecords)
                {
                    // Skips SteerRidingGo only when this event already has stored rows; the
                    // outcome for earlier events plays no part.
                    if (context.RuleSetPayoffPlaces.Any(x => x.RodeoTypeId == rodeoTypeId && x.EventId == EventIds.SteerRidingGo))
                    {
                        skip = true;
                    }
                }
                if (!skip)
                {
                    // Deletes the existing SteerRidingGo rows for this rodeo type, leaving other
                    // events as they are.
                    context.RuleSetPayoffPlaces.RemoveRange(context.RuleSetPayoffPlaces.Where(r => r.RodeoTypeId == rodeoTypeId && r.EventId == EventIds.SteerRidingGo));
                    // Uses the same two ladders as AnimalTeamRopingHeader. Without finals, places
                    // step up at 3000.00 and 6000.00; with finals, they step up at 3000.00 and
                    // 7000.00. All rows span go rounds 1 to 999.
                    context.RuleSetPayoffPlaces.AddRange(new List<RuleSetPayoffPlaces>()
                    {
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.SteerRidingGo,LowerGo=1,UpperGo=999,LowerMoney=0.00M,UpperMoney=2999.98M,HasFinals=true,NumberPlaces=4},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.SteerRidingGo,LowerGo=1,UpperGo=999,LowerMoney=0.00M,UpperMoney=2999.99M,HasFinals=false,NumberPlaces=4},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.SteerRidingGo,LowerGo=1,UpperGo=999,LowerMoney=3000.00M,UpperMoney=5999.99M,HasFinals=false,NumberPlaces=6},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.SteerRidingGo,LowerGo=1,UpperGo=999,LowerMoney=3000.00M,UpperMoney=6999.99M,HasFinals=true,NumberPlaces=6},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.SteerRidingGo,LowerGo=1,UpperGo=999,LowerMoney=6000.00M,UpperMoney=999999999.99M,HasFinals=false,NumberPlaces=8},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.SteerRidingGo,LowerGo=1,UpperGo=999,LowerMoney=7000.00M,UpperMoney=999999999.99M,HasFinals=true,NumberPlaces=8},
                    });
                }
                // Reset before the Average check.
                skip = false;
                if (skipPopulationIfRecords)
                {
                    if (context.RuleSetPayoffPlaces.Any(x => x.RodeoTypeId == rodeoTypeId && x.EventId == EventIds.Average))
                    {
                        skip = true;
                    }
                }
                if (!skip)
                {
                    // Removes both the go-round-1-only rows and the wider rows for Average, so the
                    // eleven rows below make up the whole set afterwards.
                    context.RuleSetPayoffPlaces.RemoveRange(context.RuleSetPayoffPlaces.Where(r => r.RodeoTypeId == rodeoTypeId && r.EventId == EventIds.Average));
                    // The first three rows apply only to go round 1 and carry HasFinals false.
                    // They pay 10, 12 and 15 places for amounts from 12500.00, 22501.00 and
                    // 30000.00. The remaining rows cover go rounds 1 to 999, pay 4, 6 and 8
                    // places, and step up at 3000.00 and 7000.00 for both finals values. Example:
                    // 25000.00 in go round 1 without finals lies in both the 12-place row and the
                    // 8-place row that starts at 7000.00.
                    context.RuleSetPayoffPlaces.AddRange(new List<RuleSetPayoffPlaces>()
                    {
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.Average,LowerGo=1,UpperGo=1,LowerMoney=12500.00M,UpperMoney=22500.99M,HasFinals=false,NumberPlaces=10},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.Average,LowerGo=1,UpperGo=1,LowerMoney=22501.00M,UpperMoney=29999.99M,HasFinals=false,NumberPlaces=12},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.Average,LowerGo=1,UpperGo=1,LowerMoney=30000.00M,UpperMoney=999999999.00M,HasFinals=false,NumberPlaces=15},

                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.Average,LowerGo=1,UpperGo=999,LowerMoney=0.00M,UpperMoney=2999.98M,HasFinals=true,NumberPlaces=4},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.Average,LowerGo=1,UpperGo=999,LowerMoney=0.00M,UpperMoney=2999.99M,HasFinals=false,NumberPlaces=4},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.Average,LowerGo=1,UpperGo=999,LowerMoney=3000.00M,UpperMoney=6999.98M,HasFinals=true,NumberPlaces=6},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.Average,LowerGo=1,UpperGo=999,LowerMoney=3000.00M,UpperMoney=6999.99M,HasFinals=false,NumberPlaces=6},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.Average,LowerGo=1,UpperGo=999,LowerMoney=7000.00M,UpperMoney=999999999.98M,HasFinals=true,NumberPlaces=8},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.Average,LowerGo=1,UpperGo=999,LowerMoney=7000.00M,UpperMoney=999999999.99M,HasFinals=false,NumberPlaces=8},
                    });
                }

                // Reset before the TeamRopingGo check.
                skip = false;
                if (skipPopulationIfRecords)
                {
                    // A stored row from any of the three go-round groups is enough to skip the
                    // whole TeamRopingGo list.
                    if (context.RuleSetPayoffPlaces.Any(x => x.RodeoTypeId == rodeoTypeId && x.EventId == EventIds.TeamRopingGo))
                    {
                        skip = true;
                    }
                }
                if (!skip)
                {
                    // Clears every TeamRopingGo row for this rodeo type, across all go-round
                    // groups, before the new list is staged.
                    context.RuleSetPayoffPlaces.RemoveRange(context.RuleSetPayoffPlaces.Where(r => r.RodeoTypeId == rodeoTypeId && r.EventId == EventIds.TeamRopingGo));
                    // There are three groups. Go rounds 1 to 999 pay 4, 6 and 8 places up to
                    // 12500.00, stepping up at 3000.00 and 7000.00. Go rounds 2 to 999 pay 8
                    // places above 12500.00, with one row per finals value. Go round 1 alone has
                    // no-finals rows paying 10, 12 and 15 places from 12500.00, 22501.00 and
                    // 30000.00. Example: 20000.00 in go round 3 matches only the 8-place row from
                    // 12500.01, while in go round 1 without finals it matches only the 10-place
                    // row.
                    context.RuleSetPayoffPlaces.AddRange(new List<RuleSetPayoffPlaces>()
                    {
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.TeamRopingGo,LowerGo=1,UpperGo=999,LowerMoney=0.00M,UpperMoney=2999.98M,HasFinals=true,NumberPlaces=4},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.TeamRopingGo,LowerGo=1,UpperGo=999,LowerMoney=0.00M,UpperMoney=2999.99M,HasFinals=false,NumberPlaces=4},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.TeamRopingGo,LowerGo=1,UpperGo=999,LowerMoney=3000.00M,UpperMoney=6999.98M,HasFinals=true,NumberPlaces=6},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.TeamRopingGo,LowerGo=1,UpperGo=999,LowerMoney=3000.00M,UpperMoney=6999.99M,HasFinals=false,NumberPlaces=6},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.TeamRopingGo,LowerGo=1,UpperGo=999,LowerMoney=7000.00M,UpperMoney=12500.00M,HasFinals=true,NumberPlaces=8},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.TeamRopingGo,LowerGo=1,UpperGo=999,LowerMoney=7000.00M,UpperMoney=12500.00M,HasFinals=false,NumberPlaces=8},

                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.TeamRopingGo,LowerGo=2,UpperGo=999,LowerMoney=12500.01M,UpperMoney=999999999.99M,HasFinals=true,NumberPlaces=8},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.TeamRopingGo,LowerGo=2,UpperGo=999,LowerMoney=12500.01M,UpperMoney=999999999.99M,HasFinals=false,NumberPlaces=8},

                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.TeamRopingGo,LowerGo=1,UpperGo=1,LowerMoney=12500.00M,UpperMoney=22500.99M,HasFinals=false,NumberPlaces=10},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.TeamRopingGo,LowerGo=1,UpperGo=1,LowerMoney=22501.00M,UpperMoney=29999.99M,HasFinals=false,NumberPlaces=12},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.TeamRopingGo,LowerGo=1,UpperGo=1,LowerMoney=30000.00M,UpperMoney=999999999.00M,HasFinals=false,NumberPlaces=15},
                    });
                }
                // Reset before the SW check.
                skip = false;
                if (skipPopulationIfRecords)
                {
                    // Checks for stored SW rows under this rodeo type only.
                    if (context.RuleSetPayoffPlaces.Any(x => x.RodeoTypeId == rodeoTypeId && x.EventId == EventIds.SW))
                    {
                        skip = true;
                    }
                }
                if (!skip)
                {
                    // Deletes the stored SW rows for this rodeo type ahead of the re-add below.
                    context.RuleSetPayoffPlaces.RemoveRange(context.RuleSetPayoffPlaces.Where(r => r.RodeoTypeId == rodeoTypeId && r.EventId == EventIds.SW));
                    // SW carries the same three-group table as TeamRopingGo, with 8 places from go
                    // round 2 upward above 12500.00 and extra places in go round 1 only. Changes
                    // to one event's list must be copied by hand to keep the two the same.
                    context.RuleSetPayoffPlaces.AddRange(new List<RuleSetPayoffPlaces>()
                    {
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.SW,LowerGo=1,UpperGo=999,LowerMoney=0.00M,UpperMoney=2999.98M,HasFinals=true,NumberPlaces=4},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.SW,LowerGo=1,UpperGo=999,LowerMoney=0.00M,UpperMoney=2999.99M,HasFinals=false,NumberPlaces=4},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.SW,LowerGo=1,UpperGo=999,LowerMoney=3000.00M,UpperMoney=6999.98M,HasFinals=true,NumberPlaces=6},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.SW,LowerGo=1,UpperGo=999,LowerMoney=3000.00M,UpperMoney=6999.99M,HasFinals=false,NumberPlaces=6},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.SW,LowerGo=1,UpperGo=999,LowerMoney=7000.00M,UpperMoney=12500.00M,HasFinals=true,NumberPlaces=8},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.SW,LowerGo=1,UpperGo=999,LowerMoney=7000.00M,UpperMoney=12500.00M,HasFinals=false,NumberPlaces=8},

                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.SW,LowerGo=2,UpperGo=999,LowerMoney=12500.01M,UpperMoney=999999999.99M,HasFinals=true,NumberPlaces=8},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.SW,LowerGo=2,UpperGo=999,LowerMoney=12500.01M,UpperMoney=999999999.99M,HasFinals=false,NumberPlaces=8},

                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.SW,LowerGo=1,UpperGo=1,LowerMoney=12500.00M,UpperMoney=22500.99M,HasFinals=false,NumberPlaces=10},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.SW,LowerGo=1,UpperGo=1,LowerMoney=22501.00M,UpperMoney=29999.99M,HasFinals=false,NumberPlaces=12},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.SW,LowerGo=1,UpperGo=1,LowerMoney=30000.00M,UpperMoney=999999999.00M,HasFinals=false,NumberPlaces=15},
                    });
                }
                // Reset before the TRHL check.
                skip = false;
                if (skipPopulationIfRecords)
                {
                    // An existing TRHL row for this rodeo type keeps this whole block from running
                    // when skipping is requested.
                    if (context.RuleSetPayoffPlaces.Any(x => x.RodeoTypeId == rodeoTypeId && x.EventId == EventIds.TRHL))
                    {
                        skip = true;
                    }
                }
                if (!skip)
                {
                    // Deletes the stored TRHL rows for this rodeo type before the new ones are
                    // staged.
                    context.RuleSetPayoffPlaces.RemoveRange(context.RuleSetPayoffPlaces.Where(r => r.RodeoTypeId == rodeoTypeId && r.EventId == EventIds.TRHL));
                    // TRHL repeats the TeamRopingGo table. Example: 2999.99 gives 4 places with
                    // HasFinals false, and 7000.00 gives 8 places with either finals value in any
                    // go round up to 999.
                    context.RuleSetPayoffPlaces.AddRange(new List<RuleSetPayoffPlaces>()
                    {
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.TRHL,LowerGo=1,UpperGo=999,LowerMoney=0.00M,UpperMoney=2999.98M,HasFinals=true,NumberPlaces=4},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.TRHL,LowerGo=1,UpperGo=999,LowerMoney=0.00M,UpperMoney=2999.99M,HasFinals=false,NumberPlaces=4},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.TRHL,LowerGo=1,UpperGo=999,LowerMoney=3000.00M,UpperMoney=6999.98M,HasFinals=true,NumberPlaces=6},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.TRHL,LowerGo=1,UpperGo=999,LowerMoney=3000.00M,UpperMoney=6999.99M,HasFinals=false,NumberPlaces=6},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.TRHL,LowerGo=1,UpperGo=999,LowerMoney=7000.00M,UpperMoney=12500.00M,HasFinals=true,NumberPlaces=8},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.TRHL,LowerGo=1,UpperGo=999,LowerMoney=7000.00M,UpperMoney=12500.00M,HasFinals=false,NumberPlaces=8},

                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.TRHL,LowerGo=2,UpperGo=999,LowerMoney=12500.01M,UpperMoney=999999999.99M,HasFinals=true,NumberPlaces=8},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.TRHL,LowerGo=2,UpperGo=999,LowerMoney=12500.01M,UpperMoney=999999999.99M,HasFinals=false,NumberPlaces=8},

                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.TRHL,LowerGo=1,UpperGo=1,LowerMoney=12500.00M,UpperMoney=22500.99M,HasFinals=false,NumberPlaces=10},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.TRHL,LowerGo=1,UpperGo=1,LowerMoney=22501.00M,UpperMoney=29999.99M,HasFinals=false,NumberPlaces=12},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.TRHL,LowerGo=1,UpperGo=1,LowerMoney=30000.00M,UpperMoney=999999999.00M,HasFinals=false,NumberPlaces=15},
                    });
                }
                // Reset before the final check, for TD.
                skip = false;
                if (skipPopulationIfRecords)
                {
                    // The last per-event check. As with the others, it only looks at TD rows for
                    // this rodeo type that are already in the database.
                    if (context.RuleSetPayoffPlaces.Any(x => x.RodeoTypeId == rodeoTypeId && x.EventId == EventIds.TD))
                    {
                        skip = true;
                    }
                }
                if (!skip)
                {
                    // Removes the stored TD rows for this rodeo type. After this block the context
                    // holds the staged deletes and adds for every event that was not skipped.
                    context.RuleSetPayoffPlaces.RemoveRange(context.RuleSetPayoffPlaces.Where(r => r.RodeoTypeId == rodeoTypeId && r.EventId == EventIds.TD));
                    // TD repeats the TeamRopingGo table as well. Example: 30000.00 in go round 1
                    // without finals falls in the last row and gives 15 places, while in go round
                    // 2 it gives 8.
                    context.RuleSetPayoffPlaces.AddRange(new List<RuleSetPayoffPlaces>()
                    {
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.TD,LowerGo=1,UpperGo=999,LowerMoney=0.00M,UpperMoney=2999.98M,HasFinals=true,NumberPlaces=4},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.TD,LowerGo=1,UpperGo=999,LowerMoney=0.00M,UpperMoney=2999.99M,HasFinals=false,NumberPlaces=4},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.TD,LowerGo=1,UpperGo=999,LowerMoney=3000.00M,UpperMoney=6999.98M,HasFinals=true,NumberPlaces=6},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.TD,LowerGo=1,UpperGo=999,LowerMoney=3000.00M,UpperMoney=6999.99M,HasFinals=false,NumberPlaces=6},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.TD,LowerGo=1,UpperGo=999,LowerMoney=7000.00M,UpperMoney=12500.00M,HasFinals=true,NumberPlaces=8},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.TD,LowerGo=1,UpperGo=999,LowerMoney=7000.00M,UpperMoney=12500.00M,HasFinals=false,NumberPlaces=8},

                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.TD,LowerGo=2,UpperGo=999,LowerMoney=12500.01M,UpperMoney=999999999.99M,HasFinals=true,NumberPlaces=8},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.TD,LowerGo=2,UpperGo=999,LowerMoney=12500.01M,UpperMoney=999999999.99M,HasFinals=false,NumberPlaces=8},

                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.TD,LowerGo=1,UpperGo=1,LowerMoney=12500.00M,UpperMoney=22500.99M,HasFinals=false,NumberPlaces=10},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.TD,LowerGo=1,UpperGo=1,LowerMoney=22501.00M,UpperMoney=29999.99M,HasFinals=false,NumberPlaces=12},
                        new RuleSetPayoffPlaces(){RodeoTypeId=rodeoTypeId,EventId=EventIds.TD,LowerGo=1,UpperGo=1,LowerMoney=30000.00M,UpperMoney=999999999.00M,HasFinals=false,NumberPlaces=15},

                    });
                }
            }


        }

    }
}
