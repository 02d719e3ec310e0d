/*
 * Downloads the state reference list, which is not scoped to a rodeo. Every local state is in
 * scope and matched by StateId. Process copies country, id, description and code onto the row
 * after the base step. It depends on the country downloader and runs only for plain downloads.
 */
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Jalranor.SecretarySystem.Services.Download.Common;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
    public class StateDownloader : DownloaderBase<StateModel, State>
    {
        public StateDownloader(ISecretarySystemUnitOfWork unitOfWork,
            IDownloadApiClient downloadApiClient,
            ILogWebApiClient logWebApiClient)
            : base(unitOfWork, downloadApiClient, logWebApiClient)
        {
            // Because GetItemsToDeleteCriteria returns this flag, false makes its predicate match
            // no row.
            DeleteRecords = false;
        }

        protected override DownloadAction DownloadAction => DownloadAction.State;
        protected override RestoreAction RestoreAction => RestoreAction.State;

        protected override int GetPrimaryKey(State item)
        {
            // The cast suggests StateId is not stored as a plain int, and the base works with int
            // keys.
            return (int)item.StateId;
        }

        protected override Expression<Func<State, bool>> GetDestinationCriteria()
        {
            // States are shared reference data, so no row is filtered out.
            return s => true;
        }

        protected override Expression<Func<State, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            return c => DeleteRecords;
        }

        protected override Func<State, bool> GetDestinationItemExpression(StateModel source)
        {
            return s => (s.StateId == source.StateId);
        }

        public override List<Type> GetDependencies()
        {
            return new List<Type>() { typeof(CountryDownloader) };
        }

        public override bool AppliesTo(DownloadType type)
        {
            return type == DownloadType.Download;
        }

        protected override async Task<DownloaderResult> Process(StateModel source, State destination)
        {
            var retval = await base.Process(source, destination);

            try
            {
                // A missing country id is stored as 0.
                destination.CountryId = source.CountryId ?? 0;
                // Copying the source id keeps later downloads matching this row in
                // GetDestinationItemExpression.
                destination.StateId = source.StateId;
                destination.Description = source.Description;
                destination.Code = source.Code;
            }
            catch (Exception exception)
            {
                retval.Success = false;
                retval.ErrorMessage = $"StateDownloader: {exception.Message}";
            }

            return retval;
        }
    }
}
