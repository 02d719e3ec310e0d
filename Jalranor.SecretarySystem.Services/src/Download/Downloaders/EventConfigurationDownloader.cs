/*
 * Copies event configuration settings from source models onto local EventConfiguration rows for
 * the destination rodeo, and only during a full download. The base downloader drives the work,
 * while this class supplies the key, the row filters, how a source is matched to an existing row
 * and the field mapping. Deletion is limited to ids returned by the base helper. The class
 * declares the rodeo and event downloaders as its dependencies.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Jalranor.Common;
using Jalranor.Common.Data.Contracts;
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Jalranor.SecretarySystem.Services.Download.Common;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
  public class EventConfigurationDownloader : DownloaderBase<EventConfigurationModel, EventConfiguration>
	{
		public EventConfigurationDownloader(ISecretarySystemUnitOfWork unitOfWork,
											IDownloadApiClient downloadApiClient, ILogWebApiClient logWebApiClient)
			: base(unitOfWork, downloadApiClient, logWebApiClient)
		{
			// Setting this to true sends GetItemsToDeleteCriteria into its id-list branch on every
			// download, not only on a restore.
			DeleteRecords = true;
		}

		#region Properties

		protected override DownloadAction DownloadAction => DownloadAction.EventConfiguration;

		protected override RestoreAction RestoreAction => RestoreAction.EventConfiguration;

		#endregion

		#region Abstract Method Implementation

		protected override int GetPrimaryKey(EventConfiguration item)
		{
			return item.EventConfigurationId;
		}

		protected override Expression<Func<EventConfiguration, bool>> GetDestinationCriteria()
		{
			return c => c.RodeoId == DestinationRodeoId;
		}

		protected override async Task<DownloaderResult> Process(EventConfigurationModel source, EventConfiguration destination)
		{
			// The base result is taken first, and a mapping failure below marks that same object
			// as failed, so one result covers the whole record.
			var retval = await base.Process(source, destination);

			try
			{
				// A null DestinationRodeoId is stored as 0.
				destination.RodeoId = DestinationRodeoId ?? 0;
				destination.HasFinal = source.HasFinal;
				destination.FinalsFlag = source.FinalsFlag;
				// A judges-set count of zero or less becomes 1. For example, source 0 gives 1 and
				// source 3 stays 3.
				destination.LeftRightJudgesSets = source.JudgesSets <= 0 ? 1 : source.JudgesSets;
				// This is set to true whatever the source says.
				destination.IncludeInWinnings = true;
				destination.CommitteePurse = source.CommitteePurse;
				destination.CommitteeDayMoneyPurse = source.CommitteeDayMoneyPurse;
				destination.GroundMoneyIncludedInChampionshipPoints = source.GroundMoneyIncludedInChampionshipPoints;
				destination.InProgress = source.InProgress;
				destination.HasWildCard = source.HasWildCard;
				destination.ShootOutRound = source.ShootOutRound;
				destination.ShootOutAmount = source.ShootOutAmount;
				destination.PayoffActionEnum = source.PayoffActionEnum;
				// The flag is forced to true for the BR event, whatever the source flag is.
				// Otherwise the source flag is copied.
				destination.NoRideDeferredPayout = source.EventId == ZensavanEventIds.BR || source.NoRideDeferredPayout;
			}
			catch (Exception ex)
			{
				retval.Success = false;
				retval.ErrorMessage = $"EventConfigurationDownloader: {ex.Message}";
			}

			return retval;
		}

		protected override Expression<Func<EventConfiguration, bool>> GetItemsToDeleteCriteria(bool isRestore)
		{
			if (isRestore || DeleteRecords)
			{
				var ids = GetRestoreItemsToDeleteCriteria();

				// The predicate keeps only entities whose EventConfigurationId is in the id
				// collection from the base helper.
				return c => ids.Contains(c.EventConfigurationId);
			}
			return c => DeleteRecords;
		}

		protected override Func<EventConfiguration, bool> GetDestinationItemExpression(EventConfigurationModel source)
		{
			// An existing local row is reused when both its rodeo and its event id, converted
			// through ToEventId, match the source.
			return d => d.RodeoId == DestinationRodeoId && d.EventId == source.EventId.ToEventId();
		}

		#endregion

		#region Methods

		public override List<Type> GetDependencies()
		{
			return new List<Type>
			{
				typeof(RodeoDownloader),
				typeof(EventDownloader),
			};
		}

		public override bool AppliesTo(DownloadType type)
		{
			// This downloader takes part only in Full downloads.
			return type == DownloadType.Full;
		}

		#endregion
	}
}
