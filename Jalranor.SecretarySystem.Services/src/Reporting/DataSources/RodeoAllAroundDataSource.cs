/*
 * Builds the rows for a rodeo's all-around report. It reads the rodeo id and what-if flag from the
 * report parameters. It then asks the standings service whether all rides in the rodeo's
 * competition events are complete. Next it has the service compute all-around standings with
 * settings chosen by rodeo type. Only rows placed 10th or better are returned.
 */
using Caliburn.Micro;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Reporting.DataSources;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    public class RodeoAllAroundDataSource : IDataSource
    {
        public Type DataType => typeof(RodeoAllAroundData);

        public Task<IEnumerable> GetData(Report report, ServiceBase service)
        {
            return GetData(report);
        }

        public async Task<IEnumerable> GetData(Report report)
        {
            // Both parameters must be present with an int and a bool value. If one is missing,
            // FirstOrDefault returns null and reading Value throws.
            var rodeoId = (int)report.Parameters.FirstOrDefault(p => p.Name == "@RodeoId").Value;
            var whatIf = (bool)report.Parameters.FirstOrDefault(p => p.Name == "@WhatIf").Value;

            var uow = IoC.Get<ISecretarySystemUnitOfWork>();
            var standingsService = IoC.Get<IStandingsService>();

            var competitionEventIds = uow.CompetitionEvents.Where(c => c.RodeoId == rodeoId).Select(c => c.CompetitionEventId).ToList();
            var allRidesComplete = await standingsService.AllRidesComplete(competitionEventIds);

            List<RodeoAllAroundData> allaround = null;
            var rodeoType = uow.Rodeos.Where(r => r.RodeoId == rodeoId).Select(r => r.RodeoTypeId).FirstOrDefault();

            // Boys rodeos pass false for completion whatever the rides say, and depth 1 instead of
            // 2. RodeoTypeId is read through .Value, so the rodeo must exist and have a type.
            if (rodeoType.Value != Jalranor.Common.Enum.RodeoTypeIds.BoysRodeo)
            {
                allaround = await standingsService.CalcAllAround(rodeoId, allRidesComplete, whatIf, 2); // calc all the way back to source.
            }
            else
            {
                allaround = await standingsService.CalcAllAround(rodeoId, false, whatIf, 1); // do just overall day money.
            }

            // limit to the top 10 places
            
            var limitedAllarround = allaround.Where(aa => aa.Place <= 10);
            // The Where is deferred and runs only when the report enumerates it. Ties at place 10
            // all stay in.
            return limitedAllarround;
        }
    }
}
