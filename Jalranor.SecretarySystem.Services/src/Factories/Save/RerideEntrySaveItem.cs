/*
 * Reconciles the reride entries in a rodeo download with the local reride entry records of the
 * existing rodeo. Each downloaded entry is traced through its downloaded competition event and
 * competition to a local competition event matched on natural keys. Its stock is traced through
 * the contractor's legacy ID, animal type, brand and name. The local record is found by
 * competition event and reride number, then inserted, updated in place or kept, and any local
 * record nobody claims is removed. For partial downloads it also builds preview models grouped by
 * stock, and it protects goes that already have rides. With PreviewOnly set nothing is added,
 * removed or saved, but the summary counts are still written.
 */
using Jalranor.Common.Data.Contracts;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Services.Extensions;
using Jalranor.SecretarySystem.Services.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Entity = Jalranor.ScoreService.Entity;

namespace Jalranor.SecretarySystem.Services.Factories.Save
{
    /// <summary>
    /// Save step for reride entries, exposing a fixed Description and Order through ISaveItem and
    /// reporting through the Response held by SaveItemBase.
    /// </summary>
    public class RerideEntrySaveItem : SaveItemBase, ISaveItem
    {

		/// <summary>
		/// The unit of work goes to the base class, which exposes it as UnitOfWork for every query
		/// and change made below.
		/// </summary>
		public RerideEntrySaveItem(ISecretarySystemUnitOfWork unitOfWork) : base(unitOfWork)
        {
        }

        public string Description { get { return "Reride Entries"; } }
        public int Order { get { return 22; } }

		/// <summary>
		/// Returns base.Response carrying every warning and any error. ExistingRodeo and
		/// PartialDownloadInfo, including its DownloadSummary, are read without null checks, so
		/// callers must set them. When the download holds no reride entries nothing is loaded,
		/// removed or counted.
		/// </summary>
		public async Task<ServiceResponse> Save(RodeoSaveOperationArgs saveOperationArgs, CancellationToken token)
		{
			try
			{
				// This flag gates all preview-model work. When it is false, rerideEntryMatchModel
				// stays null and none of the IsConflict branches below run.
				var downloadPartial = saveOperationArgs.RequestData.DownloadTypes.Contains(DownloadType.Partial);

                // A null or empty list skips the whole step, so existing local reride entries are
                // left alone rather than removed, and the summary is not touched.
                if (saveOperationArgs.DownloadedRodeoData.RerideEntries != null && saveOperationArgs.DownloadedRodeoData.RerideEntries.Count > 0)
				{
					// Competitions and their events for this rodeo are loaded once, so the
					// per-entry matching below runs in memory.
					var competitions = UnitOfWork.Competitions.AsNoTrackingIf(saveOperationArgs.PreviewOnly).Where(x => x.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId).ToList();
					var competitionIds = competitions.Select(x => x.CompetitionId).ToList();
					var competitionEvents = UnitOfWork.CompetitionEvents.AsNoTrackingIf(saveOperationArgs.PreviewOnly).Where(x => competitionIds.Contains(x.CompetitionId)).ToList();

					// Stock is narrowed to animals linked to this rodeo through RodeoStock, so a
					// downloaded animal only matches local stock already attached to the rodeo.
					var rodeoStock = UnitOfWork.RodeoStock.AsNoTrackingIf(saveOperationArgs.PreviewOnly).Where(x => x.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId).ToList();
					var stockIds = rodeoStock.Select(x => x.StockId).ToList();
					var stock = UnitOfWork.Stock.AsNoTrackingIf(saveOperationArgs.PreviewOnly).Where(x => stockIds.Contains(x.StockId)).ToList();

					// These are the local candidates. Any record not claimed by a downloaded entry
					// is removed at the end, and Stock is included so removal previews can
					// describe the animal.
					var rerideEntries = UnitOfWork.RerideEntries
													.AsNoTrackingIf(saveOperationArgs.PreviewOnly)
													.Include(x => x.Stock)
													.Where(x => x.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId)
													.ToList();

					// New entities with RerideEntryId 0 that are waiting to be inserted; the list
					// also supplies the New count.
					var addRerideEntries = new List<Data.Local.Entity.RerideEntry>();
					// IDs of local records claimed by a downloaded entry, which protects them from
					// removal; the Unchanged count is also derived from this list.
					var findExistingRerideEntryIDs = new List<int>();
					var actualUpdatedRerideEntryIDs = new List<int>(); //Each item is the RerideEntryId of a record to be updated - records to be added or deleted should not be in this list

					// All contractors are loaded, not just this rodeo's, because downloaded
					// contractors are matched only by LegacyContractorId.
					var localStockContractors = UnitOfWork.StockContractors.AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();

					// Writing an empty list back into the args lets the FirstOrDefault lookups
					// below run without null checks.
					if (saveOperationArgs.DownloadedRodeoData.CompetitionEvents == null)
					{
						saveOperationArgs.DownloadedRodeoData.CompetitionEvents = new List<Entity.CompetitionEvent>();
					}

					// Declared outside the loop so each partial-mode iteration can reassign them
					// and the removal pass after the loop can reuse them.
					PartialDownloadStockEntryModel partialDownloadStockEntryModel = null;
					DownloadToLocalMatchModel<Entity.RerideEntry, Data.Local.Entity.RerideEntry> rerideEntryMatchModel = null;

					foreach (var rerideEntry in saveOperationArgs.DownloadedRodeoData.RerideEntries)
					{
						if (downloadPartial)
						{
							// In a partial download each reride entry is grouped under the preview
							// model for its downloaded stock. If no stock model exists yet, one is
							// built here and added to StockEntries.
							partialDownloadStockEntryModel = saveOperationArgs.PartialDownloadInfo.StockPartial.StockEntries.FirstOrDefault(x => x.StockMatch.DownloadedEntry != null && x.StockMatch.DownloadedEntry.StockId == rerideEntry.StockId);
							var partialDownloadedCompetitionEvent = saveOperationArgs.DownloadedRodeoData.CompetitionEvents.FirstOrDefault(x => x.CompetitionEventId == rerideEntry.CompetitionEventId);
							var findDownloadedStock = saveOperationArgs.DownloadedRodeoData.Stock.FirstOrDefault(x => x.StockId == rerideEntry.StockId);
							// When the stock is missing from the download, this stays null and the
							// new stock model has a null DownloadedEntry. The lookup above skips
							// such models, so each of those entries gets a stock model of its own.
							var findDownloadedContractor = saveOperationArgs.DownloadedRodeoData.Contractors.FirstOrDefault(x => findDownloadedStock != null && x.ContractorId == findDownloadedStock.ContractorId);

							if (partialDownloadStockEntryModel == null)
							{
								partialDownloadStockEntryModel = new PartialDownloadStockEntryModel
								{
									StockMatch = new DownloadToLocalMatchModel<Entity.Stock, Data.Local.Entity.Stock>
									{
										DownloadedEntry = findDownloadedStock,
										DownloadedEntryDescription = PartialDescription.GetPartialDescription(findDownloadedStock, findDownloadedContractor)
									}
								};
								saveOperationArgs.PartialDownloadInfo.StockPartial.StockEntries.Add(partialDownloadStockEntryModel);
							}

							// Within a stock model, reride matches are keyed on downloaded
							// competition event ID and stock ID only. A second downloaded entry
							// with the same pair reuses the model and overwrites its
							// DownloadedEntry.
							rerideEntryMatchModel = partialDownloadStockEntryModel.RerideEntryMatches.FirstOrDefault(x =>
								x.DownloadedEntry != null && x.DownloadedEntry.CompetitionEventId == rerideEntry.CompetitionEventId && x.DownloadedEntry.StockId == rerideEntry.StockId);
							if (rerideEntryMatchModel == null)
							{
								rerideEntryMatchModel = new DownloadToLocalMatchModel<Entity.RerideEntry, Data.Local.Entity.RerideEntry>();
								partialDownloadStockEntryModel.RerideEntryMatches.Add(rerideEntryMatchModel);
							}

							rerideEntryMatchModel.DownloadedEntry = rerideEntry;
							rerideEntryMatchModel.DownloadedEntryDescription = PartialDescription.GetPartialDescription(rerideEntry, partialDownloadedCompetitionEvent, findDownloadedStock, findDownloadedContractor);
						}

                        // From here a chain of lookups runs: downloaded event, then downloaded
                        // competition, then local competition, then local event. A miss at any
                        // step logs a warning and skips the entry. That entry then never reaches
                        // findExistingRerideEntryIDs, so its local record becomes a removal
                        // candidate.
                        var findDownloadedCompetitionEvent = saveOperationArgs.DownloadedRodeoData.CompetitionEvents.FirstOrDefault(x => x.CompetitionEventId == rerideEntry.CompetitionEventId);
						if (findDownloadedCompetitionEvent != null)
						{
							var findDownloadedCompetition = saveOperationArgs.DownloadedRodeoData.Competitions.FirstOrDefault(x => x.CompetitionId == findDownloadedCompetitionEvent.CompetitionId);
							if (findDownloadedCompetition != null)
							{
								// Local competitions are matched on CompetitionType,
								// CompetitionNumber and SequenceNumber, not on the downloaded
								// CompetitionId.
								var findCompetition = competitions.FirstOrDefault(x => x.CompetitionType == findDownloadedCompetition.CompetitionType &&
																				x.CompetitionNumber == findDownloadedCompetition.CompetitionNumber &&
																				x.SequenceNumber == findDownloadedCompetition.SequenceNumber);
								if (findCompetition != null)
								{
									// The local event must sit in the matched competition and
									// agree on event, go type, go number and section number.
									var findCompetitionEvent = competitionEvents.FirstOrDefault(x => 
                                        x.CompetitionId == findCompetition.CompetitionId && 
                                        x.EventId == findDownloadedCompetitionEvent.EventId &&
                                        x.GoType == findDownloadedCompetitionEvent.GoType &&
                                        x.GoNumber == findDownloadedCompetitionEvent.GoNumber &&
                                        x.SectionNumber == findDownloadedCompetitionEvent.SectionNumber
                                    );
									if (findCompetitionEvent != null)
									{
										// These stay null when StockId is 0 or a stock lookup
										// fails. The entry is still saved, with StockId 0, after
										// the warning.
										Data.Local.Entity.Stock localCompetitionGoStock = null;
										Entity.Contractor findDownloadedContractor = null;
										Data.Local.Entity.Contractor findContractor = null;
										// A StockId of 0 or below means the entry has no animal,
										// so no stock lookup or warning happens.
										if (rerideEntry.StockId > 0)
										{
											var findDownloadedStock = saveOperationArgs.DownloadedRodeoData.Stock.FirstOrDefault(x => x.StockId == rerideEntry.StockId);
											if (findDownloadedStock != null)
											{
												findDownloadedContractor = saveOperationArgs.DownloadedRodeoData.Contractors.FirstOrDefault(x => x.ContractorId == findDownloadedStock.ContractorId);
												if (findDownloadedContractor != null)
												{
													findContractor = localStockContractors.FirstOrDefault(x => x.LegacyContractorId == findDownloadedContractor.LegacyContractorID);
													if (findContractor != null)
													{
														// Brand and name are compared trimmed and
														// case-insensitively, so " Bk12 " matches "BK12".
														// The contractor and animal type must also agree.
														localCompetitionGoStock = stock.FirstOrDefault(x => x.ContractorId == findContractor.ContractorId &&
																										x.AnimalTypeId == findDownloadedStock.AnimalTypeId &&
																										x.Brand.SafeTrim().Equals(findDownloadedStock.Brand.SafeTrim(), StringComparison.InvariantCultureIgnoreCase) &&
																										x.Name.SafeTrim().Equals(findDownloadedStock.Name.SafeTrim(), StringComparison.InvariantCultureIgnoreCase));

														if (localCompetitionGoStock == null)
														{
															// A stock miss only warns. Processing continues, and
															// the entry is saved without stock.
															Response = AddWarningToResponseAndLog(Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID, TaskType.ExactMatchSaveRerides, LogLevel.Information, $"Stock ID {findDownloadedStock.StockId} from contractor #{findDownloadedContractor.LegacyContractorID} {findDownloadedContractor.Name.SafeTrim()}: {findDownloadedStock.Brand.SafeTrim()} {findDownloadedStock.Name.SafeTrim()} for event {findCompetitionEvent.EventId} not found in local database to add to Reride Entry record");

															if (downloadPartial)
															{
																rerideEntryMatchModel.IsConflict = true;
																rerideEntryMatchModel.ConflictDescription = $"Stock ID {findDownloadedStock.StockId} from contractor #{findDownloadedContractor.LegacyContractorID} {findDownloadedContractor.Name.SafeTrim()}: {findDownloadedStock.Brand.SafeTrim()} {findDownloadedStock.Name.SafeTrim()} for event {findCompetitionEvent.EventId} not found in local database to add to Reride Entry record";
															}
														}
													}
													else
													{
														Response = AddWarningToResponseAndLog(Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID, TaskType.ExactMatchSaveRerides, LogLevel.Information, $"Stock Contractor #{findDownloadedContractor.LegacyContractorID} {findDownloadedContractor.Name.SafeTrim()} not found in local database to add to Reride Entry record");

														if (downloadPartial)
														{
															rerideEntryMatchModel.IsConflict = true;
															rerideEntryMatchModel.ConflictDescription = $"Stock Contractor #{findDownloadedContractor.LegacyContractorID} {findDownloadedContractor.Name.SafeTrim()} not found in local database to add to Reride Entry record";
														}
													}
												}
												else
												{
													Response = AddWarningToResponseAndLog(Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID, TaskType.ExactMatchSaveRerides, LogLevel.Information, $"Stock Contractor ID {findDownloadedStock.ContractorId.GetValueOrDefault()} for Stock Id {findDownloadedStock.StockId}: {findDownloadedStock.Brand.SafeTrim()} {findDownloadedStock.Name.SafeTrim()} not found in local database to add to Reride Entry record");

													if (downloadPartial)
													{
														rerideEntryMatchModel.IsConflict = true;
														rerideEntryMatchModel.ConflictDescription = $"Stock Contractor ID {findDownloadedStock.ContractorId.GetValueOrDefault()} for Stock Id {findDownloadedStock.StockId}: {findDownloadedStock.Brand.SafeTrim()} {findDownloadedStock.Name.SafeTrim()} not found in local database to add to Reride Entry record";
													}
												}
											}
											else
											{
												Response = AddWarningToResponseAndLog(Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID, TaskType.ExactMatchSaveRerides, LogLevel.Information, $"Stock ID {rerideEntry.StockId} not found in download data to add to Reride Entry record");

												if (downloadPartial)
												{
													rerideEntryMatchModel.IsConflict = true;
													rerideEntryMatchModel.ConflictDescription = $"Stock ID {rerideEntry.StockId} not found in download data to add to Reride Entry record";
												}
											}
										}

										// The local key is the local competition event ID plus the
										// reride number. When no record matches, a fresh entity
										// with RerideEntryId 0 is created, and that zero ID is
										// what marks it for insertion below.
										var findRerideEntry = rerideEntries
										.FirstOrDefault(x => x.CompetitionEventId == findCompetitionEvent.CompetitionEventId && x.RerideNumber == rerideEntry.RerideNumber)
										?? new Data.Local.Entity.RerideEntry();

										var updateLocalRecord = true;

										// In partial mode, a go whose local event has rides
										// assigned is protected: nothing is written, and the entry
										// is shown as a conflict.
										if (downloadPartial && findCompetitionEvent.CompetitionEventId > 0 && saveOperationArgs.PartialDownloadInfo.LocalCompetitionEventIDsWithRides.Contains(findCompetitionEvent.CompetitionEventId))
										{
											updateLocalRecord = false;
											rerideEntryMatchModel.IsConflict = true;

											// A BracketId above 0 inserts " Bracket N " before the
											// event code. For example, BracketId 3 gives "as
											// Bracket 3 " followed by the code and go number; with
											// BracketId 0 the code follows "as " directly.
											rerideEntryMatchModel.ConflictDescription = $"Cannot update RerideEntry record as {(findCompetitionEvent.BracketId > 0 ? $" Bracket {findCompetitionEvent.BracketId} " : "")}{LegacyUtil.GetEventCode(findCompetitionEvent.EventId)} Go {findCompetitionEvent.GoNumber} already has rides assigned";
										}

										// This runs for protected entries too, so the preview
										// still shows both sides. The stock model's local side is
										// overwritten by each entry that shares the model, so the
										// last entry wins.
										if (downloadPartial)
										{
											partialDownloadStockEntryModel.StockMatch.LocalEntry = localCompetitionGoStock;
											partialDownloadStockEntryModel.StockMatch.LocalEntryDescription = PartialDescription.GetPartialDescription(localCompetitionGoStock, findContractor);

											rerideEntryMatchModel.LocalEntry = findRerideEntry;
											rerideEntryMatchModel.LocalEntryDescription = PartialDescription.GetPartialDescription(findRerideEntry, findCompetitionEvent, localCompetitionGoStock, findContractor);
										}

										if (updateLocalRecord)
										{
											if (downloadPartial)
											{
												// IsNew holds only for records with no local ID.
												// IsUpdated is reset here and set below only when a
												// field actually differs.
												rerideEntryMatchModel.IsNew = findRerideEntry.RerideEntryId == 0;
												rerideEntryMatchModel.IsUpdated = false;
											}

											// A record is written only when one of these four
											// fields differs. A matched record with identical
											// values goes straight to the kept list and counts as
											// Unchanged. A fresh entity differs on at least the
											// IDs, so it is always filled here.
											if (findRerideEntry.CompetitionEventId != findCompetitionEvent.CompetitionEventId ||
																findRerideEntry.RodeoId != saveOperationArgs.ExistingRodeo.RodeoId ||
																findRerideEntry.StockId != (localCompetitionGoStock != null ? localCompetitionGoStock.StockId : 0) ||
																findRerideEntry.RerideNumber != rerideEntry.RerideNumber)
											{
												//Create update descriptions
												if (downloadPartial)
												{
													// Names the changed fields for the preview. For
													// example, an existing record whose only difference
													// is the animal gets "Stock", and its IsUpdated
													// becomes true.
													var updateProperties = new List<string>();
													updateProperties.AddIfTrue(findRerideEntry.CompetitionEventId != findCompetitionEvent.CompetitionEventId, "Competition");
													updateProperties.AddIfTrue(findRerideEntry.RodeoId != saveOperationArgs.ExistingRodeo.RodeoId, "Rodeo");
													updateProperties.AddIfTrue(findRerideEntry.StockId != (localCompetitionGoStock != null ? localCompetitionGoStock.StockId : 0), "Stock");
													updateProperties.AddIfTrue(findRerideEntry.RerideNumber != rerideEntry.RerideNumber, "Reride Number");

													// A fresh entity reports IsNew rather than
													// IsUpdated, even though all its fields were filled.
													rerideEntryMatchModel.IsUpdated = findRerideEntry.RerideEntryId > 0;
													rerideEntryMatchModel.UpdateDescription = updateProperties.ToMultiLineString(", ");
												}

												//Update main entity data
												findRerideEntry.CompetitionEventId = findCompetitionEvent.CompetitionEventId;
												findRerideEntry.RodeoId = saveOperationArgs.ExistingRodeo.RodeoId;
												findRerideEntry.StockId = localCompetitionGoStock != null ? localCompetitionGoStock.StockId : 0;
												findRerideEntry.RerideNumber = rerideEntry.RerideNumber;

												// Only existing records count as updated, and each
												// ID is counted once even when several downloaded
												// entries hit the same record.
												if (findRerideEntry.RerideEntryId > 0 && !actualUpdatedRerideEntryIDs.Contains(findRerideEntry.RerideEntryId))
												{
													//Make sure update list only contains rerideEntry records
													actualUpdatedRerideEntryIDs.Add(findRerideEntry.RerideEntryId);
												}
											}
											// Records with a zero ID are queued for insert; any
											// other record is kept from removal.
											if (findRerideEntry.RerideEntryId == 0)
											{
												addRerideEntries.Add(findRerideEntry);
											}
											else
											{
												findExistingRerideEntryIDs.Add(findRerideEntry.RerideEntryId);
											}
										}
										else if (findRerideEntry.RerideEntryId > 0)
										{
											findExistingRerideEntryIDs.Add(findRerideEntry.RerideEntryId);
										}
									}
									else
									{
										// The message pairs the downloaded event ID with the local
										// competition's type and sequence number.
										Response = AddWarningToResponseAndLog(Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID, TaskType.ExactMatchSaveRerides, LogLevel.Information, $"CompetitionEvent ID {rerideEntry.CompetitionEventId.GetValueOrDefault()} for {findCompetition.CompetitionType.GetDescription()} {(int)findCompetition.SequenceNumber} not found in local database to add to Reride Entry record");

										if (downloadPartial)
										{
											rerideEntryMatchModel.IsConflict = true;
											rerideEntryMatchModel.ConflictDescription = $"CompetitionEvent ID {rerideEntry.CompetitionEventId.GetValueOrDefault()} for {findCompetition.CompetitionType.GetDescription()} {(int)findCompetition.SequenceNumber} not found in local database to add to Reride Entry record";
										}
									}
								}
								else
								{
									// The local competition did not match on type, number and
									// sequence; the message reports the downloaded competition's
									// values.
									Response = AddWarningToResponseAndLog(Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID, TaskType.ExactMatchSaveRerides, LogLevel.Information, $"Competition ID {findDownloadedCompetition.CompetitionId} for {findDownloadedCompetition.CompetitionType.GetDescription()} {(int)findDownloadedCompetition.SequenceNumber} not found in local database to add to Reride Entry record");

									if (downloadPartial)
									{
										rerideEntryMatchModel.IsConflict = true;
										rerideEntryMatchModel.ConflictDescription = $"Competition ID {findDownloadedCompetition.CompetitionId} for {findDownloadedCompetition.CompetitionType.GetDescription()} {(int)findDownloadedCompetition.SequenceNumber} not found in local database to add to Reride Entry record";
									}
								}
							}
							else
							{
								// The downloaded event points at a competition that is absent from
								// the download.
								Response = AddWarningToResponseAndLog(Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID, TaskType.ExactMatchSaveRerides, LogLevel.Information, $"Competition ID {findDownloadedCompetitionEvent.CompetitionId} not found in download data to add to Reride Entry record");

								if (downloadPartial)
								{
									rerideEntryMatchModel.IsConflict = true;
									rerideEntryMatchModel.ConflictDescription = $"Competition ID {findDownloadedCompetitionEvent.CompetitionId} not found in download data to add to Reride Entry record";
								}
							}
						}
						else
						{
							// The reride entry's competition event is absent from the download, so
							// the entry cannot be placed at all.
							Response = AddWarningToResponseAndLog(Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID, TaskType.ExactMatchSaveRerides, LogLevel.Information, $"Competition Event ID {rerideEntry.CompetitionEventId} not found in download data to add to Reride Entry record");

							if (downloadPartial)
							{
								rerideEntryMatchModel.IsConflict = true;
								rerideEntryMatchModel.ConflictDescription = $"Competition Event ID {rerideEntry.CompetitionEventId} not found in download data to add to Reride Entry record";
							}
						}
					}

					// Inserts happen only outside preview. In preview the list still supplies the
					// New count.
					if (!saveOperationArgs.PreviewOnly && addRerideEntries != null && addRerideEntries.Count > 0)
					{
						UnitOfWork.RerideEntries.AddRange(addRerideEntries);
					}

					// Removal candidates are every local record no downloaded entry claimed,
					// including records whose downloaded entry failed a lookup above.
					var removeRerideEntries = rerideEntries.Where(x => !findExistingRerideEntryIDs.Contains(x.RerideEntryId)).ToList();
					if (removeRerideEntries != null && removeRerideEntries.Count > 0)
					{
						// In partial mode each candidate is described under a stock model, found
						// by local stock ID or created, and only candidates in goes without rides
						// are actually deleted.
						if (downloadPartial)
						{
							var deletedRerideEntries = new List<Data.Local.Entity.RerideEntry>();
							foreach (var rerideEntry in removeRerideEntries)
							{
								var findCompetitionEvent = competitionEvents.FirstOrDefault(x => x.CompetitionEventId == rerideEntry.CompetitionEventId);
								// Removal candidates are loaded with Include(Stock), so their
								// stock and contractor, when present, can be described here.
								var findContractor = localStockContractors.FirstOrDefault(x => x.ContractorId == rerideEntry.Stock?.ContractorId);
								partialDownloadStockEntryModel = saveOperationArgs.PartialDownloadInfo.StockPartial.StockEntries.FirstOrDefault(x => x.StockMatch.LocalEntry != null && x.StockMatch.LocalEntry.StockId == rerideEntry.StockId);
								if (partialDownloadStockEntryModel == null)
								{
									partialDownloadStockEntryModel = new PartialDownloadStockEntryModel();
									partialDownloadStockEntryModel.StockMatch = new DownloadToLocalMatchModel<Entity.Stock, Data.Local.Entity.Stock>
									{
										LocalEntry = rerideEntry.Stock,
										LocalEntryDescription = PartialDescription.GetPartialDescription(rerideEntry.Stock, findContractor)
									};
									saveOperationArgs.PartialDownloadInfo.StockPartial.StockEntries.Add(partialDownloadStockEntryModel);
								}

								// Only a newly created match model receives the local entry and
								// its description; an existing model keeps what it already holds.
								rerideEntryMatchModel = partialDownloadStockEntryModel.RerideEntryMatches.FirstOrDefault(x => x.LocalEntry != null && x.LocalEntry.RerideEntryId == rerideEntry.RerideEntryId);
								if (rerideEntryMatchModel == null)
								{
									rerideEntryMatchModel = new DownloadToLocalMatchModel<Entity.RerideEntry, Data.Local.Entity.RerideEntry>();
									partialDownloadStockEntryModel.RerideEntryMatches.Add(rerideEntryMatchModel);

									rerideEntryMatchModel.LocalEntry = rerideEntry;
									rerideEntryMatchModel.LocalEntryDescription = PartialDescription.GetPartialDescription(rerideEntry, findCompetitionEvent, rerideEntry.Stock, findContractor);
								}

								// Candidates in a go with rides are kept and flagged as conflicts
								// instead of being deleted.
								if (rerideEntry.CompetitionEventId > 0 && saveOperationArgs.PartialDownloadInfo.LocalCompetitionEventIDsWithRides.Contains(rerideEntry.CompetitionEventId.Value))
								{
									rerideEntryMatchModel.IsConflict = true;

									// The fallback message names only the record ID, for when the
									// event is not among the loaded competition events.
									var findConflictCompetitionEvent = rerideEntry.CompetitionEventId > 0 ? competitionEvents.FirstOrDefault(x => x.CompetitionEventId == rerideEntry.CompetitionEventId) : null;
									rerideEntryMatchModel.ConflictDescription = findConflictCompetitionEvent == null
																				? $"Cannot remove RerideEntry record ID #{rerideEntry.RerideEntryId} as Go already has rides assigned"
																				: $"Cannot remove RerideEntry record as {(findConflictCompetitionEvent.BracketId > 0 ? $" Bracket {findConflictCompetitionEvent.BracketId} " : "")}{LegacyUtil.GetEventCode(findConflictCompetitionEvent.EventId)} Go {findConflictCompetitionEvent.GoNumber} already has rides assigned";
								}
								else
								{
									rerideEntryMatchModel.IsDeleted = true;
									deletedRerideEntries.Add(rerideEntry);
								}
							}

							// In preview nothing is removed, even though IsDeleted is set on the
							// models.
							if (!saveOperationArgs.PreviewOnly)
							{
								UnitOfWork.RerideEntries.RemoveRange(deletedRerideEntries);
							}
						}
						else if (!saveOperationArgs.PreviewOnly)
						{
							// Outside partial mode every candidate is removed, with no check for
							// rides.
							UnitOfWork.RerideEntries.RemoveRange(removeRerideEntries);
						}
					}

					if (!saveOperationArgs.PreviewOnly)
					{
						// One save commits the inserts, the in-place updates and the removals
						// together.
						await UnitOfWork.SaveChangesAsync();
					}

					//Store downloaded rodeo summary
					saveOperationArgs.PartialDownloadInfo.DownloadSummary.RerideEntries.PreviewOnly = saveOperationArgs.PreviewOnly;
					saveOperationArgs.PartialDownloadInfo.DownloadSummary.RerideEntries.New = addRerideEntries != null ? addRerideEntries.Count() : 0;
					saveOperationArgs.PartialDownloadInfo.DownloadSummary.RerideEntries.Updated = actualUpdatedRerideEntryIDs != null ? actualUpdatedRerideEntryIDs.Count() : 0;
					// Deleted counts every removal candidate, whatever the partial-mode check
					// above decided.
					saveOperationArgs.PartialDownloadInfo.DownloadSummary.RerideEntries.Deleted = removeRerideEntries != null ? removeRerideEntries.Count() : 0;
					// Matched existing records that were not updated count as unchanged. For
					// example, 5 kept IDs with 2 updated gives 3, and records protected by rides
					// land here.
					saveOperationArgs.PartialDownloadInfo.DownloadSummary.RerideEntries.Unchanged = findExistingRerideEntryIDs.Count(x => !actualUpdatedRerideEntryIDs.Contains(x));
				}
			}
			catch (Exception e)
			{
				// Any exception becomes an error on the response with the rodeo ID.
				// SaveChangesAsync is not called on this path, so pending changes from this step
				// are not committed here.
				CreateError(e, saveOperationArgs.ExistingRodeo.RodeoId, "Error in Save Reride Entries:");
			}

			// The same response is returned on success and on failure.
			return base.Response;
		}
    }
}
