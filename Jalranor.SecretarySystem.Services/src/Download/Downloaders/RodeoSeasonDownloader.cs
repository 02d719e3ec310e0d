/*
 * Copies rodeo seasons from the download service into local RodeoSeason rows for the all-standings
 * download. Seasons are matched by RodeoSeasonId, and every local season is in scope. No
 * dependencies are declared, and the delete criterion never selects a row. Before the base
 * processing runs, Process copies the source id and sets whether the season counts toward
 * standings.
 */
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Download.Common;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.Common.Models;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;

namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
    public class RodeoSeasonDownloader : DownloaderBase<RodeoSeasonModel, RodeoSeason>
    {
        public RodeoSeasonDownloader(ISecretarySystemUnitOfWork unitOfWork, IDownloadApiClient downloadApiClient, ILogWebApiClient logWebApiClient) : base(unitOfWork, downloadApiClient, logWebApiClient)
        {
            // Because of this, GetItemsToDeleteCriteria yields a predicate that is false for every
            // row.
            DeleteRecords = false;
        }

        protected override DownloadAction DownloadAction => DownloadAction.RodeoSeason;
        protected override RestoreAction RestoreAction => RestoreAction.RodeoSeason;

        protected override int GetPrimaryKey(RodeoSeason item)
        {
            return item.RodeoSeasonId;
        }

        protected override IQueryable<RodeoSeason> GetDestinationItemsSet()
        {
            return base.GetDestinationItemsSet();
        }

        protected override Func<RodeoSeason, bool> GetDestinationItemExpression(RodeoSeasonModel source)
        {
            // Source and local rows share the same RodeoSeasonId, so matching is by that key with
            // no translation.
            return dest => dest.RodeoSeasonId == source.RodeoSeasonId;
        }

        protected override Expression<Func<RodeoSeason, bool>> GetDestinationCriteria()
        {
            // No rodeo filter applies here, because seasons are not tied to one rodeo.
            return r => true;
        }

        protected override Expression<Func<RodeoSeason, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            return c => DeleteRecords;
        }

        public override List<Type> GetDependencies()
        {
            return new List<Type>();
        }
		protected override Task<DownloaderResult> Process(RodeoSeasonModel source, RodeoSeason destination)
		{
			// The id is copied before base.Process so that the local row keeps the server's key.
			destination.RodeoSeasonId = source.RodeoSeasonId;
			// The year tested is the destination's value at this point, before base.Process runs:
			// 2026 or later sets InStandings to true, and 2025 sets it to false.
			if (destination.SeasonYear >= 2026)
			{
				// Automatically set to get included when year 2026+ are downloaded.
				destination.InStandings = true;
			}
			else
			{
				// Legacy seasons not included.
				destination.InStandings = false;
            }
            return base.Process(source, destination);
        }

  		public override bool AppliesTo(DownloadType type)
        {
            return type == DownloadType.AllStandings;
        }
    }
}
