/*
 * Maps event money configuration models onto local EventMoneyConfiguration rows for event-rodeo
 * downloads. Rows are read for the destination rodeo only. A model pairs with a row when the local
 * rodeo id matches and event, card type, card level, go number, money code and payment option are
 * all equal. Process runs base.Process first and then writes the local rodeo id. Deletion goes by
 * the id list from GetRestoreItemsToDeleteCriteria because DeleteRecords is set true.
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
  public class EventMoneyConfigurationDownloader : DownloaderBase<EventMoneyConfigurationModel, EventMoneyConfiguration>
  {
    public EventMoneyConfigurationDownloader(ISecretarySystemUnitOfWork unitOfWork, IDownloadApiClient downloadApiClient, ILogWebApiClient logWebApiClient)
      : base(unitOfWork, downloadApiClient, logWebApiClient)
    {
      DeleteRecords = true;
    }

    protected override DownloadAction DownloadAction { get { return DownloadAction.EventMoneyConfiguration; } }
    protected override RestoreAction RestoreAction { get { return RestoreAction.EventMoneyConfiguration; } }

    public override List<Type> GetDependencies()
    {
      return new List<Type> { typeof(RodeoDownloader), typeof(MemberDownloader), typeof(EventDownloader) };
    }

    protected override int GetPrimaryKey(EventMoneyConfiguration item)
    {
      return item.EventMoneyConfigurationId;
    }

    protected override Expression<Func<EventMoneyConfiguration, bool>> GetDestinationCriteria()
    {
      return c => c.RodeoId == DestinationRodeoId;
    }

    protected override Expression<Func<EventMoneyConfiguration, bool>> GetItemsToDeleteCriteria(bool isRestore)
    {
      if (isRestore || DeleteRecords)
      {
        var ids = GetRestoreItemsToDeleteCriteria();
        return c => ids.Contains(c.EventMoneyConfigurationId);
      }
      else
        return c => DeleteRecords;
    }

    protected override Func<EventMoneyConfiguration, bool> GetDestinationItemExpression(EventMoneyConfigurationModel source)
    {
      // Unlike the fee configuration match, this uses the local DestinationRodeoId directly and
      // puts PaymentOptionId in the key, so a model whose payment option differs from every row
      // finds no existing row.
      return d => d.RodeoId == DestinationRodeoId && 
                  d.EventId == source.EventId &&
                  d.CardTypeId == source.CardTypeId &&
                  d.CardLevelId == source.CardLevelId &&
                  d.GoNumber == source.GoNumber &&
                  d.MoneyCodeId == source.MoneyCodeId &&
                  d.PaymentOptionId == source.PaymentOptionId;
    }

    protected override async Task<DownloaderResult> Process(EventMoneyConfigurationModel source, EventMoneyConfiguration destination)
    {
      var retval = await base.Process(source, destination);
      var rodeoId = DestinationRodeoId;
      try
      {
        // When DestinationRodeoId is null, RodeoId keeps whatever value it had after base.Process
        // instead of being forced to 0.
        if (rodeoId != null)
          destination.RodeoId = (int)rodeoId;
      }
      catch (Exception ex)
      {
        // Exceptions become a failed result with the downloader's name before the message, rather
        // than being rethrown.
        retval.Success = false;
        retval.ErrorMessage = $"EventMoneyConfigurationDownloader: {ex.Message}";
      }
      return retval;
    }

    public override bool AppliesTo(DownloadType type)
    {
      return type == DownloadType.EventRODEO;
    }
  }
}
