/*
 * Maps bench show exhibit entry models onto local ExhibitEntry rows for event-rodeo downloads,
 * translating the service's stock and competition event ids into local keys. Local rows are read
 * for the destination rodeo with their Stock and CompetitionEvent loaded. A model pairs with a row
 * by exhibit number and by the ZensavanId of those linked rows. The first Process call fills the
 * Stock and CompetitionEvents lists through EnsureReferenceDataLoadedAsync, and later calls reuse
 * them. A model whose stock cannot be found yields a failed result.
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
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
  public class ExhibitEntryDownloader : DownloaderBase<ExhibitEntryModel, ExhibitEntry>
  {
    public ExhibitEntryDownloader(ISecretarySystemUnitOfWork unitOfWork, IDownloadApiClient downloadApiClient, ILogWebApiClient logWebApiClient)
      : base(unitOfWork, downloadApiClient, logWebApiClient)
    {
      DeleteRecords = true;
    }

    protected override DownloadAction DownloadAction { get { return DownloadAction.BenchShow; } }
    protected override RestoreAction RestoreAction { get { return RestoreAction.ExhibitEntry; } }

    public override List<Type> GetDependencies()
    {
      return new List<Type> { typeof(RodeoDownloader), typeof(MemberDownloader), typeof(CompetitionEventDownloader), typeof(StockDownloader) };
    }

    protected override int GetPrimaryKey(ExhibitEntry item)
    {
      return item.ExhibitEntryId;
    }

    protected override Expression<Func<ExhibitEntry, bool>> GetDestinationCriteria()
    {
      return c => c.RodeoId == DestinationRodeoId;
    }

    protected override IQueryable<ExhibitEntry> GetDestinationItemsSet()
    {
      // Stock and CompetitionEvent are loaded with the entries because the match below reads their
      // ZensavanId.
      return base.GetDestinationItemsSet().Include(x => x.Stock).Include(x => x.CompetitionEvent);
    }

    protected override Func<ExhibitEntry, bool> GetDestinationItemExpression(ExhibitEntryModel source)
    {
      // Compares against ZensavanId values from the service, not the local keys of the linked rows.
      return d => d.RodeoId == DestinationRodeoId && 
                  d.CompetitionEvent?.ZensavanId == source.CompetitionEventId && 
                  d.ExhibitNumber == source.ExhibitNumber &&
                  d.Stock.ZensavanId == source.StockId;
    }

    protected override Expression<Func<ExhibitEntry, bool>> GetItemsToDeleteCriteria(bool isRestore)
    {
      if (isRestore || DeleteRecords)
      {
        var ids = GetRestoreItemsToDeleteCriteria();
        return c => ids.Contains(c.ExhibitEntryId);
      }
      else
        return c => DeleteRecords;
    }

    protected override async Task<DownloaderResult> Process(ExhibitEntryModel source, ExhibitEntry destination)
    {
      var retval = await base.Process(source, destination);
      var rodeoId = DestinationRodeoId;
      try
      {
        await EnsureReferenceDataLoadedAsync();
        // Ensure we are updating the local rodeo id which may not match what was passed (which is the zensavan rodeo id) or only a 1 was passed.
        if (rodeoId != null)
          destination.RodeoId = (int)rodeoId;
        // A competition event with no local match leaves CompetitionEventId null, and the entry
        // does not fail for that.
        destination.CompetitionEventId = CompetitionEvents?.FirstOrDefault(x => x.ZensavanId == source.CompetitionEventId)?.CompetitionEventId;

        // Missing stock falls back to 0, which the check below treats as failure. For example, a
        // source StockId of 57 with no cached Stock whose ZensavanId is 57 gives StockId 0 and
        // Success false, with both ids in the message.
        destination.StockId = Stock?.FirstOrDefault(m => m.ZensavanId == source.StockId)?.StockId
                                                               ?? 0;
        if (destination.StockId == 0)
        {
          retval.Success = false;
          retval.ErrorMessage = $"{nameof(ExhibitEntryDownloader)}{$":  Could not find Stock with ID {source.StockId} for ExhibitEntry with Exhibit #{source.ExhibitNumber}"}";
        }
      }
      catch(Exception ex)
      {
        retval.Success = false;
        retval.ErrorMessage = $"ExhibitEntryDownloader: {ex.Message}";
      }
      return retval;
    }

    public override bool AppliesTo(DownloadType type)
    {
      return type == DownloadType.EventRODEO;
    }

    /// <summary>
    /// Cache of local stock searched by ZensavanId. While it holds any item,
    /// EnsureReferenceDataLoadedAsync does not query again, so a list assigned from outside is used
    /// as it is.
    /// </summary>
    public List<Stock> Stock { get; set; }
    /// <summary>
    /// Follows the same caching rule as Stock, but holds only competition events of the destination
    /// rodeo.
    /// </summary>
    public List<CompetitionEvent> CompetitionEvents { get; set; }

    private async Task EnsureReferenceDataLoadedAsync()
    {
      // An empty list counts as not loaded, so a query that found nothing runs again on the next
      // Process call.
      if (Stock == null || !Stock.Any())
      {
        // Source items with StockId 0 are left out of the lookup, and the stock query has no rodeo
        // filter.
        var stockIds = SourceItems.Where(e => e.StockId != 0).Select(e => e.StockId);
        Stock = await UnitOfWork.Stock.AsNoTracking().Where(s => stockIds.Contains(s.ZensavanId)).ToListAsync();
      }

      if (CompetitionEvents == null || !CompetitionEvents.Any())
      {
        // Only positive competition event ids from SourceItems are looked up.
        var competitionEventIds = SourceItems.Where(e => e.CompetitionEventId > 0).Select(e => e.CompetitionEventId);
        // Limited to the destination rodeo, so an ZensavanId shared with another rodeo's event is not
        // picked up.
        CompetitionEvents = await UnitOfWork.CompetitionEvents.AsNoTracking().Where(ce => ce.RodeoId == DestinationRodeoId && competitionEventIds.Contains(ce.ZensavanId)).ToListAsync();
      }
    }
  }
}
