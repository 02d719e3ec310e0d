/*
 * Maps fee code models onto local FeeCode rows for pre-rodeo downloads, matching on FeeCodeId
 * alone across all local fee codes. Because DeleteRecords is false, rows are picked for deletion
 * only during a restore.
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
  public class FeeCodeDownloader : DownloaderBase<FeeCodeModel, FeeCode>
  {
    public FeeCodeDownloader(ISecretarySystemUnitOfWork unitOfWork, IDownloadApiClient downloadApiClient, ILogWebApiClient logWebApiClient)
      : base(unitOfWork, downloadApiClient, logWebApiClient)
    {
      // False here means GetItemsToDeleteCriteria uses the id list only when isRestore is true.
      // Otherwise its predicate yields DeleteRecords, which is false, so no row is picked.
      DeleteRecords = false;
    }

    protected override DownloadAction DownloadAction { get { return DownloadAction.FeeCode; } }
    protected override RestoreAction RestoreAction { get { return RestoreAction.FeeCode; } }

    public override List<Type> GetDependencies()
    {
      return new List<Type> { typeof(RodeoDownloader) };
    }

    protected override int GetPrimaryKey(FeeCode item)
    {
      // FeeCodeId is cast to int to fit the int key, and the delete filter applies the same cast.
      return (int)item.FeeCodeId;
    }

    protected override Expression<Func<FeeCode, bool>> GetDestinationCriteria()
    {
      return f => true; // Get all fee codes because fee codes do not have a relationship to rodeos and may apply to multiple rodeo events.
    }

    protected override Expression<Func<FeeCode, bool>> GetItemsToDeleteCriteria(bool isRestore)
    {
      if (isRestore || DeleteRecords)
      {
        var ids = GetRestoreItemsToDeleteCriteria();
        return c => ids.Contains((int)c.FeeCodeId);
      }
      else
        return c => DeleteRecords;
    }

    protected override Func<FeeCode, bool> GetDestinationItemExpression(FeeCodeModel source)
    {
      // The local key is compared straight with the service's id, so a fee code must carry the
      // same id in both places to match.
      return f => f.FeeCodeId == source.FeeCodeId;
    }

    public override bool AppliesTo(DownloadType type)
    {
      return type == DownloadType.PreRODEO;
    }
  }
}
