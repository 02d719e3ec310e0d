/*
 * Syncs a rodeo's local contract personnel rows with the downloaded contract personnel list and
 * records what changed. Each downloaded person is mapped to a local contestant, then matched to an
 * existing row by local member ID and personnel type. A matched row is edited in place, and an
 * unmatched one becomes a new row. Existing rows that nothing matched are deleted. In preview mode
 * nothing is written, but the New, Updated, Deleted and Unchanged counts are still filled in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.Common.Logging.Models;

namespace Jalranor.SecretarySystem.Services.Factories.Save
{
	public class ContractPersonnelSaveItem : SaveItemBase, ISaveItem
	{
		public ContractPersonnelSaveItem(ISecretarySystemUnitOfWork unitOfWork)
			: base(unitOfWork)
		{
		}

		public string Description { get { return "Contract Personnel"; } }

		public int Order { get { return 24; } }

		public async Task<ServiceResponse> Save(RodeoSaveOperationArgs saveOperationArgs, CancellationToken token)
		{
			try
			{
				// Loads every existing row for this rodeo, untracked when previewing; later
				// matches and deletions only consider these rows.
				var contractPersonnelFromDB = UnitOfWork.ContractPersonnel
					.Where(x => x.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId)
					.AsNoTrackingIf(saveOperationArgs.PreviewOnly)
					.ToList();
				// Holds the new rows to insert; the next list holds IDs of existing rows that were
				// matched, and the one after holds IDs of matched rows whose fields actually
				// changed.
				List<ContractPersonnel> addContractPersonnel = new List<ContractPersonnel>();
				List<int> findExistingContractPersonnelIDs = new List<int>();
				List<int> actualUpdateContractPersonnelIDs = new List<int>();

				if (saveOperationArgs.DownloadedRodeoData.ContractPersonnel != null && saveOperationArgs.DownloadedRodeoData.ContractPersonnel.Count > 0)
				{
					foreach (var contractPerson in saveOperationArgs.DownloadedRodeoData.ContractPersonnel)
					{
						// A null MemberId fails this test too, so it gets the second warning; a
						// positive ID must still map to a local contestant with a positive
						// MemberId.
						if (contractPerson.MemberId > 0)
						{
							if (contractPerson.MemberId != null
								&& saveOperationArgs.SSToLocalContestantMapping.ContainsKey((int)contractPerson.MemberId)
								&& saveOperationArgs.SSToLocalContestantMapping[(int)contractPerson.MemberId].MemberId > 0)
							{
								// Matches on the mapped local MemberId plus the personnel type,
								// not on the downloaded ID; with no match, a fresh entity with
								// ContractPersonnelId 0 is used.
								var updateContractPerson = contractPersonnelFromDB.FirstOrDefault(x => x.MemberId == saveOperationArgs.SSToLocalContestantMapping[(int)contractPerson.MemberId].MemberId &&
									x.ContractPersonnelTypeId == contractPerson.ContractPersonnelTypeId) ?? new ContractPersonnel();

								// Fields are written only when something differs; an existing row
								// (ID above 0) is counted as updated at most once.
								if (updateContractPerson.RodeoId != saveOperationArgs.ExistingRodeo.RodeoId
									|| updateContractPerson.MemberId != saveOperationArgs.SSToLocalContestantMapping[(int)contractPerson.MemberId].MemberId
									|| updateContractPerson.ContractPersonnelTypeId != contractPerson.ContractPersonnelTypeId
									|| updateContractPerson.SequenceNumber != contractPerson.SequenceNumber)
								{
									updateContractPerson.RodeoId = saveOperationArgs.ExistingRodeo.RodeoId;
									updateContractPerson.MemberId = saveOperationArgs.SSToLocalContestantMapping[(int)contractPerson.MemberId].MemberId;
									updateContractPerson.ContractPersonnelTypeId = contractPerson.ContractPersonnelTypeId;
									updateContractPerson.SequenceNumber = contractPerson.SequenceNumber;
									if(updateContractPerson.ContractPersonnelId > 0 && !actualUpdateContractPersonnelIDs.Contains(updateContractPerson.ContractPersonnelId))
									{
										actualUpdateContractPersonnelIDs.Add(updateContractPerson.ContractPersonnelId);
									}
								}

								// ID 0 means the row was not found, so it is queued for insert;
								// otherwise its ID is kept so it is not deleted below.
								if (updateContractPerson.ContractPersonnelId == 0)
								{
									addContractPersonnel.Add(updateContractPerson);
								}
								else
								{
									findExistingContractPersonnelIDs.Add(updateContractPerson.ContractPersonnelId);
								}
							}
							else
							{
								Response = AddWarningToResponseAndLog(Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID, TaskType.Download, LogLevel.Warning,
									string.Format("Contestant ID {0} from download data for {1} for Contract Personnel ID {2} not found in local database so cannot be added to Contract Personnel",
										contractPerson.MemberId, contractPerson.ContractPersonnelTypeId.ToString(), contractPerson.ContractPersonnelId));
							}
						}
						else
						{
							Response = AddWarningToResponseAndLog(Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID, TaskType.Download, LogLevel.Warning,
								string.Format("Contestant ID {0} in download data for {1} for Contract Personnel ID {2} not found so cannot be added to Contract Personnel",
									contractPerson.MemberId, contractPerson.ContractPersonnelTypeId.ToString(), contractPerson.ContractPersonnelId));
						}
					}
				}

				// Any row not matched is deleted, so a null or empty download list removes all of
				// the rodeo's rows.
				List<ContractPersonnel> removeContractPersonnel = contractPersonnelFromDB.Where(x => !findExistingContractPersonnelIDs.Contains(x.ContractPersonnelId)).ToList();
				if(!saveOperationArgs.PreviewOnly)
				{
					if (addContractPersonnel.Count > 0)
						UnitOfWork.ContractPersonnel.AddRange(addContractPersonnel);
					if (removeContractPersonnel.Count > 0)
						UnitOfWork.ContractPersonnel.RemoveRange(removeContractPersonnel);
					// No separate update call is made; edits to matched rows are expected to be
					// saved here along with the inserts and deletes.
					await UnitOfWork.SaveChangesAsync();
				}

				saveOperationArgs.PartialDownloadInfo.DownloadSummary.ContractPersonnel.PreviewOnly = saveOperationArgs.PreviewOnly;
				saveOperationArgs.PartialDownloadInfo.DownloadSummary.ContractPersonnel.New = addContractPersonnel.Count;
				saveOperationArgs.PartialDownloadInfo.DownloadSummary.ContractPersonnel.Updated = actualUpdateContractPersonnelIDs.Count;
				saveOperationArgs.PartialDownloadInfo.DownloadSummary.ContractPersonnel.Deleted = removeContractPersonnel.Count;
				// Unchanged is matched rows minus updated ones: with rows 5 and 7 in the database,
				// row 5 matched with a new SequenceNumber and one new pair gives New 1, Updated 1,
				// Deleted 1 and Unchanged 0.
				saveOperationArgs.PartialDownloadInfo.DownloadSummary.ContractPersonnel.Unchanged = findExistingContractPersonnelIDs.Where(x => !actualUpdateContractPersonnelIDs.Contains(x)).Count();
			}
			catch (Exception ex)
			{
				// On failure the error goes through CreateError, the summary may be only partly
				// set, and Response is still returned.
				CreateError(ex, saveOperationArgs.ExistingRodeo.RodeoId, "Error in Save Contract Personnel:");
			}

			return Response;
		}
	}
}
