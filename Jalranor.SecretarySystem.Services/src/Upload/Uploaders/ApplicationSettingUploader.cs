/*
 * Uploads application settings under UploadAction.ApplicationSetting, with no validation rule and
 * no dependency types. The loaded settings pass through SetZeroZensavanIdsToNegativePrimaryKey
 * with the Key property's name.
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
    public class ApplicationSettingUploader : UploaderBase
    {
        public ApplicationSettingUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient) : base(unitOfWork, uploadApiClient, UploadAction.ApplicationSetting)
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
            var data = await GetData(rodeoId).ToListAsync();
            // nameof yields the string "Key" and stays in step if the property is renamed.
            SetZeroZensavanIdsToNegativePrimaryKey(data, nameof(ApplicationSetting.Key));

            return data;
        }

        private IQueryable<ApplicationSetting> GetData(int rodeoId)
        {
            // The rodeoId argument plays no part in the filter. Every setting whose Key is neither
            // null nor empty is returned, whichever rodeo is being uploaded.
            return UnitOfWork.ApplicationSettings.AsNoTracking().Where(x => !string.IsNullOrEmpty(x.Key));
        }
    }
}
