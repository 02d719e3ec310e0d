/*
 * Copies world-standings earnings into the InitialWorldEarnings of every contestant event in a
 * live-goal rodeo. The rodeo and the standings are read without tracking. Contestant events are
 * loaded tracked, so changed values are written by a single SaveChangesAsync. A lookup keyed by
 * member and event gives each entry its baseline, and entries with no standing get 0. A missing
 * rodeo, any other rodeo type, or a rodeo without entries returns with no writes. Exceptions are
 * handled and logged, not rethrown.
 */
using Jalranor.Common.Data.Contracts;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Common;
using Jalranor.SecretarySystem.Services.Contracts;
using System;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services
{
    public class PayoffInfo
    {
        public int MemberId { get; set; }
        public EventIds EventId { get; set; }
        public decimal PayoffMoney { get; set; }
    }

    public class InitialWorldEarningsService : ServiceBase, IInitialWorldEarningsService
    {
        public async Task CaptureForRodeoAsync(int rodeoId)
        {
            try
            {
                ISecretarySystemUnitOfWork uow = UnitOfWork;

                var rodeo = await uow.Rodeos
                    .AsNoTracking()
                    .FirstOrDefaultAsync(r => r.RodeoId == rodeoId);

                if (rodeo == null)
                {
                    LoggerService.Instance.Warn($"InitialWorldEarningsService: Rodeo {rodeoId} not found", null);
                    return;
                }

                // Only live-goal rodeos capture initial world earnings.
                if (rodeo.RodeoTypeId != RodeoTypeIds.LiveGoalField)
                {
                    return;
                }

                // These are loaded with tracking, unlike the other queries, because the loop below
                // edits these entities in place and SaveChangesAsync must see the edits.
                var contestantEvents = await uow.ContestantEvents
                    .Where(ce => ce.RodeoId == rodeoId)
                    .ToListAsync();

                if (!contestantEvents.Any())
                {
                    return; // No entries yet
                }

                var standings = await uow.Standings
                    .Where(s => s.StandingTypeId == StandingTypeIds.WorldStandings && s.RodeoId == rodeoId)
                    .AsNoTracking()
                    .ToListAsync();

                // Keys pair the member with the nullable event id so they match the key built for
                // each contestant event, and anonymous-type keys compare by property values. When
                // several standings share a key, the first one's earnings win, and a null Earnings
                // counts as 0.
                var current = standings
                    .GroupBy(s => new { s.MemberId, EventId = (EventIds?)s.EventId })
                    .ToDictionary(g => g.Key, g => g.FirstOrDefault()?.Earnings ?? 0m);

                int updatedCount = 0;
                foreach (var ce in contestantEvents)
                {
                    var key = new { ce.MemberId, ce.EventId };
                    decimal baseline = current.ContainsKey(key) ? current[key] : 0m;

                    // Only differing values are written and counted. For example, a standing of
                    // 1500 against a stored 0 sets 1500 and counts 1, while a second run finds no
                    // difference and saves nothing.
                    if (ce.InitialWorldEarnings != baseline)
                    {
                        ce.InitialWorldEarnings = baseline;
                        updatedCount++;
                    }
                }

                if (updatedCount > 0)
                {
                    await uow.SaveChangesAsync();
                    LoggerService.Instance.Info($"InitialWorldEarningsService: Captured initial earnings for {updatedCount} contestant events in rodeo {rodeoId}", null);
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
                LoggerService.Instance.Error($"InitialWorldEarningsService: Error capturing initial world earnings for rodeo {rodeoId}: {ex.GetInnermostException().Message}", null);
            }
        }
    }
}
