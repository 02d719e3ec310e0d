/*
 * Collects ApplicationLogDetail records by going through their parent ApplicationLog rows. These
 * are the logs tied to the rodeo plus rodeo-less logs from the last fourteen days. Validation
 * fails when that query finds nothing, and DoUpload reports ApplicationState.UploadLogs.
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
    public class ApplicationLogDetailUploader : UploaderBase
    {
        public ApplicationLogDetailUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient) : base(unitOfWork, uploadApiClient, UploadAction.ApplicationLogDetail)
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
                result.AddError("Rodeo is missing ApplicationLogDetail records.");
            }

            return result;
        }

        protected override async Task<IEnumerable> GetSourceItemsAsync(int rodeoId, UploadType uploadType)
        {
            var data = await GetData(rodeoId).ToListAsync();
            // Unlike most uploaders here, which pass an empty string, the id step is given the
            // name produced by nameof(ApplicationLog.ApplicationLogId).
            SetZeroZensavanIdsToNegativePrimaryKey(data, nameof(ApplicationLog.ApplicationLogId));

            return data;
        }

        private IQueryable<ApplicationLogDetail> GetData(int rodeoId)
        {
            // This is midnight, local time, fourteen days before today. A rodeo-less log stamped
            // at or after that instant is included, and one stamped a second earlier is not.
            var startDate = DateTime.Today.AddDays(-14);

            // The query starts from ApplicationLog and projects each log's ApplicationLogDetail.
            // Logs without a detail are filtered out first, so no null reaches the list.
            return UnitOfWork.ApplicationLog.Include(x => x.ApplicationLogDetail).Where(x =>
                        (x.RodeoId == rodeoId || (x.RodeoId == null && x.Timestamp >= startDate)) &&
                        x.ApplicationLogDetail != null).AsNoTracking()
                .Select(x => x.ApplicationLogDetail);
        }

        /// <summary>
        /// Returns the current ApplicationState.UploadLogs value in place of the base class's
        /// answer.
        /// </summary>
        public override bool DoUpload()
        {
            return ApplicationState.UploadLogs;
        }
    }
}
