using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Exception = System.Exception;

namespace Jalranor.SecretarySystem.Services.Upload.Uploaders
{
    /// <summary>
    /// Sends the rodeo's contract personnel. Rows with no MemberId are never sent.
    /// </summary>
    public class ContractPersonnelUploader : UploaderBase
    {
        public ContractPersonnelUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient) : base(unitOfWork, uploadApiClient, UploadAction.ContractPersonnel) { }

        public override List<Type> GetDependencies()
        {
            return new List<Type>();
        }

        /// <summary>
        /// Always returns an empty result, so this upload never fails validation.
        /// </summary>
        public override async Task<ValidationResult> Validate(int rodeoId, UploadType uploadType)
        {
            ValidationResult result = new ValidationResult();

            // Don't validate anything for this right now, the MemberId may or may not be filled in
            return result;
        }

        protected override async Task<IEnumerable> GetSourceItemsAsync(int rodeoId, UploadType uploadType)
        {
            List<ContractPersonnel> items = await GetData(rodeoId).ToListAsync();
            SetZeroZensavanIdsToNegativePrimaryKey(items);
            // Needs Member to be loaded, which the Include in GetData does. The local MemberId is
            // replaced by the member's ZensavanPersonId in the payload.
            foreach (ContractPersonnel cp in items)
                cp.MemberId = cp.Member.ZensavanPersonId;
            return items;
        }

        private IQueryable<ContractPersonnel> GetData(int rodeoId)
        {
            // The MemberId filter keeps only rows that have a member, so cp.Member is expected to
            // be present in the loop above.
            return UnitOfWork.ContractPersonnel.AsNoTracking().Where(a => a.RodeoId == rodeoId && a.MemberId != null).Include(a => a.Member);
        }
    }
}
