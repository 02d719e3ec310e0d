/*
 * Gathers the Member rows linked to one rodeo and hands them to the shared upload pipeline in
 * UploaderBase under UploadAction.Member. GetData collects member IDs from ten rodeo-scoped
 * tables, running one query per table, and then returns a deferred query over Members restricted
 * to those IDs. Validate and GetSourceItemsAsync each call GetData separately, so the ID
 * collection runs again for each call. Validate reports an error when no member is found.
 * GetSourceItemsAsync loads the rows and passes them through
 * SetZeroZensavanIdsToNegativePrimaryKey before returning them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Services.Upload.Uploaders
{
    public class MemberUploader : UploaderBase
    {
        public MemberUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient)
            : base(unitOfWork, uploadApiClient, UploadAction.Member)
        {

        }

        /// <summary>
        /// A new, empty list is built on each call, so this uploader reports no dependency types.
        /// </summary>
        public override List<Type> GetDependencies()
        {
            return new List<Type>();
        }

        /// <summary>
        /// The ten ID queries in GetData run here, followed by one existence query on Members. An
        /// empty rodeo yields the single error below.
        /// </summary>
        public override async Task<ValidationResult> Validate(int rodeoId, UploadType uploadType)
        {
            var result = new ValidationResult();

            if (!await this.GetData(rodeoId).AnyAsync())
            {
                result.AddError("Rodeo is missing Member records.");
            }

            return result;
        }

        protected override async Task<IEnumerable> GetSourceItemsAsync(int rodeoId, UploadType uploadType)
        {
            // The member rows are materialized with no change tracking, and the list is passed to
            // the base helper before it is returned.
            var source = await this.GetData(rodeoId).ToListAsync();

            this.SetZeroZensavanIdsToNegativePrimaryKey(source);

            return source;
        }

        /// <summary>
        /// The ID list doubles as an exclusion filter: each table query skips IDs found by the
        /// earlier ones. For example, if contestant events give {5, 7} and team members give {7,
        /// 9}, the second query returns only {9}, leaving {5, 7, 9}. Each ToList runs at once, so
        /// every query sees the list as it stood at that point.
        /// </summary>
        private IQueryable<Member> GetData(int rodeoId)
        {
            var memberIds = new List<int>();
            List<int> queryIds;

            queryIds = UnitOfWork.ContestantEvents.AsNoTracking()
                .Where(x => x.RodeoId == rodeoId && !memberIds.Contains(x.MemberId))
                .Select(x => x.MemberId)
                .Distinct()
                .ToList();
            if (queryIds != null && queryIds.Any())
            {
                memberIds.AddRange(queryIds);
            }
            
            // Team members carry no RodeoId of their own, so the rodeo is matched through the
            // related Team.
            queryIds = UnitOfWork.TeamMembers.AsNoTracking().Include(x => x.Team)
                .Where(x => x.Team.RodeoId == rodeoId && !memberIds.Contains(x.MemberId))
                .Select(x => x.MemberId)
                .Distinct()
                .ToList();
            if (queryIds != null && queryIds.Any())
            {
                memberIds.AddRange(queryIds);
            }

            // MemberId is nullable here, and rows without one map to 0, both in the exclusion
            // check and in the selected value.
            queryIds = UnitOfWork.AddedWinnings.AsNoTracking().AsNoTracking()
                .Where(x => x.RodeoId == rodeoId && !memberIds.Contains(x.MemberId??0))
                .Select(x => x.MemberId??0)
                .Distinct()
                .ToList();
            if (queryIds != null && queryIds.Any())
            {
                memberIds.AddRange(queryIds);
            }

            queryIds = UnitOfWork.AggregateData.AsNoTracking()
                .Where(x => x.RodeoId == rodeoId && !memberIds.Contains(x.MemberId))
                .Select(x => x.MemberId)
                .Distinct()
                .ToList();
            if (queryIds != null && queryIds.Any())
            {
                memberIds.AddRange(queryIds);
            }

            queryIds = UnitOfWork.Fees.AsNoTracking()
                .Where(x => x.RodeoId == rodeoId && !memberIds.Contains(x.MemberId))
                .Select(x => x.MemberId)
                .Distinct()
                .ToList();
            if (queryIds != null && queryIds.Any())
            {
                memberIds.AddRange(queryIds);
            }

            queryIds = UnitOfWork.Payments.AsNoTracking()
                .Where(x => x.RodeoId == rodeoId && !memberIds.Contains(x.MemberId))
                .Select(x => x.MemberId)
                .Distinct()
                .ToList();
            if (queryIds != null && queryIds.Any())
            {
                memberIds.AddRange(queryIds);
            }

            queryIds = UnitOfWork.Standings.AsNoTracking()
                .Where(x => x.RodeoId == rodeoId && !memberIds.Contains(x.MemberId))
                .Select(x => x.MemberId)
                .Distinct()
                .ToList();
            if (queryIds != null && queryIds.Any())
            {
                memberIds.AddRange(queryIds);
            }

            // As with added winnings, a null MemberId on contract personnel becomes 0.
            queryIds = UnitOfWork.ContractPersonnel.AsNoTracking()
                .Where(x => x.RodeoId == rodeoId && !memberIds.Contains(x.MemberId??0))
                .Select(x => x.MemberId??0)
                .Distinct()
                .ToList();
            if (queryIds != null && queryIds.Any())
            {
                memberIds.AddRange(queryIds);
            }

            queryIds = UnitOfWork.EventEntries.AsNoTracking()
                .Where(x => x.RodeoId == rodeoId && !memberIds.Contains(x.MemberId ?? 0))
                .Select(x => x.MemberId ?? 0)
                .Distinct()
                .ToList();
            if (queryIds != null && queryIds.Any())
            {
                memberIds.AddRange(queryIds);
            }

            queryIds = UnitOfWork.ReplacementContestants.AsNoTracking()
                .Where(x => x.RodeoId == rodeoId && !memberIds.Contains(x.MemberId))
                .Select(x => x.MemberId)
                .Distinct()
                .ToList();
            if (queryIds != null && queryIds.Any())
            {
                memberIds.AddRange(queryIds);
            }

            // The query is deferred and runs only when the caller enumerates it. By then memberIds
            // is complete, since nothing adds to it after this point.
            return UnitOfWork.Members.AsNoTracking().Where(x => memberIds.Contains(x.MemberId));
        }
    }
}
