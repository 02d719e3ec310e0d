/*
 * Maps fee adjustment configuration models onto local FeeAdjustmentConfiguration rows for
 * pre-rodeo downloads. Every local row is read. A model pairs with a row when event, card type,
 * card level, fee code, payment option and turnout code are all equal. No rodeo is part of that
 * key, so models from different rodeos with the same values pair with the same row. There is no
 * Process override and no rodeo id is written. Deletion goes by the id list from
 * GetRestoreItemsToDeleteCriteria since DeleteRecords is true.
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

namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
  public class FeeAdjustmentConfigurationDownloader : DownloaderBase<FeeAdjustmentConfigurationModel, FeeAdjustmentConfiguration>
  {
    public FeeAdjustmentConfigurationDownloader(ISecretarySystemUnitOfWork unitOfWork, IDownloadApiClient downloadApiClient, ILogWebApiClient logWebApiClient)
      : base(unitOfWork, downloadApiClient, logWebApiClient)
    {
      DeleteRecords = true;
    }

    protected override DownloadAction DownloadAction { get { return DownloadAction.FeeAdjustmentConfiguration; } }
    protected override RestoreAction RestoreAction { get { return RestoreAction.FeeAdjustmentConfiguration; } }

    public override List<Type> GetDependencies()
    {
      return new List<Type> { typeof(RodeoDownloader), typeof(FeeCodeDownloader), typeof(EventDownloader), typeof(TurnoutCodeDownloader) };
    }

    protected override int GetPrimaryKey(FeeAdjustmentConfiguration item)
    {
      return item.FeeAdjustmentConfigurationId;
    }

    protected override Expression<Func<FeeAdjustmentConfiguration, bool>> GetDestinationCriteria()
    {
      return c => true; // Get every adjustment because it is not strictly a 1-1 relationship with rodeos and these settings may apply to multiple rodeos.
    }

    protected override Func<FeeAdjustmentConfiguration, bool> GetDestinationItemExpression(FeeAdjustmentConfigurationModel source)
    {
      // Ids are compared as the service gives them, so the local EventId, FeeCodeId and
      // TurnoutCodeId values must equal the service's for a match.
      return d => d.EventId == source.EventId &&
                  d.CardTypeId == source.CardTypeId &&
                  d.CardLevelId == source.CardLevelId &&
                  d.FeeCodeId == source.FeeCodeId &&
                  d.PaymentOptionId == source.PaymentOptionId &&
                  d.TurnoutCodeId == source.TurnoutCodeId;
    }

    protected override Expression<Func<FeeAdjustmentConfiguration, bool>> GetItemsToDeleteCriteria(bool isRestore)
    {
      // With DeleteRecords true this branch is always taken. The else branch runs only if
      // DeleteRecords is set false and the call is not a restore.
      if (isRestore || DeleteRecords)
      {
        var ids = GetRestoreItemsToDeleteCriteria();
        return c => ids.Contains(c.FeeAdjustmentConfigurationId);
      }
      else
        return c => DeleteRecords;
    }

    public override bool AppliesTo(DownloadType type)
    {
      return type == DownloadType.PreRODEO;
    }
  }
}
