/*
 * Uploads the Phone rows referenced by one rodeo, using UploadAction.Phone. GetData reads the
 * rodeo's MainPhoneId and returns a deferred query for the phones with that ID. Validate adds no
 * checks. GetSourceItemsAsync materializes the phones and passes them to
 * SetZeroZensavanIdsToNegativePrimaryKey.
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
    public class PhoneUploader : UploaderBase
    {
        public PhoneUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient)
            : base(unitOfWork, uploadApiClient, UploadAction.Phone)
        {

        }

        public override List<Type> GetDependencies()
        {
            return new List<Type>();
        }

        /// <summary>
        /// No condition is checked, so the result never carries errors, even when the rodeo has no
        /// phone.
        /// </summary>
        public override async Task<ValidationResult> Validate(int rodeoId, UploadType uploadType)
        {
            var result = new ValidationResult();

            return result;
        }

        protected override async Task<IEnumerable> GetSourceItemsAsync(int rodeoId, UploadType uploadType)
        {
            var source = await this.GetData(rodeoId).ToListAsync();

            this.SetZeroZensavanIdsToNegativePrimaryKey(source);

            return source;
        }

        private IQueryable<Phone> GetData(int rodeoId)
        {
            var ids = new List<int>();
            List<int> queryIds;

            // Filtering on RodeoId yields at most the main phone ID of one rodeo. MainPhoneId is
            // nullable, so a null value is selected as 0.
            queryIds = UnitOfWork.Rodeos
                .AsNoTracking()
                .Where(x => x.RodeoId == rodeoId && x.MainPhoneId!=0)
                .Select(x => x.MainPhoneId??0)
                .Distinct()
                .ToList();
            if (queryIds != null && queryIds.Any())
            {
                ids.AddRange(queryIds);
            }

            // When ids is empty, for example if the rodeo does not exist, this query matches no
            // phones.
            return UnitOfWork.Phones.AsNoTracking().Where(x => ids.Contains(x.PhoneId));
        }
    }
}
