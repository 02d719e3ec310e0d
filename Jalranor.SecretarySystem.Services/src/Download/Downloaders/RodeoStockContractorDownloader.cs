/*
 * Links contractors to the destination rodeo as RodeoStockContractor rows during a Bucksheet
 * download. A source is matched to an existing row by rodeo and by the contractor's ZensavanId,
 * using the Contractor that is eager-loaded with each row. Process turns central contractor ids
 * into local ContractorIds through a contractor list that is loaded from SourceItems the first
 * time it is needed. When rows are deleted, their RodeoStockContractorEventConfiguration links are
 * marked for removal too.
 */
using System.Collections.Generic;
using System;
using System.Data.Entity;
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
  public class RodeoStockContractorDownloader : DownloaderBase<RodeoStockContractorModel, RodeoStockContractor>
	{
		public RodeoStockContractorDownloader(ISecretarySystemUnitOfWork unitOfWork, IDownloadApiClient downloadApiClient,
												ILogWebApiClient logWebApiClient)
			: base(unitOfWork, downloadApiClient, logWebApiClient)
		{
			// ContractorDownloader makes these rows on a download; only a restore deletes the unmatched ones.
			DeleteRecords = false;
		}

		#region Properties

		protected override DownloadAction DownloadAction => DownloadAction.Unknown;

		protected override RestoreAction RestoreAction => RestoreAction.RodeoStockContractor;

		#endregion

		#region Methods

		public override List<Type> GetDependencies()
		{
			return new List<Type>
			{
				typeof(RodeoDownloader),
				typeof(ContractorDownloader)
			};
		}

		protected override int GetPrimaryKey(RodeoStockContractor item)
		{
			return item.RodeoStockContractorId;
		}



		protected override Expression<Func<RodeoStockContractor, bool>> GetDestinationCriteria()
		{
			return c => c.RodeoId == DestinationRodeoId;
		}

		protected override IQueryable<RodeoStockContractor> GetDestinationItemsSet()
		{
			// Contractor is included because the matching predicate below reads
			// d.Contractor.ZensavanId.
			return base.GetDestinationItemsSet().Include(x => x.Contractor);
		}



		protected override Func<RodeoStockContractor, bool> GetDestinationItemExpression(RodeoStockContractorModel source)
		{
			// This is a Func, not an Expression, so it runs in memory against rows that are
			// already loaded.
			return d => d.RodeoId == DestinationRodeoId
						&& d.Contractor.ZensavanId == source.ContractorId;
		}

		/// <summary>
		/// Get Items to Delete
		/// </summary>
		protected override Expression<Func<RodeoStockContractor, bool>> GetItemsToDeleteCriteria(bool isRestore)
		{
			if (isRestore || DeleteRecords)
			{
				var ids = GetRestoreItemsToDeleteCriteria();

				return c => ids.Contains(c.RodeoStockContractorId);
			}
			// On a download, with DeleteRecords false, this predicate is false for every row, so
			// nothing is deleted.
			return c => DeleteRecords;
		}

		/// <summary>
		///  Map DataModels based on our source Models.
		/// </summary>
		protected override async Task<DownloaderResult> Process(RodeoStockContractorModel source, RodeoStockContractor destination)
		{
			var retval = await base.Process(source, destination);
			var destinationRodeoId = DestinationRodeoId;

			try
			{
				// The contractor list must be loaded before the lookup below.
				await EnsureReferenceDataLoadedAsync();

				// When there is no destination rodeo, RodeoId is left unchanged.
				if (destinationRodeoId.HasValue)
				{
					destination.RodeoId = destinationRodeoId.Value;
				}

				// The central contractor id is turned into the local ContractorId through the
				// contractor list.
				var stockContractor = StockContractors?.FirstOrDefault(x => x.ZensavanId == source.ContractorId);
				if (stockContractor != null)
				{
					destination.ContractorId = stockContractor.ContractorId;
				}
				else
				{
					// When no contractor matches, the result is marked failed and ContractorId is
					// left unchanged.
					retval.Success = false;
					retval.ErrorMessage = "RodeoStockContractorDownloader: Stock Contractor is null";
				}
			}
			catch (Exception ex)
			{
				retval.Success = false;
				retval.ErrorMessage = $"RodeoStockContractorDownloader: {ex.Message}";
			}

			return retval;
		}

		

		public override bool AppliesTo(DownloadType type)
		{
			return type == DownloadType.Bucksheet;
		}

		#endregion

		#region Download Functionality

		/// <summary>
		/// The contractor list is public and settable, so a list set from outside is used as long
		/// as it is not empty.
		/// </summary>
		public List<Contractor> StockContractors { get; set; }

		private async Task EnsureReferenceDataLoadedAsync()
		{
			// An empty list counts as not loaded. If no contractor matches, every Process call
			// queries again.
			if (StockContractors == null || !StockContractors.Any())
			{
				// Zero contractor ids are skipped. The sequence is deferred and is translated into
				// the IN filter of the query below.
				var ids = SourceItems.Where(e => e.ContractorId != 0).Select(e => e.ContractorId);

				// The rows are read without tracking because only ContractorId and ZensavanId are
				// read from them.
				StockContractors = await UnitOfWork.StockContractors.AsNoTracking()
														.Where(m => ids.Contains(m.ZensavanId))
														.ToListAsync();
			}
		}

		#endregion

		protected override void DeleteChildItems(List<RodeoStockContractor> itemsToDelete)
		{
			if (itemsToDelete != null && itemsToDelete.Any())
			{
				var rscIDs = itemsToDelete.Select(x => x.RodeoStockContractorId).ToList();
				// ToList runs the query at once, so the links are loaded before they are marked
				// for removal.
				var rscecs = UnitOfWork.RodeoStockContractorEventConfiguration.Where(x => rscIDs.Contains(x.RodeoStockContractorId)).ToList();
				if (rscecs != null && rscecs.Any())
				{
					UnitOfWork.RodeoStockContractorEventConfiguration.RemoveRange(rscecs);
				}
			}
		}
	}
}
