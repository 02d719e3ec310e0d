/*
 * Maps rodeo records from the source onto local Rodeo entities during a full download, matching
 * them by the central ZensavanRodeoId. The main phone is loaded with each rodeo so that Process
 * can update it in place or create one. A rodeo with no stored key yet is added and saved right
 * away, and its RodeoId goes back in the result. Because DeleteRecords is false, the delete
 * criteria select nothing.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Jalranor.Common;
using Jalranor.Common.Data.Contracts;
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Data.Local.Migrations;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Jalranor.SecretarySystem.Services.Download.Common;

namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
	public class RodeoDownloader : DownloaderBase<RodeoModel, Rodeo>
	{
		public RodeoDownloader(ISecretarySystemUnitOfWork unitOfWork,
							   IDownloadApiClient downloadApiClient, ILogWebApiClient logWebApiClient)
			: base(unitOfWork, downloadApiClient, logWebApiClient)
		{
			DeleteRecords = false;
		}

		#region Properties

		protected override DownloadAction DownloadAction => DownloadAction.Rodeo;

		protected override RestoreAction RestoreAction => RestoreAction.Rodeo;

		#endregion

		#region Abstract Method Implementation

		protected override int GetPrimaryKey(Rodeo item)
		{
			return item.RodeoId;
		}

		protected override IQueryable<Rodeo> GetDestinationItemsSet()
		{
			// The main phone is eager-loaded so the null check on destination.MainPhone in Process
			// sees a phone that is already stored.
			return base.GetDestinationItemsSet().Include(x => x.MainPhone);
		}

		protected override Func<Rodeo, bool> GetDestinationItemExpression(RodeoModel source)
		{
			{
				// Matching is by the central ZensavanId, not the local key, so a rodeo already present
				// locally is updated instead of duplicated.
				return dest => dest.ZensavanRodeoId == source.ZensavanId;
			}
		}

		protected override Expression<Func<Rodeo, bool>> GetDestinationCriteria()
		{
			// This filter compares against SourceRodeoId, not DestinationRodeoId, because local
			// rodeos carry the central id.
			return r => r.ZensavanRodeoId == SourceRodeoId;
		}

		protected override Expression<Func<Rodeo, bool>> GetItemsToDeleteCriteria(bool isRestore)
		{
			// With DeleteRecords set to false in the constructor, this predicate is false for
			// every row, so no rodeo is picked for deletion on either a download or a restore.
			return c => DeleteRecords;
		}

		protected override async Task<DownloaderResult> Process(RodeoModel source, Rodeo destination)
		{
			var retval = await base.Process(source, destination);

			try
			{
				destination.ZensavanRodeoId = source.ZensavanId;
				// A missing start or end date becomes DateTime.MinValue rather than null.
				destination.StartDate = source.StartDate ?? DateTime.MinValue;
				destination.EndDate = source.EndDate ?? DateTime.MinValue;
				destination.RodeoTypeId = source.RodeoType;
				// Only World rodeos get UseWorldStandings set here. For any other type the current
				// value is left as it is.
				if (destination.RodeoTypeId.Value == RodeoTypeIds.World)
				{
					//Need to call migration class explicitly, otherwise clickonce won't include the assembly.
					new SecretarySystemConfiguration();
					destination.UseWorldStandings = true;
				}

				destination.RodeoCity = source.RodeoCity;
				destination.RodeoStateId = (StateIds)source.RodeoStateId;
				// First throws when no state matches, and the catch below turns that into a failed
				// result.
				destination.RodeoState = UnitOfWork.States.First(s => s.StateId == (StateIds?)source.RodeoStateId);
				destination.UseTagNumber = source.UseTagNumber;

				// When a local phone already exists, it is updated from the source phone.
				if (destination.MainPhone != null)
				{
					// An existing phone is overwritten even when the source has no phone: the
					// number becomes null and the type becomes Unknown.
					destination.MainPhone.PhoneNumber = source.MainPhone?.PhoneNumber;
					destination.MainPhone.PhoneType = source.MainPhone?.PhoneType ?? PhoneType.Unknown;
				}
				else if (source.MainPhone != null && !string.IsNullOrWhiteSpace(source.MainPhone.PhoneNumber))
				{
					// A phone is created only when the source has a number that is not blank.
					destination.MainPhone = await AddOrUpdatePhoneAsync(source.MainPhone);
				}

				// This must run before RodeoId is read below, so that a newly added rodeo has been
				// saved before its key goes into the result.
				await EnsureRodeoExists(source, destination);

				retval.ReturnValue = destination.RodeoId;
			}
			catch (Exception ex)
			{
				retval.Success = false;
				retval.ErrorMessage = $"RodeoDownloader: {ex.Message}";
			}

			return retval;
		}

		private async Task EnsureRodeoExists(RodeoModel source, Rodeo destination)
		{
			// A key of zero or less means the rodeo is not stored yet. A rodeo that already exists
			// is not saved by this method.
			if (destination.RodeoId <= 0)
			{
				UnitOfWork.Rodeos.Add(destination);
				try
				{
					await UnitOfWork.SaveChangesAsync();
				}
				catch (Exception)
				{
					throw;
				}
			}
		}

		#endregion

		#region Methods

		public override List<Type> GetDependencies()
		{
			return new List<Type>
			{
				typeof(RodeoSeasonDownloader)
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
