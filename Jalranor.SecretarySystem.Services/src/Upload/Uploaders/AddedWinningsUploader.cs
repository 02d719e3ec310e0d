/*
 * Loads the AddedWinnings rows of one rodeo for upload under UploadAction.AddedWinnings. The rows
 * are read without change tracking and passed through the base class's
 * SetZeroZensavanIdsToNegativePrimaryKey before being returned. Validation always succeeds and no
 * dependency types are reported.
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
    public class AddedWinningsUploader : UploaderBase
    {
        public AddedWinningsUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient) : base(unitOfWork, uploadApiClient, UploadAction.AddedWinnings)
        {
        }

        /// <summary>
        /// Returns a new empty list on every call, so a caller that adds to it changes nothing seen
        /// by later calls.
        /// </summary>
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
            // ToListAsync runs the query once, and the id step below then works on these in-memory
            // objects.
            var data = await GetData(rodeoId).ToListAsync();
            SetZeroZensavanIdsToNegativePrimaryKey(data, string.Empty);

            return data;
        }

        private IQueryable<AddedWinnings> GetData(int rodeoId)
        {
            // AsNoTracking means the unit of work does not track the loaded entities, so edits
            // made to them are not picked up by its change tracking.
            return  UnitOfWork.AddedWinnings.AsNoTracking().Where(a => a.RodeoId == rodeoId);
        }
    }
}
