/*
 * Builds the contract personnel report rows for one rodeo from two unit-of-work queries. Member
 * personnel come first, ordered by type sequence. Stock contractors are appended after them with
 * empty membership fields, so member rows always precede stock rows.
 */
using System;
using System.Collections;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Extensions;

namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    public class ContractPersonnelDataSource : IDataSource
    {
        public Type DataType
        {
            get { return typeof(ContractPersonnelData); }
        }

        /// <summary>
        /// The service argument is not used; this overload only forwards to the single-argument
        /// GetData.
        /// </summary>
        public Task<IEnumerable> GetData(Report report, ServiceBase service)
        {
            return GetData(report);
        }

        public async Task<IEnumerable> GetData(Report report)
        {
            var rodeoId = report.GetParameterValue<int?>("@RodeoId");

            var uow = IoC.Get<ISecretarySystemUnitOfWork>();
            // Only personnel whose member has a MemberId above zero are kept, and this List
            // becomes the returned result so stock rows can be added to it.
            var resultMembers = await uow.ContractPersonnel
                .Include(x => x.Member)
                .Include(x => x.ContractPersonnelType)
                .Where(x => x.RodeoId == rodeoId && x.Member.MemberId > 0)
                .OrderBy(x => x.ContractPersonnelType.Sequence)
                .Select
                (x => new ContractPersonnelData
                {
                    ContractorName = x.Member.FirstName + " " + x.Member.LastName,
                    ContractorType = x.ContractPersonnelType.Description,
                    MembershipNumber = x.Member.MemberNumber.ToString(),
                    MembershipCD = x.Member.CardType.LegacyPrefix
                }
                )
                .ToListAsync();

            // Stock contractors are loaded first, then sorted in memory by the numeric value of
            // ContractorTypeId.
            var resultStock =
                (await uow.RodeoStockContractors
                    .Include(rc => rc.Contractor)
                    .Where(x => x.RodeoId == rodeoId)
                    .Distinct()
                    .ToListAsync())
                .OrderBy(x => (int) x.ContractorTypeId);


            // Each stock contractor's type text comes from EnumerateUtil.GetDescription of its
            // ContractorTypeId.
            foreach (var fc in resultStock)
            {
                resultMembers.Add
                (new ContractPersonnelData
                {
                    ContractorName = fc.Name,
                    ContractorType = EnumerateUtil.GetDescription(fc.ContractorTypeId),
                    MembershipNumber = string.Empty,
                    MembershipCD = string.Empty
                }
                );
            }

            return resultMembers;
        }
    }
}
