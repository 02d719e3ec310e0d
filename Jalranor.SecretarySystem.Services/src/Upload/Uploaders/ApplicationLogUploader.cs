/*
 * Uploads ApplicationLog rows for a rodeo together with rodeo-less logs from the last fourteen
 * days, and DoUpload follows ApplicationState.UploadLogs. Each loaded log that has a Rodeo gets
 * its RodeoId replaced, and the list then goes through SetZeroZensavanIdsToNegativePrimaryKey.
 * Validation fails only when the whole query is empty. So a rodeo with no logs of its own still
 * passes if any recent rodeo-less log exists.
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
    public class ApplicationLogUploader : UploaderBase
    {
        public ApplicationLogUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient) : base(unitOfWork, uploadApiClient, UploadAction.ApplicationLog)
        {
        }

        public override List<Type> GetDependencies()
        {
            return new List<Type>();
        }

        public override async Task<ValidationResult> Validate(int rodeoId, UploadType uploadType)
        {
            var result = new ValidationResult();

            if (!await GetData(rodeoId).AnyAsync())
            {
                result.AddError("Rodeo is missing ApplicationLog records.");
            }

            return result;
        }

        protected override async Task<IEnumerable> GetSourceItemsAsync(int rodeoId, UploadType uploadType)
        {
            var data = await GetData(rodeoId).ToListAsync();

            if (data != null && data.Any())
            {
                foreach (var item in data)
                {
                    // Rodeo-less logs have no Rodeo to remap from and keep their null RodeoId.
                    if (item.Rodeo == null) continue;
                    // The local rodeo key is swapped for the rodeo's ZensavanRodeoId, so the server
                    // receives the rodeo under its own id.
                    item.RodeoId = item.Rodeo.ZensavanRodeoId;
                    // Clearing the navigation leaves the item carrying only the remapped key.
                    // Because the query used AsNoTracking, these edits live only on the untracked
                    // in-memory copies.
                    item.Rodeo = null;
                }
                // An empty result skips both the loop and this id step, and is returned as the
                // empty list.
                SetZeroZensavanIdsToNegativePrimaryKey(data, string.Empty);
            }
                
            return data;
        }

        private IQueryable<ApplicationLog> GetData(int rodeoId)
        {
            var startDate = DateTime.Today.AddDays(-14);

            // Include loads the Rodeo each log points to, and the remapping loop above reads it.
            return UnitOfWork.ApplicationLog.Include(x => x.Rodeo).Where(x =>
                    x.RodeoId == rodeoId ||
                    (x.RodeoId == null && x.Timestamp >= startDate)).AsNoTracking();
        }

        public override bool DoUpload()
        {
            return ApplicationState.UploadLogs;
        }
    }
}
