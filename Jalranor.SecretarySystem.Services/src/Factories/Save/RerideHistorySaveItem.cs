/*
 * Reconciles the reride history records downloaded for one rodeo with those already stored
 * locally. It loads the rodeo's local competitions, competition events, stock, contractors and
 * existing histories. It then resolves each downloaded record step by step: contestant mapping,
 * downloaded event and competition, local competition and event, and optionally stock. Each
 * resolved record becomes a new or updated local row. Each step that fails to resolve logs a
 * warning and skips or degrades that record. Existing rows that no downloaded record resolved to
 * are removed, and the new, updated, deleted and unchanged counts are written to the download
 * summary even in preview mode.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalranor.Common.Data;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Competition = Jalranor.SecretarySystem.Data.Local.Entity.Competition;
using CompetitionEvent = Jalranor.SecretarySystem.Data.Local.Entity.CompetitionEvent;
using RerideHistory = Jalranor.SecretarySystem.Data.Local.Entity.RerideHistory;

namespace Jalranor.SecretarySystem.Services.Factories.Save
{
	/// <summary>
	/// Save step that writes reride histories, relying on the base class for the unit of work, the
	/// shared Response and warning or error logging.
	/// </summary>
	public class RerideHistorySaveItem : SaveItemBase, ISaveItem
	{
		public RerideHistorySaveItem(ISecretarySystemUnitOfWork unitOfWork)
			: base(unitOfWork)
		{
		}

		public string Description => "Reride Histories";

		public int Order => 23;

		/// <summary>
		/// The result is always the inherited Response, which collects warnings added during the
		/// loop. Exceptions are caught and recorded rather than thrown to the caller.
		/// </summary>
		public async Task<ServiceResponse> Save(RodeoSaveOperationArgs saveOperationArgs, CancellationToken token)
		{
			try
			{
				// A null or empty downloaded list skips everything, including removal of existing
				// local histories and the summary update.
				if (saveOperationArgs.DownloadedRodeoData.RerideHistories != null &&
					saveOperationArgs.DownloadedRodeoData.RerideHistories.Count > 0)
				{
					// Every read below passes the preview flag to AsNoTrackingIf. Downloaded
					// competitions are matched to these local rows by CompetitionType,
					// CompetitionNumber and SequenceNumber, not by ID.
					var competitions = UnitOfWork.Competitions.AsNoTrackingIf(saveOperationArgs.PreviewOnly)
						.Where(x => x.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId)
						.ToList();

					var competitionIds = competitions.Select(x => x.CompetitionId).ToList();

					var competitionEvents = UnitOfWork.CompetitionEvents.AsNoTrackingIf(saveOperationArgs.PreviewOnly)
						.Where(x => competitionIds.Contains(x.CompetitionId))
						.ToList();

					// Stock candidates are limited to animals linked to this rodeo through
					// RodeoStock rows.
					var rodeoStock = UnitOfWork.RodeoStock.AsNoTrackingIf(saveOperationArgs.PreviewOnly)
						.Where(x => x.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId)
						.ToList();

					var stockIds = rodeoStock.Select(x => x.StockId).ToList();

					var stocks = UnitOfWork.Stock.AsNoTrackingIf(saveOperationArgs.PreviewOnly)
						.Where(x => stockIds.Contains(x.StockId))
						.ToList();

					// These existing rows are the only candidates for update and for removal.
					// Stock is included with each row, and rows are scoped through their
					// EventEntry's RodeoId.
					var existingRerideHistories = UnitOfWork.RerideHistories.AsNoTrackingIf(saveOperationArgs.PreviewOnly)
						.Include(x => x.Stock)
						.Where(x => x.EventEntry.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId)
						.ToList();

					// New RerideHistory objects that are added only when not in preview.
					var addRerideHistories = new List<RerideHistory>();
					// IDs of existing rows matched by a downloaded record. The same ID can appear
					// twice if two downloaded records resolve to one row, because this list is not
					// deduplicated.
					var findExistingRerideHistoryIDs = new List<int>();
					// IDs of matched existing rows whose fields changed, each ID held once.
					var actualUpdatedRerideHistoryIDs = new List<int>();

					// All contractors are loaded unfiltered, because they are matched by
					// LegacyContractorId rather than through the rodeo.
					var allContractors = UnitOfWork.StockContractors.AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();

					// Substituting an empty list lets the FirstOrDefault lookup below run. Every
					// record then falls to the "not found in download data" warning.
					if (saveOperationArgs.DownloadedRodeoData.CompetitionEvents == null)
					{
						saveOperationArgs.DownloadedRodeoData.CompetitionEvents =
							new List<Jalranor.ScoreService.Entity.CompetitionEvent>();
					}

					foreach (var rerideHistory in saveOperationArgs.DownloadedRodeoData.RerideHistories)
					{
						// A null MemberId is looked up as key 0. The record is processed only if a
						// mapping exists and its local MemberId is positive.
						if (saveOperationArgs.SSToLocalContestantMapping.ContainsKey(rerideHistory.MemberId ?? 0) &&
							saveOperationArgs.SSToLocalContestantMapping[rerideHistory.MemberId ?? 0].MemberId > 0)
						{
							// The downloaded record's CompetitionEventId is resolved within the
							// download first; only then is its competition looked up.
							var findDownloadedCompetitionEvent =
								saveOperationArgs.DownloadedRodeoData.CompetitionEvents.FirstOrDefault(
									x => x.CompetitionEventId == rerideHistory.CompetitionEventId);

							if (findDownloadedCompetitionEvent != null)
							{
								var findDownloadedCompetition =
									saveOperationArgs.DownloadedRodeoData.Competitions.FirstOrDefault(x =>
										x.CompetitionId == findDownloadedCompetitionEvent.CompetitionId);

								if (findDownloadedCompetition != null)
								{
									// Example: a downloaded competition with type X, number 1 and
									// sequence 2 maps to the local competition with the same three
									// values, whatever its local ID is.
									var findCompetition = competitions.FirstOrDefault(x =>
										x.CompetitionType == findDownloadedCompetition.CompetitionType
										&& x.CompetitionNumber == findDownloadedCompetition.CompetitionNumber
										&& x.SequenceNumber == findDownloadedCompetition.SequenceNumber);

									if (findCompetition != null)
									{
										// The local event must match the competition plus EventId,
										// GoType, GoNumber and SectionNumber.
										var findCompetitionEvent = competitionEvents.FirstOrDefault(x =>
											x.CompetitionId == findCompetition.CompetitionId
											&& x.EventId == findDownloadedCompetitionEvent.EventId
											&& x.GoType == findDownloadedCompetitionEvent.GoType
											&& x.GoNumber == findDownloadedCompetitionEvent.GoNumber
											&& x.SectionNumber == findDownloadedCompetitionEvent.SectionNumber);

										if (findCompetitionEvent != null)
										{
											// Find stock from download
											Stock findStock = null;
											// A StockId of zero or less skips stock lookup without
											// a warning, so findStock stays null and the record is
											// saved with StockId 0.
											if (rerideHistory.StockId > 0)
											{
												var findDownloadedStock =
													saveOperationArgs.DownloadedRodeoData.Stock.FirstOrDefault(
														x => x.StockId == rerideHistory.StockId);

												if (findDownloadedStock != null)
												{
													var findDownloadedContractor =
														saveOperationArgs.DownloadedRodeoData.Contractors.FirstOrDefault(
															x => x.ContractorId == findDownloadedStock.ContractorId);

													if (findDownloadedContractor != null)
													{
														var findContractor =
															allContractors.FirstOrDefault(
																x => x.LegacyContractorId == findDownloadedContractor.LegacyContractorID);

														if (findContractor != null)
														{
															// Stock matches on local contractor, animal type,
															// and brand and name that are trimmed and compared
															// case-insensitively. For example, " Red " equals
															// "red".
															findStock = stocks.FirstOrDefault(
																x =>
																	x.ContractorId == findContractor.ContractorId
																	&& x.AnimalTypeId == findDownloadedStock.AnimalTypeId
																	&& x.Brand.SafeTrim().Equals(findDownloadedStock.Brand.SafeTrim(),
																		StringComparison.InvariantCultureIgnoreCase)
																	&& x.Name.SafeTrim().Equals(findDownloadedStock.Name.SafeTrim(),
																		StringComparison.InvariantCultureIgnoreCase));

															// Missing stock only warns; the record still
															// proceeds with findStock null.
															if (findStock == null)
															{
																// No stock found
																Response = AddWarningToResponseAndLog(Response, null,
																	saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID,
																	TaskType.Download,
																	LogLevel.WRN,
																	$"Stock ID {findDownloadedStock.StockId} from contractor #{findDownloadedContractor.LegacyContractorID} {findDownloadedContractor.Name.SafeTrim()}: {findDownloadedStock.Brand.SafeTrim()} {findDownloadedStock.Name.SafeTrim()} for event {findCompetitionEvent.EventId} not found in local database to add to Reride History record");
															}
														}
														else
														{
															// No contractor found
															Response = AddWarningToResponseAndLog(Response, null,
																saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID, TaskType.Download, LogLevel.WRN,
																$"Stock Contractor #{findDownloadedContractor.LegacyContractorID} {findDownloadedContractor.Name.SafeTrim()} not found in local database to add to Reride History record");
														}
													}
													else
													{
														// No contractor to mapping
														Response = AddWarningToResponseAndLog(Response, null,
															saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID, TaskType.Download, LogLevel.WRN,
															$"Stock Contractor ID {findDownloadedStock.ContractorId.GetValueOrDefault()} for Stock Id {findDownloadedStock.StockId}: {findDownloadedStock.Brand.SafeTrim()} {findDownloadedStock.Name.SafeTrim()} not found in local database to add to Reride History record");
													}
												}
												else
												{
													// No stock found to filter on
													Response = AddWarningToResponseAndLog(Response, null,
														saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID, TaskType.Download, LogLevel.WRN,
														$"Stock ID {rerideHistory.StockId} not found in download data to add to Reride History record");
												}
											}

											// An existing row can only be matched when findStock
											// is non-null. A stockless record therefore always
											// produces a new RerideHistory, and any earlier
											// stockless row never enters
											// findExistingRerideHistoryIDs, so it lands in the
											// removal set.
											var findReriderHistory =
												existingRerideHistories.FirstOrDefault(x =>
													(findStock != null && x.EventEntry.CompetitionEventId == findCompetitionEvent.CompetitionEventId &&
													 x.StockId == findStock.StockId
													 && x.EventEntry.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId)) ?? new RerideHistory();

											// For a new object EventEntry is null, so the first
											// comparison is already true. New objects therefore
											// always enter this block and receive their values.
											if (findReriderHistory.EventEntry?.CompetitionEventId != findCompetitionEvent.CompetitionEventId ||
												findReriderHistory.EventEntry?.RodeoId != saveOperationArgs.ExistingRodeo.RodeoId ||
												findReriderHistory.StockId != (findStock?.StockId ?? 0)
												|| findReriderHistory.CompetitionPosition != rerideHistory.CompetitionPosition
												|| findReriderHistory.GoPosition != rerideHistory.GoPosition
												|| findReriderHistory.RandomNumber != rerideHistory.RandomNumber
												|| findReriderHistory.RerideCodeId != rerideHistory.RerideCodeId
												|| findReriderHistory.RerideTime != rerideHistory.RerideTime
												|| findReriderHistory.WasDeclined != rerideHistory.WasDeclined)
											{
												// On a matched row this assigns the same
												// CompetitionEventId the match already required.
												if (findReriderHistory.EventEntry != null)
												{
													findReriderHistory.EventEntry.CompetitionEventId = findCompetitionEvent.CompetitionEventId;
												}
												else
												{
													// A new record is linked to the mapped member's entry
													// in the matched competition event.
													var memberId = saveOperationArgs.SSToLocalContestantMapping[rerideHistory.MemberId ?? 0].MemberId;
													// This query runs against the unit of work for each
													// new record instead of using the preloaded lists.
													// If no entry exists for that member in the event,
													// FirstOrDefault yields 0.
													findReriderHistory.EventEntryId = UnitOfWork.EventEntries.Where(x => x.CompetitionEventId == findCompetitionEvent.CompetitionEventId && x.MemberId == memberId).Select(x => x.EventEntryId).FirstOrDefault();
												}
												findReriderHistory.StockId = findStock?.StockId ?? 0;
												findReriderHistory.CompetitionPosition = rerideHistory.CompetitionPosition;
												findReriderHistory.GoPosition = rerideHistory.GoPosition;
												findReriderHistory.RandomNumber = rerideHistory.RandomNumber;
												findReriderHistory.RerideCodeId = rerideHistory.RerideCodeId;
												findReriderHistory.RerideTime = rerideHistory.RerideTime;
												findReriderHistory.WasDeclined = rerideHistory.WasDeclined;

												// Only rows that already exist count as updates. New
												// objects have RerideHistoryId 0 and are counted as
												// New instead.
												if (findReriderHistory.RerideHistoryId > 0 &&
													!actualUpdatedRerideHistoryIDs.Contains(findReriderHistory.RerideHistoryId))
												{
													actualUpdatedRerideHistoryIDs.Add(findReriderHistory.RerideHistoryId);
												}
											}

											// RerideHistoryId 0 marks an object built above, which
											// is queued for insertion; any other ID marks a kept
											// existing row.
											if (findReriderHistory.RerideHistoryId == 0)
											{
												addRerideHistories.Add(findReriderHistory);
											}
											else
											{
												findExistingRerideHistoryIDs.Add(findReriderHistory.RerideHistoryId);
											}
										}
										else
										{
											// No competition event mapping
											Response = AddWarningToResponseAndLog(Response, null,
												saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID,
												TaskType.Download, LogLevel.WRN,
												$"CompetitionEvent ID {rerideHistory.CompetitionEventId.GetValueOrDefault()} for {findCompetition.CompetitionType.GetDescription()} {(int)findCompetition.SequenceNumber} not found in local database to add to Reride History record");
										}
									}
									else
									{
										// No competition mapping
										Response = AddWarningToResponseAndLog(Response, null,
											saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID, TaskType.Download, LogLevel.WRN,
											$"Competition ID {findDownloadedCompetition.CompetitionId} for {findDownloadedCompetition.CompetitionType.GetDescription()} {(int)findDownloadedCompetition.SequenceNumber} not found in local database to add to Reride History record");
									}
								}
								else
								{
									// No competition found to filter on
									Response = AddWarningToResponseAndLog(Response, null,
										saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID, TaskType.Download, LogLevel.WRN,
										$"Competition ID {findDownloadedCompetitionEvent.CompetitionId} not found in download data to add to Reride History record");
								}
							}
							else
							{
								// No competition event found to filter on
								Response = AddWarningToResponseAndLog(Response, null,
									saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID, TaskType.Download, LogLevel.WRN,
									$"Competition Event ID {rerideHistory.CompetitionEventId} not found in download data to add to Reride History record");
							}
						}
						else
						{
							// No contestant mapping
							Response = AddWarningToResponseAndLog(Response, null,
								saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID, TaskType.Download, LogLevel.WRN,
								$"Contestant ID {rerideHistory.MemberId} for Go Position {rerideHistory.GoPosition} competition position {rerideHistory.CompetitionPosition} not found in download data to add to Event Entry record");
						}
					}

					// Existing rows left unmatched are deleted. This includes rows whose
					// downloaded counterpart was skipped with a warning at any mapping step.
					var removeRerideHistories = existingRerideHistories
						.Where(x => !findExistingRerideHistoryIDs.Contains(x.RerideHistoryId)).ToList();

					// Preview computes the same lists and counts but writes nothing.
					if (!saveOperationArgs.PreviewOnly)
					{
						if (addRerideHistories != null && addRerideHistories.Count > 0)
						{
							UnitOfWork.RerideHistories.AddRange(addRerideHistories);
						}

						if (removeRerideHistories != null && removeRerideHistories.Count > 0)
						{
							UnitOfWork.RerideHistories.RemoveRange(removeRerideHistories);
						}

						// One save persists adds and removals together, plus any field edits made
						// above on loaded rows that the context tracks.
						await UnitOfWork.SaveChangesAsync();
					}

					// The summary is filled in both modes, so preview reports what a real save
					// would do.
					saveOperationArgs.PartialDownloadInfo.DownloadSummary.RerideHistories.PreviewOnly = saveOperationArgs.PreviewOnly;
					saveOperationArgs.PartialDownloadInfo.DownloadSummary.RerideHistories.New =
						addRerideHistories != null ? addRerideHistories.Count : 0;
					saveOperationArgs.PartialDownloadInfo.DownloadSummary.RerideHistories.Updated =
						actualUpdatedRerideHistoryIDs != null ? actualUpdatedRerideHistoryIDs.Count : 0;
					saveOperationArgs.PartialDownloadInfo.DownloadSummary.RerideHistories.Deleted =
						removeRerideHistories != null ? removeRerideHistories.Count : 0;
					// Example: five matched IDs with two of them updated gives Unchanged 3. A
					// duplicated matched ID is counted once per occurrence.
					saveOperationArgs.PartialDownloadInfo.DownloadSummary.RerideHistories.Unchanged =
						findExistingRerideHistoryIDs.Count(x => !actualUpdatedRerideHistoryIDs.Contains(x));
				}
			}
			catch (Exception ex)
			{
				// Errors are reported with the local RodeoId. An exception before SaveChangesAsync
				// leaves nothing saved, and the summary counts are not written.
				CreateError(ex, saveOperationArgs.ExistingRodeo.RodeoId, "Error in Save Reride Entries:");
			}

			// Response holds any warnings accumulated by the reassignments in the loop, plus any
			// error recorded above.
			return Response;
		}
	}
}
