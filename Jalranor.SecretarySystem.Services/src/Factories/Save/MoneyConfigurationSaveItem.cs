/*
 * Loads one rodeo's event money configurations and computes a remove set of those whose ids are
 * not in the list of matched ids. Outside preview it applies adds and removes, then saves. Finally
 * it writes New/Updated/Deleted/Unchanged counts to the download summary; exceptions go to
 * CreateError and Response is returned.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalranor.ScoreService.Entity;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.Common.Data.Contracts;
using Jalranor.Common.Logging.Services.Contracts;
using Jalranor.Common.Logging.Models;

namespace Jalranor.SecretarySystem.Services.Factories.Save
{
  public class MoneyConfigurationSaveItem : SaveItemBase, ISaveItem
  {
    public MoneyConfigurationSaveItem(ISecretarySystemUnitOfWork unitOfWork)
      : base(unitOfWork)
    {
    }

    public string Description
    {
      get
      {
        return "Money Configurations";
      }
    }

    public int Order
    {
      get
      {
        return 11;
      }
    }

    /// <summary>
    /// In preview, the query is made through AsNoTrackingIf with the flag set, and all writes are
    /// skipped. The summary counts are still filled in.
    /// </summary>
    public async Task<ServiceResponse> Save(RodeoSaveOperationArgs saveOperationArgs, CancellationToken token)
    {
      try
      {
        // The configurations are filtered by the existing rodeo's id, so rows of other rodeos are
        // never loaded or removed.
        List<EventMoneyConfiguration> els = UnitOfWork.EventMoneyConfigurations.AsNoTrackingIf(saveOperationArgs.PreviewOnly)
          .Where(x => x.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId).ToList();

        List<EventMoneyConfiguration> addEventMoneyConfigs = new List<EventMoneyConfiguration>();
        List<int> findExistingEventMoneyConfigIDs = new List<int>();
        List<int> actualUpdatedEventMoneyConfigIds = new List<int>();

        //find event to delete
        List<EventMoneyConfiguration> removeEventMoneyConfigs = els.Where(x => !findExistingEventMoneyConfigIDs
          .Contains(x.EventMoneyConfigurationId)).ToList();

        //commit changes
        if (!saveOperationArgs.PreviewOnly)
        {
          if (addEventMoneyConfigs.Count > 0)
          {
            UnitOfWork.EventMoneyConfigurations.AddRange(addEventMoneyConfigs);
          }

          if (removeEventMoneyConfigs.Count > 0)
          {
            UnitOfWork.EventMoneyConfigurations.RemoveRange(removeEventMoneyConfigs);
          }

          // SaveChangesAsync runs whenever preview is off, even when both lists are empty.
          await UnitOfWork.SaveChangesAsync();
        }
        //return update summaries
        saveOperationArgs.PartialDownloadInfo.DownloadSummary.EventMoneyConfigurations.PreviewOnly = saveOperationArgs.PreviewOnly;
        saveOperationArgs.PartialDownloadInfo.DownloadSummary.EventMoneyConfigurations.New = addEventMoneyConfigs.Count;
        saveOperationArgs.PartialDownloadInfo.DownloadSummary.EventMoneyConfigurations.Updated = actualUpdatedEventMoneyConfigIds.Count;
        saveOperationArgs.PartialDownloadInfo.DownloadSummary.EventMoneyConfigurations.Deleted = removeEventMoneyConfigs.Count;
        // Unchanged is the matched ids minus the updated ids. For example, matched {4, 6} with
        // updated {6} give 1.
        saveOperationArgs.PartialDownloadInfo.DownloadSummary.EventMoneyConfigurations.Unchanged = findExistingEventMoneyConfigIDs.Count(x => !actualUpdatedEventMoneyConfigIds.Contains(x));
      }
      catch (Exception ex)
      {
        // The error is recorded against the rodeo id and is not rethrown. The caller still
        // receives Response.
        CreateError(ex, saveOperationArgs.ExistingRodeo.RodeoId, "Error in Save Money Configurations:");
      }

      return this.Response;
    }
  }
}
