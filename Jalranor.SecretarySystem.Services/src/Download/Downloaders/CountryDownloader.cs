/*
 * Mirrors the server's country list into the local Country table, matching rows on CountryId.
 * Every local country is a candidate for matching, and the downloader has no prerequisites.
 * Because DeleteRecords is set in the constructor, deletions use the base class's restore id list.
 * The other branch would remove countries whose ids are absent from DestinationIds. This
 * downloader applies only to a full download.
 */
using Jalranor.Common.Data;
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;      // ILogWebApiClient
using Jalranor.SecretarySystem.Services.Download.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
    /// <summary>
    /// Handles downloading country records from the server to local SQLite DB.
    /// </summary>
    public class CountryDownloader : DownloaderBase<CountryModel, Country>
    {
        #region Construction

        public CountryDownloader(ISecretarySystemUnitOfWork unitOfWork, 
            IDownloadApiClient downloadApiClient,
            ILogWebApiClient logWebApiClient)
            : base(unitOfWork, downloadApiClient, logWebApiClient)
        {
            DeleteRecords = true;
        }

        #endregion

        #region Abstract method implementation

        public override List<Type> GetDependencies()
        {
            // An empty list means no other downloader has to run before this one.
            return new List<Type>();
        }

        protected override Jalranor.Common.Enum.DownloadAction DownloadAction => Jalranor.Common.Enum.DownloadAction.Country;
        protected override Jalranor.Common.Enum.RestoreAction RestoreAction => Jalranor.Common.Enum.RestoreAction.Country;

        protected override int GetPrimaryKey(Country item)
        {
            // CountryId is cast to int because the base class works with integer keys.
            return (int)item.CountryId;
        }

        protected override System.Linq.Expressions.Expression<Func<Country, bool>> GetDestinationCriteria()
        {
            return c => true;
        }

        protected override System.Linq.Expressions.Expression<Func<Country, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            if (isRestore || DeleteRecords)
            {
                List<int> ids = GetRestoreItemsToDeleteCriteria();

                return c => ids.Contains((int)c.CountryId);
            }
            else
            {
                // For example, with DestinationIds {1, 2}, country 3 matches this predicate and is
                // deleted, while countries 1 and 2 are kept.
                return c => DestinationIds.All(id => id != (int)c.CountryId);
            }
        }

        protected override Func<Country, bool> GetDestinationItemExpression(CountryModel source)
        {
            // The match is on the key alone, so a source country updates the local row that has
            // the same CountryId.
            return c => c.CountryId == source.CountryId;
        }

        public override bool AppliesTo(DownloadType type)
        {
            return type == DownloadType.Full;
        }

        #endregion
    }
}
