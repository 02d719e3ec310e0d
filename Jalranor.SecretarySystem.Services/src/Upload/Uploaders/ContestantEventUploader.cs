/*
 * Uploads a rodeo's ContestantEvent rows under UploadAction.ContestantEvent using the UploaderBase
 * pipeline. The validation check and the loaded items come from one GetData query keyed on rodeo
 * id, so validation fails exactly when the upload would have no rows to send. The uploader lists
 * no dependencies.
 */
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
    public class ContestantEventUploader : UploaderBase
    {
        public ContestantEventUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient) : base(unitOfWork, uploadApiClient, UploadAction.ContestantEvent) { }

        /// <summary>
        /// A new empty list is returned each time, so no other upload is required to run first.
        /// </summary>
        public override List<Type> GetDependencies()
        {
            return new List<Type>();
        }

        public override async Task<ValidationResult> Validate(int rodeoId, UploadType uploadType)
        {
            ValidationResult result = new ValidationResult();

            // Check to see if there are any ContestantEvent records
            var contestantEvents = await GetData(rodeoId).AnyAsync();

            // Only the presence of at least one matching row is checked; the row contents and the
            // upload type are not examined.
            if (!contestantEvents)
            {
                result.AddError("Rodeo is missing ContestantEvent records.");
            }

            return result;
        }

        protected override async Task<IEnumerable> GetSourceItemsAsync(int rodeoId, UploadType uploadType)
        {
            List<ContestantEvent> items = await GetData(rodeoId).ToListAsync();
            // The whole list is passed to the base helper before it is returned as the upload
            // source.
            SetZeroZensavanIdsToNegativePrimaryKey(items);
            return items;
        }

        private IQueryable<ContestantEvent> GetData(int rodeoId)
        {
            // The rows are read without change tracking and filtered only by RodeoId.
            return UnitOfWork.ContestantEvents.AsNoTracking().Where(a => a.RodeoId == rodeoId);
        }
    }
}
