/*
 * Collects the addresses to upload for one rodeo. It first gathers the member ids linked to the
 * rodeo, then the address ids of those members, of the rodeo and of every organization, and
 * finally loads the matching Address rows. GetSourceItemsAsync runs the deferred query built by
 * GetData and passes the loaded list to the base helper before returning it. This uploader
 * declares no dependencies. Validate performs no checks and returns a new ValidationResult.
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
    public class AddressUploader : UploaderBase
    {
        public AddressUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient) : base(unitOfWork,
            uploadApiClient, UploadAction.AddressListUpload)
        {
        }

        public override List<Type> GetDependencies()
        {
            return new List<Type>();
        }

        public override async Task<ValidationResult> Validate(int rodeoId, UploadType uploadType)
        {
            return new ValidationResult();
        }
        
        protected override async Task<IEnumerable> GetSourceItemsAsync(int rodeoId, UploadType uploadType)
        {
            // GetData runs every id lookup right away. Only this final address query is deferred,
            // and ToListAsync runs it here.
            var response = await GetData(rodeoId).ToListAsync();

            SetZeroZensavanIdsToNegativePrimaryKey(response, "");

            return response;
        }
        
        private IQueryable<Address> GetData(int rodeoId)
        {
            // memberIds starts empty and grows across four sources. Each query leaves out ids that
            // are already collected and applies Distinct, so a member found in both contestant
            // events and team members, for example member 7, is added only once.
            var ids = new List<int>();
            var memberIds = new List<int>();

            var queryIds =  UnitOfWork.ContestantEvents
                .AsNoTracking()
                .Where(x => x.RodeoId == rodeoId && !memberIds.Contains(x.MemberId))
                .Select(x => x.MemberId)
                .Distinct()
                .ToList();
            if (queryIds != null && queryIds.Any())
            {
                memberIds.AddRange(queryIds);
            }


            queryIds =  UnitOfWork.TeamMembers
                .AsNoTracking()
                .Include(x => x.Team)
                .Where(x => x.Team.RodeoId == rodeoId && !memberIds.Contains(x.MemberId))
                .Select(x => x.MemberId)
                .Distinct().ToList();
            if (queryIds != null && queryIds.Any())
            {
                memberIds.AddRange(queryIds);
            }


            // A contract person or event entry with a null MemberId is read as 0, so 0 can end up
            // in memberIds.
            queryIds =  UnitOfWork.ContractPersonnel
                .AsNoTracking()
                .Where(x => x.RodeoId == rodeoId && !memberIds.Contains((x.MemberId ?? 0)))
                .Select(x => x.MemberId ?? 0)
                .Distinct()
                .ToList();
            if (queryIds != null && queryIds.Any())
            {
                memberIds.AddRange(queryIds);
            }


            queryIds =  UnitOfWork.EventEntries
                .AsNoTracking()
                .Where(x => x.RodeoId == rodeoId && !memberIds.Contains((x.MemberId ?? 0)))
                .Select(x => x.MemberId ?? 0)
                .Distinct()
                .ToList();
            if (queryIds != null && queryIds.Any())
            {
                memberIds.AddRange(queryIds);
            }

            // Null AddressId values become 0. This list is not made distinct, so two members who
            // share an address add its id twice. That does no harm, because the last query only
            // tests membership.
            ids = UnitOfWork.Members
                .AsNoTracking()
                .Where(x => memberIds.Contains(x.MemberId))
                .Select(x => x.AddressId ?? 0)
                .ToList() ?? new List<int>();

            queryIds =  UnitOfWork.Members
                .AsNoTracking()
                .Where(x => memberIds.Contains(x.MemberId))
                .Select(x => x.HometownAddressId ?? 0)
                .Distinct()
                .ToList();
            if (queryIds != null && queryIds.Any())
            {
                ids.AddRange(queryIds);
            }

            queryIds =  UnitOfWork.Rodeos
                .AsNoTracking()
                .Where(x => x.RodeoId == rodeoId && x.AddressId != 0)
                .Select(x => x.AddressId ?? 0)
                .Distinct()
                .ToList();
            if (queryIds != null && queryIds.Any())
            {
                ids.AddRange(queryIds);
            }

            // No rodeo filter is applied here, so the address of every organization is included,
            // whatever rodeo is being uploaded.
            queryIds =  UnitOfWork.Organizations
                .AsNoTracking()
                .Where(x => x.AddressId != 0)
                .Select(x => x.AddressId ?? 0)
                .Distinct()
                .ToList();
            if (queryIds != null && queryIds.Any())
            {
                ids.AddRange(queryIds);
            }

            // Duplicate ids and 0 entries in ids match at most the rows that carry those ids. The
            // result stays an IQueryable until the caller runs it.
            return UnitOfWork.Addresses
                .AsNoTracking()
                .Where(x => ids.Contains(x.AddressId));
        }

    }
}
