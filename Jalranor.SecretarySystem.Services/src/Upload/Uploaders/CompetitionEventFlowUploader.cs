/*
 * Uploads CompetitionEventFlow rows selected by the RodeoId of each flow's CompetitionEvent, under
 * UploadAction.CompetitionEventFlow. Validation always passes and no dependency types are
 * reported. The untracked list goes through SetZeroZensavanIdsToNegativePrimaryKey with an empty
 * property name.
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
    public class CompetitionEventFlowUploader : UploaderBase
    {
        public CompetitionEventFlowUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient) : base(unitOfWork, uploadApiClient, UploadAction.CompetitionEventFlow)
        {
        }

        public override List<Type> GetDependencies()
        {
            return new List<Type>();
        }

        public override async Task<ValidationResult> Validate(int rodeoId, UploadType uploadType)
        {
            // Nothing is checked, so a rodeo whose events have no flows is accepted and produces
            // an empty list.
            return new ValidationResult();
        }

        protected override async Task<IEnumerable> GetSourceItemsAsync(int rodeoId, UploadType uploadType)
        {
            var data = await GetData(rodeoId).ToListAsync();
            SetZeroZensavanIdsToNegativePrimaryKey(data, string.Empty);

            return data;
        }

        private IQueryable<CompetitionEventFlow> GetData(int rodeoId)
        {
            // Include attaches the parent CompetitionEvent to every loaded flow. The filter on
            // that navigation becomes part of the database query, so flows of other rodeos' events
            // are never loaded.
            return UnitOfWork.CompetitionEventFlows.AsNoTracking().Include(x => x.CompetitionEvent).Where(x => x.CompetitionEvent.RodeoId == rodeoId);
        }
    }
}
