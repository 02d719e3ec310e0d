/*
 * Loads the RuleSetPayoffPlaces rows that match one rodeo's rodeo type, for upload under
 * UploadAction.RuleSetPayoffPlaces. These rows are selected by type rather than by rodeo: GetData
 * first reads the rodeo to find its RodeoTypeId, then filters payoff places by that value. No
 * dependencies are declared, and Validate never adds an error. The loaded list goes through
 * SetZeroZensavanIdsToNegativePrimaryKey keyed on RuleSetPayoffPlacesId.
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
    public class RuleSetPayoffPlacesUploader : UploaderBase
    {
        public RuleSetPayoffPlacesUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient) : base(unitOfWork, uploadApiClient, UploadAction.RuleSetPayoffPlaces)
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
            var resultsIdsList = await GetData(rodeoId).ToListAsync();
            SetZeroZensavanIdsToNegativePrimaryKey(resultsIdsList, nameof(RuleSetPayoffPlaces.RuleSetPayoffPlacesId));

            return resultsIdsList;
        }

        private IQueryable<RuleSetPayoffPlaces> GetData(int rodeoId)
        {
            // This lookup runs at once and synchronously when GetData is called, while the query
            // returned below runs only when ToListAsync enumerates it.
            var rodeo = UnitOfWork.Rodeos.AsNoTracking().FirstOrDefault(x => x.RodeoId == rodeoId);
            // If no rodeo has this id, the filter falls back to the enum's default value, so the
            // result is whatever rows carry that type rather than an error or an empty list.
            var rodeoTypeId = rodeo?.RodeoTypeId ?? default(RodeoTypeIds);

            return UnitOfWork.RuleSetPayoffPlaces.AsNoTracking()
                .Where(x => x.RodeoTypeId == rodeoTypeId);
        }
    }
}
