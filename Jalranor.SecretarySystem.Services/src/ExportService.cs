/*
 * Exports rodeo standings to XML, one file per event, either directly or as a background job.
 * ExportStandings creates the folder, asks the standings service for each event's standings, and
 * writes them sorted by sorting place, overwriting any earlier file of the same name.
 * QueueExportStandings copies the event list, runs the export on the thread pool behind a one-slot
 * semaphore, and logs a failure instead of throwing it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.SecretarySystem.Services.Contracts;

namespace Jalranor.SecretarySystem.Services
{
    /// <summary>
    /// Writes the rodeo standings of each event to an XML file in the scoreboard export folder,
    /// one file per event named after the event (for example "GB.xml").
    /// </summary>
    public class ExportService : ServiceBase, IExportService
    {
        // Queued exports run one after another, so two exports never write the same file at once.
        private readonly SemaphoreSlim _exportLock = new SemaphoreSlim(1, 1);

        public ExportService(IStandingsService standingsService)
        {
            StandingsService = standingsService;
        }

        private IStandingsService StandingsService { get; }

        public async Task ExportStandings(string exportPath, int rodeoId, List<EventIds> eventIds)
        {
            // CreateDirectory does nothing when the folder already exists, so repeated exports
            // need no check.
            Directory.CreateDirectory(exportPath);
            // A null list exports nothing, but the folder is still created.
            foreach (var eventId in eventIds ?? new List<EventIds>())
            {
                // Standings are fetched one event at a time, so each file holds only that event's
                // rows.
                var standings = await StandingsService.GetRodeoEventStandings(rodeoId, new List<EventIds> { eventId }, null, null, null);
                // Contestant numbers and names are joined with " / ", so a two-member team shows
                // as "12 / 34". A missing list gives an empty string.
                var document = new XDocument(
                    new XElement("Standings",
                        new XAttribute("RodeoId", rodeoId),
                        new XAttribute("Event", eventId),
                        new XAttribute("Updated", DateTime.Now.ToString("s")),
                        standings.OrderBy(s => s.SortingPlace).Select(s => new XElement("Standing",
                            new XElement("Place", s.Place),
                            new XElement("ContestantNumber", string.Join(" / ", (s.ContestantEvents ?? new List<Data.Local.Entity.ContestantEvent>()).Select(c => c.ContestantNumber))),
                            new XElement("Name", string.Join(" / ", (s.OrderedTeamMembers ?? new List<Data.Local.Entity.TeamMember>()).Select(m => m.Member?.GetName()))),
                            new XElement("Score", s.GoScoreOrTime),
                            new XElement("Average", s.AverageTotal),
                            new XElement("AverageScores", s.NumberAverageScores),
                            new XElement("AveragePlace", s.AveragePlace),
                            new XElement("Payoff", s.TotalPayoff)))));
                // The file name is the event enum's name plus ".xml", and Save replaces any
                // existing file.
                document.Save(Path.Combine(exportPath, eventId + ".xml"));
            }
        }

        /// <summary>
        /// Starts the export in the background and returns at once; a failure is logged.
        /// </summary>
        public void QueueExportStandings(string exportPath, int rodeoId, List<EventIds> eventIds)
        {
            // The list is copied before the task starts, so changes the caller makes afterwards do
            // not reach the queued export.
            var events = eventIds?.ToList();
            Task.Run(async () =>
            {
                await _exportLock.WaitAsync();
                try
                {
                    await ExportStandings(exportPath, rodeoId, events);
                }
                catch (Exception ex)
                {
                    LoggerService.Instance.Error(ex, $"Standings export to {exportPath} failed", rodeoId);
                }
                finally
                {
                    _exportLock.Release();
                }
            });
        }
    }
}
