/*
 * Reconciles one rodeo's local stock-contractor links with the downloaded copy: each downloaded
 * link is matched to a local contractor and then to that contractor's local link for the rodeo,
 * which is created or has its type refreshed. Local links left unmatched are removed. When the
 * download types include RodeoStockContractor, every added, updated, deleted or conflicting entry
 * is also recorded in the shared PartialDownloadInfo. In preview mode the same matching runs, but
 * no entity is added, removed or saved, and only the summary counts and match records are
 * produced.
 */
using Jalranor.Common.Constants;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Util;
using Jalranor.ScoreService.Entity;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
namespace Jalranor.SecretarySystem.Services.Factories.Save
{
    /// <summary>
    /// Save step for rodeo stock contractors; it reads and writes the local store only through the
    /// base unit of work, and reports through the base Response.
    /// </summary>
    public class RodeoStockContractorSaveItem : SaveItemBase, ISaveItem
    {
        public RodeoStockContractorSaveItem(ISecretarySystemUnitOfWork unitOfWork) : base(unitOfWork) { }

        public string Description => "Rodeo Stock Contractors";
        public int Order => 17;

        public async Task<ServiceResponse> Save(RodeoSaveOperationArgs saveOperationArgs, CancellationToken token)
        {
            try
            {
                // Turns on the per-entry match records; when false, matchInfo stays null and every
                // branch that touches it is guarded by this flag.
                bool incrementalDownload = saveOperationArgs.RequestData.DownloadTypes.Contains(DownloadType.RodeoStockContractor);

                DownloadToLocalMatchModel<ScoreService.Entity.RodeoStockContractor, Data.Local.Entity.RodeoStockContractor> matchInfo = null;

                // With no downloaded links, nothing is loaded, removed or counted, so existing
                // local links survive an empty download.
                if (saveOperationArgs.DownloadedRodeoData.RodeoStockContractors != null && saveOperationArgs.DownloadedRodeoData.RodeoStockContractors.Count > 0)
                {
                    // All local contractors are loaded, not just this rodeo's, because the
                    // downloaded contractor is matched by legacy ID across the whole table.
                    List<Data.Local.Entity.Contractor> existingContractors = UnitOfWork.StockContractors.AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();
                    // Contractor is included so a removal conflict can show the contractor's name
                    // rather than only its ID.
                    List<Data.Local.Entity.RodeoStockContractor> existingRodeoStockContractors = UnitOfWork.RodeoStockContractors.AsNoTrackingIf(saveOperationArgs.PreviewOnly).Include(x => x.Contractor).Where(x => x.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId).ToList();

                    List<Data.Local.Entity.RodeoStockContractor> addRodeoStockContractors = new List<Data.Local.Entity.RodeoStockContractor>();
                    // IDs of local links matched by the download; any local link with a positive
                    // ID missing from here is treated as deleted.
                    List<int> findExistingRodeoStockContractorIDs = new List<int>();
                    // IDs of saved links whose ContractorTypeId actually changed; kept distinct so
                    // the Updated count cannot double count.
                    List<int> actualUpdatedRodeoStockContractorIDs = new List<int>();

                    foreach (var newRodeoStockContractor in saveOperationArgs.DownloadedRodeoData.RodeoStockContractors)
                    {
                        // A downloaded link refers to its contractor by the download's
                        // ContractorId, so the contractor record must be in the same download.
                        ScoreService.Entity.Contractor findContractorInDownload = saveOperationArgs.DownloadedRodeoData.Contractors.FirstOrDefault(x => x.ContractorId == newRodeoStockContractor.ContractorID);

                        if (findContractorInDownload != null)
                        {
                            if (incrementalDownload)
                            {
                                // An existing match record for the same ContractorID is reused and
                                // refreshed instead of adding a second record for it.
                                matchInfo = saveOperationArgs.PartialDownloadInfo.StockPartial.RodeoStockContractorEntries.FirstOrDefault(x => x.DownloadedEntry.ContractorID == newRodeoStockContractor.ContractorID);
                                if (matchInfo == null)
                                {
                                    matchInfo = new DownloadToLocalMatchModel<ScoreService.Entity.RodeoStockContractor, Data.Local.Entity.RodeoStockContractor>();
                                    saveOperationArgs.PartialDownloadInfo.StockPartial.RodeoStockContractorEntries.Add(matchInfo);
                                }

                                matchInfo.DownloadedEntry = newRodeoStockContractor;
                                matchInfo.DownloadedEntryDescription = PartialDescription.GetPartialDescription(findContractorInDownload);
                            }

                            // Download and local contractors are joined through their legacy ID,
                            // since their own keys differ between the two stores.
                            Data.Local.Entity.Contractor findExistingContractor = existingContractors.FirstOrDefault(x => x.LegacyContractorId == findContractorInDownload.LegacyContractorID);
                            if (findExistingContractor != null)
                            {
                                // Example: local links with IDs 5, 7 and 9 exist and the download
                                // references the contractors of 5 and 7 plus a new one; 5 and 7
                                // take the update branch and the new one is created here.
                                Data.Local.Entity.RodeoStockContractor existingRodeoStockContractor = existingRodeoStockContractors.FirstOrDefault(x => x.ContractorId == findExistingContractor.ContractorId);
                                if (existingRodeoStockContractor == null)
                                {
                                    existingRodeoStockContractor = new Data.Local.Entity.RodeoStockContractor
                                    {
                                        RodeoStockContractorId = 0, // any new entities will have their PKs set to 0
                                        ContractorTypeId = newRodeoStockContractor.ContractorTypeId,
                                        ContractorId = findExistingContractor.ContractorId,
                                        RodeoId = saveOperationArgs.ExistingRodeo.RodeoId,
                                        ScoreServeId = newRodeoStockContractor.ContractorID,
                                    };
                                    addRodeoStockContractors.Add(existingRodeoStockContractor); // add as a new entry
                                    // Adding the new link to the local list means a later
                                    // downloaded row for the same contractor finds it and updates
                                    // it instead of creating a duplicate.
                                    existingRodeoStockContractors.Add(existingRodeoStockContractor);

                                    // Summary stuff
                                    if (incrementalDownload)
                                    {
                                        matchInfo.LocalEntry = existingRodeoStockContractor;
                                        matchInfo.LocalEntryDescription = PartialDescription.GetPartialDescription(findExistingContractor);
                                        matchInfo.IsNew = true;
                                    }
                                }
                                else // exists on local, just update some things
                                {
                                    // Only matched saved links are listed; the filter below
                                    // removes every other link with a positive ID.
                                    findExistingRodeoStockContractorIDs.Add(existingRodeoStockContractor.RodeoStockContractorId); // add here so it's not counted as to be deleted

                                    // Summary stuff
                                    if (incrementalDownload)
                                    {
                                        matchInfo.LocalEntry = existingRodeoStockContractor;
                                        matchInfo.LocalEntryDescription = PartialDescription.GetPartialDescription(findExistingContractor);
                                        // IsUpdated reflects only the type change; the
                                        // ScoreServeId refresh below is not counted.
                                        matchInfo.IsUpdated = existingRodeoStockContractor.ContractorTypeId != newRodeoStockContractor.ContractorTypeId;
                                        matchInfo.UpdateDescription = "Contractor Type";
                                    }

                                    
                                    if (existingRodeoStockContractor.ContractorTypeId != newRodeoStockContractor.ContractorTypeId)
                                    {
                                        existingRodeoStockContractor.ContractorTypeId = newRodeoStockContractor.ContractorTypeId;
                                        // A link created earlier in this loop still has ID 0, so
                                        // changing its type counts as new, not as an update.
                                        if (existingRodeoStockContractor.RodeoStockContractorId > 0 && !actualUpdatedRodeoStockContractorIDs.Contains(existingRodeoStockContractor.RodeoStockContractorId))
                                        {
                                            actualUpdatedRodeoStockContractorIDs.Add(existingRodeoStockContractor.RodeoStockContractorId);
                                        }
                                    }

                                    // ScoreServeId is overwritten when it differs, but this change
                                    // alone does not enter the Updated count.
                                    if (existingRodeoStockContractor.ScoreServeId != newRodeoStockContractor.RodeoStockContractorId)
                                    {
                                        existingRodeoStockContractor.ScoreServeId = newRodeoStockContractor.RodeoStockContractorId;
                                    }
                                }
                            }
                            else
                            {
                                // The row is logged and skipped; nothing is added, so its rodeo
                                // link is not created.
                                LoggerService.Instance.Error("Error in Save Rodeo Stock Contractors, Contractor "+ newRodeoStockContractor.ContractorID + " not found in local Database", saveOperationArgs.ExistingRodeo.RodeoId);
                                if (incrementalDownload)
                                {
                                    matchInfo.IsConflict = true;
                                    matchInfo.ConflictDescription = "Error in Save Rodeo Stock Contractors, Contractor " + newRodeoStockContractor.ContractorID + " not found in local Database";
                                    // The local side is described with the base class's
                                    // not-in-local text, since there is no local contractor to
                                    // describe.
                                    matchInfo.LocalEntryDescription = NotInLocalDatabaseString;
                                }
                            }
                        }
                        else
                        {
                            // Only logged when the downloaded contractor is missing; the row
                            // creates and matches nothing.
                            LoggerService.Instance.Error("Error in Save Rodeo Stock Contractors, Contractor " + newRodeoStockContractor.ContractorID + " not found in downloaded data", saveOperationArgs.ExistingRodeo.RodeoId);
                            if (incrementalDownload && matchInfo != null)
                            {
                                matchInfo.IsConflict = true;
                                matchInfo.ConflictDescription = "Error in Save Rodeo Stock Contractors, Contractor " + newRodeoStockContractor.ContractorID + " not found in downloaded data";
                                matchInfo.DownloadedEntryDescription = PartialDescription.GetPartialDescription(newRodeoStockContractor);
                            }
                        }
                    }

                    // New links are queued only outside preview; in preview they exist only in
                    // memory for the counts and match records.
                    if (!saveOperationArgs.PreviewOnly && addRodeoStockContractors.Count > 0)
                        UnitOfWork.RodeoStockContractors.AddRange(addRodeoStockContractors);

                    // The positive ID test excludes links created in this run. In the earlier
                    // example, 9 is picked up here for removal.
                    List<Data.Local.Entity.RodeoStockContractor> removeRodeoStockContractors = existingRodeoStockContractors.Where(x => x.RodeoStockContractorId > 0 && findExistingRodeoStockContractorIDs.Contains(x.RodeoStockContractorId) == false).ToList();
                    if (removeRodeoStockContractors.Count > 0)
                    {
                        if (incrementalDownload)
                        {
                            foreach(var existingRodeoStockContractor in removeRodeoStockContractors)
                            {
                                // A removed link may already have a match record from the loop
                                // above; otherwise a record describing only the local side is
                                // created.
                                matchInfo = saveOperationArgs.PartialDownloadInfo.StockPartial.RodeoStockContractorEntries.FirstOrDefault(x => x.LocalEntry != null && x.LocalEntry.RodeoStockContractorId == existingRodeoStockContractor.RodeoStockContractorId);
                                if (matchInfo == null)
                                {
                                    matchInfo = new DownloadToLocalMatchModel<ScoreService.Entity.RodeoStockContractor, Data.Local.Entity.RodeoStockContractor>();
                                    saveOperationArgs.PartialDownloadInfo.StockPartial.RodeoStockContractorEntries.Add(matchInfo);

                                    matchInfo.LocalEntry = existingRodeoStockContractor;
                                    // An empty Contractor stands in when the link's contractor
                                    // isn't found, so the description is built from an object that
                                    // is not null.
                                    Data.Local.Entity.Contractor findExistingContractor = existingContractors.FirstOrDefault(x => x.ContractorId == existingRodeoStockContractor.ContractorId) ?? new Data.Local.Entity.Contractor();
                                    matchInfo.LocalEntryDescription = PartialDescription.GetPartialDescription(existingRodeoStockContractor, findExistingContractor);
                                }

                                // A contractor whose stock is tied to scores is shown as a
                                // conflict, not a deletion, and is kept out of the RemoveRange
                                // below.
                                if (saveOperationArgs.PartialDownloadInfo.LocalContractorIDsWithRides != null && saveOperationArgs.PartialDownloadInfo.LocalContractorIDsWithRides.Contains(existingRodeoStockContractor.ContractorId))
                                {
                                    matchInfo.IsConflict = true;
                                    // The name is used when the included Contractor exists and its
                                    // trimmed name is not empty; otherwise the text falls back to
                                    // "ID #" plus the contractor ID.
                                    matchInfo.ConflictDescription = "Cannot remove Stock Contractor " + (existingRodeoStockContractor.Contractor != null && existingRodeoStockContractor.Contractor.Name.SafeTrim() != string.Empty ? existingRodeoStockContractor.Contractor.Name.SafeTrim() : "ID #" + existingRodeoStockContractor.ContractorId) + " from rodeo as they have Stock tied to scores";
                                }
                                else
                                {
                                    matchInfo.IsDeleted = true;
                                }
                            }
                            // Links whose contractor has rides are dropped from the removal list,
                            // so the Deleted count and the RemoveRange match the records marked as
                            // deleted above.
                            removeRodeoStockContractors.RemoveAll(x => saveOperationArgs.PartialDownloadInfo.LocalContractorIDsWithRides != null && saveOperationArgs.PartialDownloadInfo.LocalContractorIDsWithRides.Contains(x.ContractorId));
                        }
                        if (!saveOperationArgs.PreviewOnly)
                            UnitOfWork.RodeoStockContractors.RemoveRange(removeRodeoStockContractors);
                    }

                    // One save commits the new links, the removals and the in-place type and
                    // ScoreServeId edits together; preview skips it.
                    if (!saveOperationArgs.PreviewOnly)
                        await UnitOfWork.SaveChangesAsync();

                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.RodeoStockContractors.PreviewOnly = saveOperationArgs.PreviewOnly;
                    // The counts are filled in preview as well, so a preview reports what a real
                    // save would do.
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.RodeoStockContractors.New     = addRodeoStockContractors.Count;
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.RodeoStockContractors.Updated = actualUpdatedRodeoStockContractorIDs.Count;
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.RodeoStockContractors.Deleted = removeRodeoStockContractors.Count;
                    // Matched links whose type did not change; in the example only 7 counts here,
                    // with New 1, Updated 1 (5) and Deleted 1 (9).
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.RodeoStockContractors.Unchanged = findExistingRodeoStockContractorIDs.Count(x => actualUpdatedRodeoStockContractorIDs.Contains(x) == false);   
                }      
            }
            catch(Exception ex)
            {
                // The exception is handed to the base class, which records it on Response; it is
                // not rethrown, so callers must inspect the returned response.
                CreateError(ex, saveOperationArgs.ExistingRodeo.RodeoId, "Error in Save Rodeo Stock Contractors:");
            }
            return Response;
        }
    }
}
