/*
 * Collects the reride history rows whose event entry belongs to a given rodeo so the upload base
 * class can send them under UploadAction.RerideHistory. The constructor hands the unit of work and
 * the API client to the base class. GetSourceItemsAsync loads the rows through GetData, passes the
 * list to the base helper SetZeroZensavanIdsToNegativePrimaryKey, and returns it. Validate adds no
 * errors, and GetDependencies lists no other uploader types.
 */
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Services.Models;


namespace Jalranor.SecretarySystem.Services.Upload.Uploaders
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;
    using System.Threading.Tasks;

    using Models;

    using Jalranor.SecretarySystem.Data.Local.Contracts;
    using Jalranor.SecretarySystem.Data.Local.Entity;
    using Jalranor.SecretarySystem.Services.Contracts.WebApi;

    public class RerideHistoryUploader : UploaderBase
    {
        public RerideHistoryUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient)
            : base(unitOfWork, uploadApiClient, UploadAction.RerideHistory)
        {
        }

        public override List<System.Type> GetDependencies()
        {
            return new List<System.Type>();
        }

        public override async Task<ValidationResult> Validate(int rodeoId, UploadType uploadType)
        {
            ValidationResult result = new ValidationResult();
            return result;
        }

        protected override async Task<IEnumerable> GetSourceItemsAsync(int rodeoId, UploadType uploadType)
        {
            var eventEntries = await GetData(rodeoId).ToListAsync();
            SetZeroZensavanIdsToNegativePrimaryKey(eventEntries);
            return eventEntries;
        }

        private IQueryable<RerideHistory> GetData(int rodeoId)
        {
            // The null check drops reride history rows that have no linked event entry. Include
            // loads each row's EventEntry in the same query.
            return this.UnitOfWork.RerideHistories.AsNoTracking()
                .Include(x => x.EventEntry)
                .Where(x => x.EventEntry != null && x.EventEntry.RodeoId == rodeoId);
        }



        
    }
}
