/*
 * Builds one printer row per contestant by pairing that contestant's go-round result with their
 * aggregate standings through the same go. GetData reads the report parameters and passes the same
 * filters to both GoRoundDataSource.RetrieveGoRoundData and
 * GoAggregateDataSource.GenerateAggregateData. It then joins the two sequences on MemberId.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    public class NfrPrinterDataSource : IDataSource
    {
        public Type DataType => typeof(NfrPrinterData);
        public Task<IEnumerable> GetData(Report report, ServiceBase service)
        {
            return GetData(report);
        }

        public async Task<IEnumerable> GetData(Report report)
        {
            // @RodeoId must be present: a missing parameter leaves a null Value, and unboxing null
            // to int throws.
            var rodeoId = (int)report.Parameters.FirstOrDefault(p => p.Name == "@RodeoId")?.Value;
            var eventSelectionId = (EventSelectionIds?)report.Parameters.FirstOrDefault(p => p.Name == "@EventSelectionId")?.Value;
            // A missing @GoNumber becomes 0, which is passed both as the go and as asOfGoNumber.
            var goNumber = report.Parameters.FirstOrDefault(p => p.Name == "@GoNumber") == null ? 0 : (int)report.Parameters.FirstOrDefault(p => p.Name == "@GoNumber")?.Value;
            // @WhatIf defaults to false when absent, while the two flags below default to true; a
            // parameter that is present with a null Value makes the bool cast throw.
            var whatIf = report.Parameters.FirstOrDefault(p => p.Name == "@WhatIf") != null && (bool)report.Parameters.FirstOrDefault(p => p.Name == "@WhatIf")?.Value;
            var showAllContestants = report.Parameters.FirstOrDefault(p => p.Name == "@ShowAllContestants") == null || (bool)report.Parameters.FirstOrDefault(p => p.Name == "@ShowAllContestants")?.Value;
            var showWorldEarnings = report.Parameters.FirstOrDefault(p => p.Name == "@ShowWorldEarnings") == null || (bool)report.Parameters.FirstOrDefault(p => p.Name == "@ShowWorldEarnings")?.Value;
            // Unlike @GoNumber, this tests the Value rather than the parameter, so a present
            // parameter with a null value also gives 0.
            var competitionId = report.Parameters.FirstOrDefault(p => p.Name == "@CompetitionId")?.Value == null ? 0 : (int)report.Parameters.FirstOrDefault(p => p.Name == "@CompetitionId")?.Value;
            var goRoundData = (await GoRoundDataSource.RetrieveGoRoundData(rodeoId, eventSelectionId, competitionId, goNumber, whatIf: whatIf, showAllContestants: showAllContestants, showWorldEarnings: showWorldEarnings)) as IEnumerable<GoRoundData>;
            var goAggregateData = (await GoAggregateDataSource.GenerateAggregateData(rodeoId, eventSelectionId, whatIf: whatIf, showAllContestants: showAllContestants, showWorldEarnings: showWorldEarnings, competitionId: competitionId, asOfGoNumber: goNumber)) as IEnumerable<GoAggregateData>;
            var result = new List<NfrPrinterData>();
            // The go-round rows set the order of the result. A contestant with no aggregate row is
            // dropped, and aggregate rows with no go-round row never appear.
            foreach (var row in goRoundData)
            {
                // With duplicate MemberIds, the first aggregate row found is used.
                var aggregateRow =
                    goAggregateData.FirstOrDefault(
                        a => a.MemberId == row.MemberId);
                if (aggregateRow != null)
                {
                    var data = new NfrPrinterData(row, aggregateRow);
                    result.Add(data);
                }
            }
            return result;
        }
    }
}
