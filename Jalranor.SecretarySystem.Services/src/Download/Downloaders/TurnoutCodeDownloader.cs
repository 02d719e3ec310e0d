using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Jalranor.SecretarySystem.Services.Download.Common;

namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
    /// <summary>
    /// Downloaders are used to take data from one place and compare / insert / update it into a local context data
    /// It is basically a wrapper around EntityFramework that handles inserts, updates, deletions of data. It performs these
    /// operations based on setup from a Command object and the column to compare data on.
    /// </summary>
    public class TurnoutCodeDownloader : DownloaderBase<TurnoutCodeModel, TurnoutCode>
    {
        public TurnoutCodeDownloader(ISecretarySystemUnitOfWork unitOfWork, IDownloadApiClient downloadApiClient, ILogWebApiClient logWebApiClient)
            : base(unitOfWork, downloadApiClient, logWebApiClient)
        {
            // Turnout codes are shared reference data, so codes missing from the download are
            // kept.
            DeleteRecords = false;
        }

        protected override DownloadAction DownloadAction
        {
            // None means this downloader fetches nothing in a regular download; it only acts
            // through the RestoreTurnoutCodes restore action.
            get { return DownloadAction.NotApplicable; }
        }

        protected override RestoreAction RestoreAction
        {
            get { return RestoreAction.TurnoutCode; }
        }

        /// <summary>
        /// Gets a list of downloader types that must be processed before this one
        /// </summary>
        /// <returns></returns>
        public override List<Type> GetDependencies()
        {
            // TradeHistoryDownloader lists this type as a dependency, so turnout codes exist
            // before trades are linked.
            List<Type> dependency = new List<Type>
            {
                typeof(RodeoDownloader),
                typeof(EventDownloader),
            };

            return dependency;
        }

        //  delegated functions
        protected override int GetPrimaryKey(TurnoutCode item)
        {
            // The key is cast to int; a TurnoutCodeId outside the int range would overflow.
            return (int)item.TurnoutCodeId;
        }

        protected override System.Linq.Expressions.Expression<Func<TurnoutCode, bool>> GetDestinationCriteria()
        {
            // Turnout codes are not scoped to a rodeo, so every local code is a candidate for
            // matching.
            return c => true;
        }

        protected override Expression<Func<TurnoutCode, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            if (isRestore || DeleteRecords)
            {
                List<int> ids = GetRestoreItemsToDeleteCriteria();
                return c => ids.Contains((int)c.TurnoutCodeId);
            }
            else
            {
                // DeleteRecords is false here, so outside a restore no row matches and nothing is
                // removed.
                return c => DeleteRecords;
            }
        }
        //  delegated functions

        protected override Func<TurnoutCode, bool> GetDestinationItemExpression(TurnoutCodeModel source)
        {
            Func<TurnoutCode, bool> retval = d =>
            {
                // Codes keep the server id as their local key, so ids are compared directly.
                return d.TurnoutCodeId == source.TurnoutCodeId;
            };

            return retval;
        }

        /// <summary>
        /// Executed after a GetAsync operation is completed
        /// </summary>
        /// <param name="destination"></param>
        /// <returns></returns>
        protected override async Task<DownloaderResult> Process(TurnoutCodeModel source, TurnoutCode destination)
        {
            DownloaderResult retval = await base.Process(source, destination);
            int? rodeoId = DestinationRodeoId;

            return retval;
        }

        /// <summary>
        /// Determines whether this downloader applies to the specified type
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public override bool AppliesTo(DownloadType type)
        {
            return type == DownloadType.Rodeo;
        }
    }
}
