/*
 * Loads position-sheet rows of type PositionData for a report. It reads the rodeo, event
 * selection, go number and optional competition from the report parameters. It then asks the
 * judging-sheet report service for the matching rows.
 */
using System;
using System.Collections;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts.Judging;

namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    public class PositionDataSource : IDataSource
    {
        public System.Type DataType
        {
            get => typeof(PositionData);
        }

        public Task<IEnumerable> GetData(Report report, ServiceBase service)
        {
            return GetData(report);
        }

        public async Task<IEnumerable> GetData(Report report)
        {

            // The casts need each parameter value to be null or a boxed int; the report screen hands
            // the event selection over as an EventSelectionIds.
            int? rodeoId = (int?)report.Parameters.First(p => p.Name == "@RodeoId").Value;
            // The value is unboxed as a nullable EventSelectionIds first and then converted to
            // int?, because a boxed enum cannot be unboxed straight to int?.
            int? eventSelectionId = (int?)(EventSelectionIds?)report.Parameters.First(p => p.Name == "@EventSelectionId").Value;
            int? goNumber = (int?)report.Parameters.First(p => p.Name == "@GoNumber").Value;
            // Unlike the other three parameters, which First() requires, CompetitionId may be
            // missing; it then becomes null.
            int? competitionId = (int?)report.Parameters.FirstOrDefault(p => p.Name == "@CompetitionId")?.Value;

            // The service is resolved from the Caliburn.Micro IoC container on each call rather
            // than passed in.
            var service = Caliburn.Micro.IoC.Get<IJudgingSheetReportService>();

            var positionSheetData = await service.GetOasData(rodeoId, eventSelectionId, goNumber, competitionId);

            return positionSheetData;
        }

        
    }
}
