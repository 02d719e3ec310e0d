/*
 * Uploads RealTimeScoringItem rows under UploadAction.RealTimeScoringItem. Validate adds no
 * checks. GetSourceItemsAsync loads the rows and passes them to
 * SetZeroZensavanIdsToNegativePrimaryKey, naming the key property explicitly.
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
    public class RealTimeScoringItemUploader : UploaderBase
    {
        public RealTimeScoringItemUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient)
            : base(unitOfWork, uploadApiClient, UploadAction.RealTimeScoringItem)
        {

        }

        public override List<Type> GetDependencies()
        {
            return new List<Type>();
        }

        public override async Task<ValidationResult> Validate(int rodeoId, UploadType uploadType)
        {
            var result = new ValidationResult();

            return result;
        }

        protected override async Task<IEnumerable> GetSourceItemsAsync(int rodeoId, UploadType uploadType)
        {
            var source = await this.GetData(rodeoId).ToListAsync();

            // The property name RealTimeScoringQueueId is passed here, whereas the other uploaders
            // call the overload without a name.
            this.SetZeroZensavanIdsToNegativePrimaryKey(source, "RealTimeScoringQueueId");

            return source;
        }

        /// <summary>
        /// This query has no Where clause, so every row in the table is returned whatever rodeoId
        /// is passed.
        /// </summary>
        private IQueryable<RealTimeScoringItem> GetData(int rodeoId)
        {
            return UnitOfWork.RealTimeScoringItems.AsNoTracking();
        }
    }
}
