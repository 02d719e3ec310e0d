/*
 * Merges downloaded rule sets into the local store as one step of a rodeo save, matching rows by
 * rule-set type plus version rather than by id. Downloaded rows with no local match are queued as
 * new, and matched rows get their description and last-updated time refreshed. Counts of new,
 * updated and unchanged rows are written to the download summary, and nothing is written to the
 * store when the operation is a preview.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalranor.Common.Async;
using Jalranor.Common.Data.Entity;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services.Factories.Save
{
	public class RuleSet : SaveItemBase, ISaveItem
	{
		public RuleSet(ISecretarySystemUnitOfWork unitOfWork)
			: base(unitOfWork)
		{
		}

		public string Description
		{
			get
			{
				return "Save RuleSet";
			}
		}

		/// <summary>
		/// Order 2 is lower than the 30 of the go-position-default step, which looks up the local
		/// rule sets that this step stores.
		/// </summary>
		public int Order
		{
			get
			{
				return 2;
			}
		}

		public async Task<ServiceResponse> Save(RodeoSaveOperationArgs saveOperationArgs, CancellationToken token)
		{
			try
			{
				// If cancellation is requested or the download list is null or empty, the step
				// does nothing and returns Response without touching the rule-set summary.
				if (token.IsCancellationRequested == false &&
					saveOperationArgs.DownloadedRodeoData.RuleSets != null &&
					saveOperationArgs.DownloadedRodeoData.RuleSets.Count > 0)
				{
					// All local rule sets are read once into memory, and every match below is made
					// against this list.
					var findLocalRecords = UnitOfWork.RuleSets.AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();
					var addRecords = new List<Jalranor.SecretarySystem.Data.Local.Entity.RuleSet>();
					var findExistingRuleSetIds = new List<int>();
					var actualUpdatedRuleSetIds = new List<int>();

					//Add records in download that do not exist in local
					foreach (var newRecord in saveOperationArgs.DownloadedRodeoData.RuleSets)
					{
						// A type of 0 or below is never added. A match needs both type and
						// version, so a new version of an existing type is added as its own row.
						if (newRecord.RuleSetType > 0 && findLocalRecords.Any(x => x.RuleSetType == newRecord.RuleSetType && x.Version == newRecord.Version) == false)
						{
							// An id of 0 leaves the key for the store to assign on save.
							addRecords.Add(
							new Jalranor.SecretarySystem.Data.Local.Entity.RuleSet
							{
								RuleSetId = 0,
								RuleSetType = newRecord.RuleSetType,
								Description = StringUtil.SafeTrim(newRecord.Description),
								Version = newRecord.Version,
								LastUpdated = newRecord.LastUpdated
							});
						}
					}

					//Update Records
					foreach (var newRecord in saveOperationArgs.DownloadedRodeoData.RuleSets)
					{

						var findRecord = findLocalRecords.FirstOrDefault(x => x.RuleSetType == newRecord.RuleSetType && x.Version == newRecord.Version);

						// The description is compared after trimming, so a difference only in
						// surrounding whitespace is not treated as an update.
						if (findRecord != null)
						{
							//Update if necessary
							if (findRecord.Description != StringUtil.SafeTrim(newRecord.Description) ||
								findRecord.LastUpdated != newRecord.LastUpdated)
							{
								findRecord.Description = StringUtil.SafeTrim(newRecord.Description);
								findRecord.LastUpdated = newRecord.LastUpdated;
								actualUpdatedRuleSetIds.Add(findRecord.RuleSetId);
							}

							// Each matched id is kept once, including updated ones; the Unchanged
							// count below subtracts the updated ids again.
							if (findRecord.RuleSetId > 0 &&
								findExistingRuleSetIds.Contains(findRecord.RuleSetId) == false)
							{
								findExistingRuleSetIds.Add(findRecord.RuleSetId);
							}
						}
					}

					if (saveOperationArgs.PreviewOnly == false)
					{
						if (addRecords.Count > 0)
						{
							UnitOfWork.RuleSets.AddRange(addRecords);
						}

						// This call also writes the field edits made to the loaded records in the
						// update loop, not only the added rows.
						await UnitOfWork.SaveChangesAsync();
					}

					saveOperationArgs.PartialDownloadInfo.DownloadSummary.RuleSets.PreviewOnly = saveOperationArgs.PreviewOnly;
					saveOperationArgs.PartialDownloadInfo.DownloadSummary.RuleSets.New = addRecords.Count;
					saveOperationArgs.PartialDownloadInfo.DownloadSummary.RuleSets.Updated = actualUpdatedRuleSetIds.Count;
					saveOperationArgs.PartialDownloadInfo.DownloadSummary.RuleSets.Deleted = 0;
					// Example: matched ids 5 and 7, with 7 updated, give Updated 1 and Unchanged
					// 1.
					saveOperationArgs.PartialDownloadInfo.DownloadSummary.RuleSets.Unchanged = findExistingRuleSetIds.Count(x => actualUpdatedRuleSetIds.Contains(x) == false);
				}
			}
			catch (Exception ex)
			{
				// Errors are recorded through CreateError against the existing rodeo, and the
				// method still returns Response instead of throwing.
				CreateError(ex, saveOperationArgs.ExistingRodeo.RodeoId, "Error in Save RuleSet:");
			}

			return Response;
		}
	}
}
