/*
 * Uploads a rodeo's event configuration rows under UploadAction.EventConfiguration, first setting
 * each row's InProgress flag from the rodeo's competition events. Validate and GetSourceItemsAsync
 * share GetData, which selects untracked EventConfigurations by rodeo id, so the flags are set on
 * entities the context does not track.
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
    public class EventConfigurationUploader : UploaderBase
    {
        public EventConfigurationUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient) : base(unitOfWork, uploadApiClient, UploadAction.EventConfiguration) { }

        public override List<Type> GetDependencies()
        {
            return new List<Type>();
        }

        public override async Task<ValidationResult> Validate(int rodeoId, UploadType uploadType)
        {
            ValidationResult result = new ValidationResult();

            // Check to see if there is any event configuration present
            var configurations = await GetData(rodeoId).AnyAsync();

            // No configuration row for the rodeo means an error; otherwise the result is returned
            // with no errors added here.
            if (!configurations)
            {
                result.AddError("Rodeo is missing event configuration.");
            }
            return result;
        }

        protected override async Task<IEnumerable> GetSourceItemsAsync(int rodeoId, UploadType uploadType)
        {
            List<EventConfiguration> items = await GetData(rodeoId).ToListAsync();

            SetZeroZensavanIdsToNegativePrimaryKey(items);

            // Set events in progress based on competition event all rides complete
            foreach (var item in items)
            {
                // Runs one synchronous query per configuration over CompetitionEvents for the same
                // rodeo and event. All is true on an empty set, so an event with no competition
                // events counts as complete: flags {true, false} give InProgress true, while
                // {true, true} or none give false.
                if (!UnitOfWork.CompetitionEvents.Where(c => c.RodeoId == rodeoId && c.EventId == item.EventId).All(c => c.AllRidesComplete))
                {
                    item.InProgress = true;
                }
                else
                {
                    item.InProgress = false;
                }
            }

            return items;
        }

        private IQueryable<EventConfiguration> GetData(int rodeoId)
        {
            return UnitOfWork.EventConfigurations.AsNoTracking().Where(c => c.RodeoId == rodeoId);
        }
    }
}
