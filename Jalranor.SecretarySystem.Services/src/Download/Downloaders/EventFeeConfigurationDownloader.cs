/*
 * Maps event fee configuration models from the download service onto local EventFeeConfiguration
 * rows for pre-rodeo downloads. Local rows are limited to the destination rodeo by
 * GetDestinationCriteria. GetDestinationItemExpression pairs a model with a row by the
 * service-side rodeo id plus event, card type, card level and fee code, comparing those ids as the
 * service gives them. Process runs after base.Process and writes the payment option and the local
 * rodeo id.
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
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
  public class EventFeeConfigurationDownloader : DownloaderBase<EventFeeConfigurationModel, EventFeeConfiguration>
  {
    public EventFeeConfigurationDownloader(ISecretarySystemUnitOfWork unitOfWork, IDownloadApiClient downloadApiClient, ILogWebApiClient logWebApiClient)
      : base(unitOfWork, downloadApiClient, logWebApiClient)
    {
      // With DeleteRecords true, GetItemsToDeleteCriteria always takes the id-list branch from
      // GetRestoreItemsToDeleteCriteria, on restore or not.
      DeleteRecords = true;
    }

    protected override DownloadAction DownloadAction { get { return DownloadAction.EventFeeConfiguration; } }
    protected override RestoreAction RestoreAction { get { return RestoreAction.EventFeeConfiguration; } }

    public override List<Type> GetDependencies()
    {
      return new List<Type> { typeof(RodeoDownloader), typeof(EventDownloader), typeof(FeeCodeDownloader) };
    }

    protected override async Task<DownloaderResult> Process(EventFeeConfigurationModel source, EventFeeConfiguration destination)
    {
      var retval = await base.Process(source, destination);
      try
      {
        destination.PaymentOptionId = source.PaymentOptionId;
        // A null DestinationRodeoId stores 0 rather than leaving the earlier value.
        destination.RodeoId = (DestinationRodeoId ?? 0);
      }
      catch (Exception ex)
      {
        // Exceptions are not rethrown; the result from base.Process is kept and marked failed,
        // with the downloader's name before the message.
        retval.Success = false;
        retval.ErrorMessage = $"EventFeeConfigurationDownloader: {ex.Message}";
      }
      return retval;
    }

    protected override int GetPrimaryKey(EventFeeConfiguration item)
    {
      return item.EventFeeConfigurationId;
    }

    protected override Expression<Func<EventFeeConfiguration, bool>> GetDestinationCriteria()
    {
      return c => c.RodeoId == DestinationRodeoId;
    }

    protected override Expression<Func<EventFeeConfiguration, bool>> GetItemsToDeleteCriteria(bool isRestore)
    {
      if (isRestore || DeleteRecords)
      {
        var ids = GetRestoreItemsToDeleteCriteria();
        return c => ids.Contains(c.EventFeeConfigurationId);
      }
      else
        return c => DeleteRecords;
    }

    protected override Func<EventFeeConfiguration, bool> GetDestinationItemExpression(EventFeeConfigurationModel source)
    {
      // Compares the linked rodeo's ZensavanRodeoId with SourceRodeoId, so a row whose Rodeo is
      // not loaded counts as 0 and matches only when SourceRodeoId is 0. PaymentOptionId is not in
      // the key, so models that differ only in payment option pair with the same row.
      return d => (d.Rodeo?.ZensavanRodeoId ?? 0) == SourceRodeoId &&
                  d.EventId == source.EventId &&
                  d.CardTypeId == source.CardTypeId &&
                  d.CardLevelId == source.CardLevelId &&
                  d.FeeCodeId == source.FeeCodeId;
    }

    public override bool AppliesTo(DownloadType type)
    {
      return type == DownloadType.PreRODEO;
    }
  }
}
