/*
 * Builds the top-gun report for a rodeo. The standings service computes the rows for the requested
 * number of places and the what-if flag. Each row then receives the display order and code of its
 * event, looked up among the rodeo's event entries by member and event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Reporting;
using Jalranor.SecretarySystem.Services.Reporting.DataSources;

namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    public class TopGunDataSource : IDataSource
    {
        public Type DataType => typeof(TopGunData);

        public Task<IEnumerable> GetData(Report report, ServiceBase service)
        {
            return GetData(report);
        }

        public async Task<IEnumerable> GetData(Report report)
        {
            var rodeoId = (int)report.Parameters.FirstOrDefault(p => p.Name == "@RodeoId").Value;
            var whatIf = (bool)report.Parameters.FirstOrDefault(p => p.Name == "@WhatIf").Value;
            // The report screen hands over the places as typed (or as the default "20").
            var placeCount = Convert.ToInt32(report.Parameters.FirstOrDefault(p => p.Name == "@PlaceCount").Value);

            var uow = IoC.Get<ISecretarySystemUnitOfWork>();
            var standingsService = IoC.Get<IStandingsService>();

            var topGunData = await standingsService.CalcTopGun(rodeoId, placeCount, whatIf);

            // Get event order and code for each member's events

            var completeResults = uow.EventEntries
                .Where(eventEntry => eventEntry.CompetitionEvent.RodeoId == rodeoId)
                .Select(eventEntry => new
                {
                    MemberId = eventEntry.MemberId,
                    EventOrder = eventEntry.CompetitionEvent.Event.DisplayOrder,
                    EventCode = eventEntry.CompetitionEvent.Event.Code,
                    EventId = eventEntry.CompetitionEvent.Event.EventId
                })
                .ToList()
                .OrderBy(e => e.EventOrder)
                .ThenBy(e => e.EventCode)
                .ToList();

            // Rows with no matching entry keep the EventOrder and EventCode that the standings
            // service gave them.
            foreach (var item in topGunData)
            {
                var result = completeResults.Where(e => e.MemberId == item.MemberId && e.EventId == item.EventId).FirstOrDefault();

                if (result != null)
                {
                    item.EventOrder = result.EventOrder;
                    item.EventCode = result.EventCode;
                }
            }

            return topGunData;
        }
    }
}
