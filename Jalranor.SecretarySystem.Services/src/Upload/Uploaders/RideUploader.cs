/*
 * Loads the ride results recorded for one rodeo, with each ride's Member and CompetitionEvent
 * attached, for upload under UploadAction.RideResult. Validate and GetSourceItemsAsync each build
 * their own query from GetData, so calling both hits the database twice. Validate only checks that
 * at least one row exists.
 */
using System.Data.Entity;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Services.Upload.Uploaders
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Models;
    using Data.Local.Contracts;
    using Data.Local.Entity;

    public class RideUploader : UploaderBase
    {
        public RideUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient)
            : base(unitOfWork, uploadApiClient, UploadAction.RideResult)
        {
        }

        public override List<System.Type> GetDependencies()
        {
            return new List<System.Type>();
        }

        public override async Task<ValidationResult> Validate(int rodeoId, UploadType uploadType)
        {
            var result = new ValidationResult();
            // AnyAsync runs an existence query without loading any rows. A rodeo with zero ride
            // results gets exactly one error.
            if (!await GetData(rodeoId).AnyAsync())
            {
                result.AddError("Rodeo is missing ride results.");
            }
            return result;
        }

        protected override async Task<IEnumerable> GetSourceItemsAsync(int rodeoId, UploadType uploadType)
        {
            var rides = await GetData(rodeoId).ToListAsync();
            SetZeroZensavanIdsToNegativePrimaryKey(rides);
            return rides;
        }

        private IQueryable<RideResult> GetData(int rodeoId)
        {
            // AsNoTracking means the context does not track the loaded rides, so later changes to
            // these objects are not written back by change tracking.
            return UnitOfWork.Rides.AsNoTracking()
                             .Where(r => r.RodeoId == rodeoId)
                             .Include(a => a.Member)
                             .Include(a => a.CompetitionEvent);
        }
    }
}
