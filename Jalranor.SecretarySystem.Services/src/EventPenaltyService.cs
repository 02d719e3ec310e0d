/*
 * Supplies the penalty types a secretary can apply and the events each one covers. The four types,
 * with their maximum counts and amounts, are built in code on every call rather than read from
 * storage. They are then narrowed to those that apply to any requested event; a null or empty
 * request returns all four.
 */
using System.Collections.Generic;
using System.Linq;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Services
{
    public class EventPenaltyService : ServiceBase, IEventPenaltyService
    {
        public List<PenaltyTypeModel> GetPenaltyTypes(List<EventIds> eventIds)
        {
            // A new list is built per call, so a caller changing a returned model does not affect
            // later calls.
            var penaltyTypes = new List<PenaltyTypeModel>();

            // Barrier //
            penaltyTypes.Add(new PenaltyTypeModel()
            {
                DisplayText = "Barrier",
                EventIds = new List<EventIds>() {
                    EventIds.LB,
                    EventIds.SW,
                    EventIds.TD,
                    EventIds.TR,
                    EventIds.SR,
                    EventIds.TRHD,
                    EventIds.TRHL
                },
                IsEnabled = true,
                MaxPenaltyCount = 1,
                PenaltyAmount = 10,
                PenaltyType = EventPenaltyTypeIds.Barrier
            });

            // Jerk Down //
            penaltyTypes.Add(new PenaltyTypeModel()
            {
                DisplayText = "Jerk Down",
                EventIds = new List<EventIds>() {
                    EventIds.TD
                },
                IsEnabled = true,
                MaxPenaltyCount = 1,
                PenaltyAmount = 0,
                PenaltyType = EventPenaltyTypeIds.JerkDown
            });

            // Field //
            penaltyTypes.Add(new PenaltyTypeModel()
            {
                DisplayText = "Field",
                EventIds = new List<EventIds>() {
                    EventIds.SR,
                    EventIds.TRHD,
                    EventIds.TRHL
                },
                IsEnabled = true,
                MaxPenaltyCount = 1,
                PenaltyAmount = 5,
                PenaltyType = EventPenaltyTypeIds.Field
            });

            // Barrel //
            penaltyTypes.Add(new PenaltyTypeModel()
            {
                DisplayText = "Barrel",
                EventIds = new List<EventIds>() {
                    EventIds.GB
                },
                IsEnabled = true,
                MaxPenaltyCount = 3,
                PenaltyAmount = 5,
                PenaltyType = EventPenaltyTypeIds.Barrel
            });

            // Null and empty are treated alike: no filter is applied.
            if (eventIds != null && eventIds.Any())
            {
                // A type is kept when its event list shares at least one id with the request; for
                // example, [TD] keeps Barrier and Jerk Down, [GB] keeps only Barrel, and ids
                // covered by no type give an empty list.
                return penaltyTypes.Where(x => x.EventIds.Any(y => eventIds.Contains(y))).ToList() ?? new List<PenaltyTypeModel>();
            }
            else
            {
                return penaltyTypes;
            }
        }
    }
}
