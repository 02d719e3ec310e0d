/*
 * Merges stock contractors downloaded from the scoring service into the local contractor table, as
 * one save item that reads and writes a shared RodeoSaveOperationArgs. Each downloaded contractor
 * is matched to a local row by its legacy contractor number. It is then either queued as a new row
 * or has its local fields overwritten when any of them differ. When stock contractors are among
 * the requested download types, a match record for each downloaded contractor is added to the
 * partial download info. In preview mode nothing is saved, and at the end counts of new, updated
 * and unchanged contractors are written to the download summary.
 */
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Data.Local.Enum;
using Jalranor.SecretarySystem.Services.Helpers;
using Jalranor.SecretarySystem.Services.Models;
using ScoreModel = Jalranor.ScoreService.Entity;
using LocalModel = Jalranor.SecretarySystem.Data.Local.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Services.Factories.Save
{
    /// <summary>Stock contractor</summary>
    public class StockContractorSaveItem : SaveItemBase, ISaveItem
    {
        /// <summary>Constructor</summary>
        /// <param name="unitOfWork">Unit of Work</param>
        public StockContractorSaveItem(ISecretarySystemUnitOfWork unitOfWork) : base(unitOfWork)
        {
        }

        /// <summary>Description</summary>
        public string Description => "Stock Contractors";

        /// <summary>Save order</summary>
        public int Order => 16;

        /// <summary>Save operation</summary>
        /// <param name="saveOperationArgs">Save args</param>
        /// <param name="token">Cancellation token</param>
        public async Task<ServiceResponse> Save(RodeoSaveOperationArgs saveOperationArgs, CancellationToken token)
        {
            try
            {
                // Match records are only built when stock contractors were requested; otherwise
                // contractorMatchEntry stays null, so every use of it below is guarded by this
                // flag.
                var isEvaluatingEntry = saveOperationArgs.RequestData.DownloadTypes.Contains(DownloadType.Stock_Contractor);
                
                // With a null or empty download list the method does nothing and leaves the
                // contractor summary untouched.
                if (saveOperationArgs.DownloadedRodeoData.Contractors != null && saveOperationArgs.DownloadedRodeoData.Contractors.Count > 0)
                {
                    // In preview mode the local rows are loaded untracked, so the field
                    // assignments below change only in-memory objects and nothing reaches the
                    // database.
                    var localContractors = UnitOfWork.StockContractors.AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();
                    var addContractors = new List<LocalModel.Contractor>();
                    // findExistingStockContractorIDs holds the distinct local ids above zero of
                    // every matched contractor. actualUpdatedStockContractorIDs gets the local id
                    // once for each matched download whose fields differed, so an id can repeat.
                    var findExistingStockContractorIDs = new List<int>();
                    var actualUpdatedStockContractorIDs = new List<int>();

                    DownloadToLocalMatchModel<ScoreModel.Contractor, LocalModel.Contractor> contractorMatchEntry = null;

                    foreach (var newContractor in saveOperationArgs.DownloadedRodeoData.Contractors)
                    {
                        // A downloaded contractor with a legacy number of zero or less never
                        // matches and is always treated as new. New rows are not put back into
                        // localContractors, so two downloads sharing one unmatched legacy number
                        // both become new rows.
                        var existingContractor = newContractor.LegacyContractorID > 0 ? localContractors.FirstOrDefault(x => x.LegacyContractorId == newContractor.LegacyContractorID) : null;

                        if (isEvaluatingEntry)
                        {
                            contractorMatchEntry = new DownloadToLocalMatchModel<ScoreModel.Contractor, LocalModel.Contractor>
                            {
                                DownloadedEntry = newContractor,
                                DownloadedEntryDescription = PartialDescription.GetPartialDescription(newContractor),
                                LocalEntry = existingContractor?.ShallowCopy(),
                                LocalEntryDescription = PartialDescription.GetPartialDescription(existingContractor)
                            };
                        }

                        if (existingContractor == null)
                        {
                            existingContractor = new LocalModel.Contractor
                            {
                                LegacyContractorId = newContractor.LegacyContractorID,
                                Name = StringUtil.SafeTrim(newContractor.Name),
                                City = StringUtil.SafeTrim(newContractor.City),
                                Initials = StringUtil.SafeTrim(newContractor.Initials),
                                StateId = newContractor.StateId,
                                ScoreServeId = newContractor.ContractorId,
                                MemberNumber = newContractor.MemberNumber
                            };

                            addContractors.Add(existingContractor);

                            if (isEvaluatingEntry)
                            {
                                contractorMatchEntry.IsNew = true;
                            }
                        }
                        else
                        {
                            // Any difference in these seven fields counts as an update, with the
                            // strings compared after SafeTrim. A matched entry whose fields all
                            // agree is left as it is.
                            if (existingContractor.LegacyContractorId != newContractor.LegacyContractorID ||
                                existingContractor.Name != StringUtil.SafeTrim(newContractor.Name) ||
                                existingContractor.City != StringUtil.SafeTrim(newContractor.City) ||
                                existingContractor.Initials != StringUtil.SafeTrim(newContractor.Initials) ||
                                existingContractor.StateId != newContractor.StateId ||
                                existingContractor.ScoreServeId != newContractor.ContractorId ||
                                existingContractor.MemberNumber != newContractor.MemberNumber)
                            {
                                if (isEvaluatingEntry)
                                {
                                    var updateFieldList = new List<string>();

                                    // The update description is built from the differences before
                                    // the assignments below overwrite the old values; for example,
                                    // a changed name and city give the list Name, City.
                                    ListUtil.AddIfTrue(updateFieldList, existingContractor.LegacyContractorId != newContractor.LegacyContractorID, "Contractor #");
                                    ListUtil.AddIfTrue(updateFieldList, existingContractor.Name != StringUtil.SafeTrim(newContractor.Name), "Name");
                                    ListUtil.AddIfTrue(updateFieldList, existingContractor.City != StringUtil.SafeTrim(newContractor.City), "City");
                                    ListUtil.AddIfTrue(updateFieldList, existingContractor.Initials != StringUtil.SafeTrim(newContractor.Initials), "Initials #");
                                    ListUtil.AddIfTrue(updateFieldList, existingContractor.StateId != newContractor.StateId, "State");

                                    contractorMatchEntry.IsUpdated = true;
                                    contractorMatchEntry.UpdateDescription = StringUtil.ToMultiLineString(updateFieldList, ", ");
                                }

                                existingContractor.LegacyContractorId = newContractor.LegacyContractorID;
                                existingContractor.Name = StringUtil.SafeTrim(newContractor.Name);
                                existingContractor.City = StringUtil.SafeTrim(newContractor.City);
                                existingContractor.Initials = StringUtil.SafeTrim(newContractor.Initials);
                                existingContractor.StateId = newContractor.StateId;
                                existingContractor.ScoreServeId = newContractor.ContractorId;
                                existingContractor.MemberNumber = newContractor.MemberNumber;

                                actualUpdatedStockContractorIDs.Add(existingContractor.ContractorId);
                            }

                            // Both updated and unchanged matches reach this point; the unchanged
                            // count at the end is derived from this list.
                            if (existingContractor.ContractorId > 0 && !findExistingStockContractorIDs.Contains(existingContractor.ContractorId))
                            {
                                findExistingStockContractorIDs.Add(existingContractor.ContractorId);
                            }
                        }

                        if (isEvaluatingEntry)
                        {
                            saveOperationArgs.PartialDownloadInfo.StockPartial.ContractorEntries.Add(contractorMatchEntry);
                        }
                    }

                    if (!saveOperationArgs.PreviewOnly)
                    {
                        if (addContractors.Count > 0)
                        {
                            // New rows are added to the unit of work only here, after the loop.
                            // SaveChangesAsync then writes these inserts together with the edits
                            // made to tracked local rows.
                            UnitOfWork.StockContractors.AddRange(addContractors);
                        }

                        await UnitOfWork.SaveChangesAsync(default(CancellationToken));
                    }

                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.Contractors.PreviewOnly = saveOperationArgs.PreviewOnly;
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.Contractors.New = addContractors.Count;
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.Contractors.Updated = actualUpdatedStockContractorIDs.Count;
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.Contractors.Deleted = 0;
                    // Unchanged counts the distinct matched ids that never appear in the updated
                    // list. For example, downloads matching local ids 5 and 7, where only 7
                    // differs, give Updated 1 and Unchanged 1. Deleted is always 0 because no
                    // local contractor is removed.
                    saveOperationArgs.PartialDownloadInfo.DownloadSummary.Contractors.Unchanged = findExistingStockContractorIDs.Count(x => !actualUpdatedStockContractorIDs.Contains(x));
                }
            }
            catch (Exception ex)
            {
                // Any exception is recorded through CreateError with the rodeo id rather than
                // rethrown, and the shared Response is returned either way.
                CreateError(ex, saveOperationArgs.ExistingRodeo.RodeoId, "Error in Save Stock Contractor:");
            }

            return Response;
        }
    }
}
