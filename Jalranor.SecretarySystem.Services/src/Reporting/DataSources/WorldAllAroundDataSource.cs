/*
 * Fetches world all-around standings for the rodeo id and what-if flag in the report parameters.
 * All calculation is left to the world standings service resolved from the container.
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
    public class WorldAllAroundDataSource : IDataSource
    {
        public Type DataType => typeof(WorldAllAroundData);

        public Task<IEnumerable> GetData(Report report, ServiceBase service)
        {
            return GetData(report);
        }

        public async Task<IEnumerable> GetData(Report report)
        {
            // Both parameters must exist and hold an int and a bool, or the cast or the Value
            // access throws.
            var rodeoId = (int)report.Parameters.FirstOrDefault(p => p.Name == "@RodeoId").Value;
            var whatIf = (bool)report.Parameters.FirstOrDefault(p => p.Name == "@WhatIf").Value;

            var worldStandingsService = IoC.Get<IWorldStandingsService>();

            return await worldStandingsService.GetWorldAllAroundStandings(rodeoId, whatIf);
        }
    }
}
