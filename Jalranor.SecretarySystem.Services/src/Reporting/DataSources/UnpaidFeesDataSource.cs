/*
 * Turns the unpaid-fee records of a rodeo into report rows. It copies each field and flattens each
 * record's event list into one comma-separated string.
 */
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    public class UnpaidFeesDataSource : IDataSource
    {
        public Type DataType => typeof(UnpaidFeesData);

        public Task<IEnumerable> GetData(Report report, ServiceBase service)
        {
            return GetData(report);
        }

        public async Task<IEnumerable> GetData(Report report)
        {
            var currentRodeoId = (int)report.Parameters.FirstOrDefault(p => p.Name == "@RodeoId").Value;

            var unpaidFees = await DataService.GetUnpaidFeesData(currentRodeoId);

            // Select is deferred, so rows are built when the report enumerates them. Events A and
            // B become "A, B", and an empty list becomes an empty string.
            return unpaidFees.Select(s => new UnpaidFeesData()
                {
                    OrganizationId = s.OrganizationId,
                    OrganizationName = s.OrganizationName,
                    ContestantName = s.ContestantName,
                    MemberId = s.MemberId,
                    LegacyPrefix = s.LegacyPrefix,
                    MemberNumber = s.MemberNumber,
                    Fees = s.Fees,
                    PaidAtOffice = s.PaidAtOffice,
                    Competed = s.Competed,
                    Events = string.Join(", ", s.Events)
                });
        }
    }
}
