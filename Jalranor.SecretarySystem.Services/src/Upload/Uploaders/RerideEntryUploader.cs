/*
 * Uploads a rodeo's RerideEntry rows under UploadAction.RerideEntry. Validate produces an empty
 * result, while GetSourceItemsAsync loads the entries filtered by RodeoId and passes them to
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
    public class RerideEntryUploader : UploaderBase
    {
        public RerideEntryUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient)
            : base(unitOfWork, uploadApiClient, UploadAction.RerideEntry)
        {

        }

        public override List<Type> GetDependencies()
        {
            return new List<Type>();
        }

        /// <summary>
        /// The method is not async. It builds the empty result inside Task.Run, which queues the
        /// work on the thread pool, and returns that task.
        /// </summary>
        public override Task<ValidationResult> Validate(int rodeoId, UploadType uploadType)
        {
            return Task.Run(() =>
            {
                var result = new ValidationResult();

                return result;
            });
        }

        protected override async Task<IEnumerable> GetSourceItemsAsync(int rodeoId, UploadType uploadType)
        {
            var source = await this.GetData(rodeoId).ToListAsync();

            this.SetZeroZensavanIdsToNegativePrimaryKey(source);

            return source;
        }

        private IQueryable<RerideEntry> GetData(int rodeoId)
        {
            // The entries are read without change tracking and limited to the given rodeo. The
            // query is deferred until GetSourceItemsAsync calls ToListAsync.
            return UnitOfWork.RerideEntries.AsNoTracking().Where(a => a.RodeoId == rodeoId);
        }
    }
}
