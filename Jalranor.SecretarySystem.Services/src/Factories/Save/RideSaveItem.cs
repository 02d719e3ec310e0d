/*
 * Merges the downloaded ride results for one rodeo into the local database. Each downloaded ride
 * is matched to a local record through a chain of natural-key lookups: contestant mapping, then
 * competition, then competition event, then optionally stock and contractor. A matched local
 * record is overwritten field by field only when something differs. An unmatched ride becomes a
 * new record, and any local ride that no downloaded ride claims is removed. Writes happen only
 * when the operation is not a preview, but the new, updated, deleted and unchanged counts are
 * filled in either way. Lookup failures become trace-level warnings on the shared Response, and
 * exceptions become an error on it.
 */
using Jalranor.Common.Enum;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Logging.SystemStorage.Contracts;
using Jalranor.Common.Util;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.ScoreService.Entity;
using Jalranor.Common.Services;

namespace Jalranor.SecretarySystem.Services.Factories.Save
{
	/// <summary>
	/// Save step for ride results, built on SaveItemBase, which supplies UnitOfWork, Response and
	/// the warning and error helpers used below.
	/// </summary>
	public class RideSaveItem : SaveItemBase, ISaveItem
	{
        public RideSaveItem(ISecretarySystemUnitOfWork unitOfWork) : base(unitOfWork)
		{
		}
		public string Description { get { return "Rides"; } }
		public int Order { get { return 21; } }
		/// <summary>
		/// Returns the shared Response rather than throwing. If the download has no rides at all,
		/// nothing is loaded, removed or counted, so existing local rides stay untouched.
		/// </summary>
		public async Task<ServiceResponse> Save(RodeoSaveOperationArgs saveOperationArgs, CancellationToken token)
		{
			try
			{
				if (saveOperationArgs.DownloadedRodeoData.Rides != null && saveOperationArgs.DownloadedRodeoData.Rides.Count > 0)
				{
					// Local rows are matched by natural keys rather than by ID, because the
					// downloaded IDs are compared only against other downloaded rows, never
					// against local ones.
					var competitions = UnitOfWork.Competitions.AsNoTrackingIf(saveOperationArgs.PreviewOnly).Where(x => x.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId).ToList();
					if (competitions.Count > 0)
					{
						var competitionIds = competitions.Select(x => x.CompetitionId).ToList();
						var competitionEvents = UnitOfWork.CompetitionEvents.AsNoTrackingIf(saveOperationArgs.PreviewOnly).Where(x => competitionIds.Contains(x.CompetitionId)).ToList();
						var rodeoStock = UnitOfWork.RodeoStock.AsNoTrackingIf(saveOperationArgs.PreviewOnly).Where(x => x.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId).ToList();
						var stockIds = rodeoStock.Select(x => x.StockId).ToList();
						var stock = UnitOfWork.Stock.AsNoTrackingIf(saveOperationArgs.PreviewOnly).Where(x => stockIds.Contains(x.StockId)).ToList();
						var rideResults = UnitOfWork.Rides.AsNoTrackingIf(saveOperationArgs.PreviewOnly).Where(x => x.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId).ToList();
						// Event entries are loaded with AsNoTrackingIf(true) even outside preview,
						// since only their EventEntryId is read.
						var eventEntries = UnitOfWork.EventEntries.AsNoTrackingIf(true).Where(x => x.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId).ToList();

						var addRideResults = new System.Collections.Generic.List<Jalranor.SecretarySystem.Data.Local.Entity.RideResult>();
						var findExistingRideResultIDs = new System.Collections.Generic.List<int>();
						var actualUpdatedRideResultIDs = new System.Collections.Generic.List<int>();
						// Contractors are loaded without a rodeo filter, because stock is matched
						// to its contractor through LegacyContractorId.
						var contractors = UnitOfWork.StockContractors.AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();
						// An empty list here keeps the FirstOrDefault call below from failing on
						// null. With no downloaded competition events, every ride then gets a
						// "Competition Event ID ... not found" warning.
						if (saveOperationArgs.DownloadedRodeoData.CompetitionEvents == null) saveOperationArgs.DownloadedRodeoData.CompetitionEvents = new System.Collections.Generic.List<Jalranor.ScoreService.Entity.CompetitionEvent>();

						// Keyed by downloaded RideResultId. Dictionary.Add throws on a duplicate
						// key, so two downloaded rides with the same ID end the save through the
						// catch block below.
						System.Collections.Generic.Dictionary<int, Jalranor.SecretarySystem.Data.Local.Entity.RideResult> rideResultIds = new System.Collections.Generic.Dictionary<int, Jalranor.SecretarySystem.Data.Local.Entity.RideResult>();
						foreach (var downloadedRideResult in saveOperationArgs.DownloadedRodeoData.Rides)
						{
							rideResultIds.Add(downloadedRideResult.RideResultId, new Jalranor.SecretarySystem.Data.Local.Entity.RideResult());
							// A ride is processed only when its downloaded member has a mapping
							// whose local MemberId is positive. Otherwise it is skipped with a
							// warning and can claim no local record.
							if (saveOperationArgs.SSToLocalContestantMapping.ContainsKey(downloadedRideResult.MemberId) && saveOperationArgs.SSToLocalContestantMapping[downloadedRideResult.MemberId].MemberId > 0)
							{
								var findDownloadedCompetitionEvent = saveOperationArgs.DownloadedRodeoData.CompetitionEvents.FirstOrDefault(x => x.CompetitionEventId == downloadedRideResult.CompetitionEventId);
								if (findDownloadedCompetitionEvent != null)
								{
									var findDownloadedCompetition = saveOperationArgs.DownloadedRodeoData.Competitions.FirstOrDefault(x => x.CompetitionId == findDownloadedCompetitionEvent.CompetitionId);
									if (findDownloadedCompetition != null)
									{
										// A downloaded competition matches a local one only when
										// CompetitionType, CompetitionNumber and SequenceNumber
										// are all equal.
										var findCompetition = competitions.FirstOrDefault(x => x.CompetitionType == findDownloadedCompetition.CompetitionType && x.CompetitionNumber == findDownloadedCompetition.CompetitionNumber && x.SequenceNumber == findDownloadedCompetition.SequenceNumber);
										if (findCompetition != null)
										{
											// The local competition event must match on
											// competition, event, go type, go number and section
											// number.
											var findCompetitionEvent = competitionEvents.FirstOrDefault(x => x.CompetitionId == findCompetition.CompetitionId && x.EventId == findDownloadedCompetitionEvent.EventId && x.GoType == findDownloadedCompetitionEvent.GoType && x.GoNumber == findDownloadedCompetitionEvent.GoNumber && x.SectionNumber == findDownloadedCompetitionEvent.SectionNumber);
											if (findCompetitionEvent != null)
											{
												var findStock = (Jalranor.SecretarySystem.Data.Local.Entity.Stock)null;
												// A StockId of 0 or less means no stock lookup. Any
												// failure along the stock chain only logs a warning,
												// and the ride is still saved with a null StockId.
												if (downloadedRideResult.StockId > 0)
												{
													var findDownloadedStock = saveOperationArgs.DownloadedRodeoData.Stock.FirstOrDefault(x => x.StockId == downloadedRideResult.StockId);
													if (findDownloadedStock != null)
													{
														var findDownloadedContractor = saveOperationArgs.DownloadedRodeoData.Contractors.FirstOrDefault(x => x.ContractorId == findDownloadedStock.ContractorId);
														if (findDownloadedContractor != null)
														{
															// Downloaded contractor to local contractor goes
															// through the legacy contractor ID.
															var findContractor = contractors.FirstOrDefault(x => x.LegacyContractorId == findDownloadedContractor.LegacyContractorID);
															if (findContractor != null)
															{
																// Stock must match on contractor, animal type and on
																// brand and name, trimmed and compared
																// case-insensitively. For example, " RX5 " with name
																// "bucky" matches local "rx5" with name "Bucky".
																findStock = stock.FirstOrDefault(x => x.ContractorId == findContractor.ContractorId && x.AnimalTypeId == findDownloadedStock.AnimalTypeId && x.Brand.SafeTrim().Equals(findDownloadedStock.Brand.SafeTrim(), StringComparison.InvariantCultureIgnoreCase) && x.Name.SafeTrim().Equals(findDownloadedStock.Name.SafeTrim(), StringComparison.InvariantCultureIgnoreCase));
																if (findStock == null)
																{
																	Response = AddWarningToResponseAndLog(Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID, TaskType.Import, LogLevel.Trace, $"Stock ID {findDownloadedStock.StockId} from contractor #{findDownloadedContractor.LegacyContractorID} {findDownloadedContractor.Name.SafeTrim()}: {findDownloadedStock.Brand.SafeTrim()} {findDownloadedStock.Name.SafeTrim()} for event {findCompetitionEvent.EventId} not found in local database to add to Ride Result record");
																}
															}
															else
															{
																Response = AddWarningToResponseAndLog(Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID, TaskType.Import, LogLevel.Trace, $"Stock Contractor #{findDownloadedContractor.LegacyContractorID} {findDownloadedContractor.Name.SafeTrim()} not found in local database to add to Ride Result record");
															}
														}
														else
														{
															Response = AddWarningToResponseAndLog(Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID, TaskType.Import, LogLevel.Trace, $"Stock Contractor ID {findDownloadedStock.ContractorId.GetValueOrDefault()} for Stock Id {findDownloadedStock.StockId}: {findDownloadedStock.Brand.SafeTrim()} {findDownloadedStock.Name.SafeTrim()} not found in local database to add to Ride Result record");
														}
													} else
													{
														Response = AddWarningToResponseAndLog(Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID, TaskType.Import, LogLevel.Trace, $"Stock ID {downloadedRideResult.StockId} not found in download data to add to Ride Result record");
													}
												}
												// If the contestant has no local entry for this
												// event, a blank EventEntry stands in, so the ride
												// takes that blank entry's EventEntryId.
												var findEventEntry = eventEntries.FirstOrDefault(x => x.CompetitionEventId == findCompetitionEvent.CompetitionEventId && x.MemberId == saveOperationArgs.SSToLocalContestantMapping[downloadedRideResult.MemberId].MemberId) ?? new Jalranor.SecretarySystem.Data.Local.Entity.EventEntry();
												// Skipping IDs already in findExistingRideResultIDs
												// lets one contestant hold several rides in the same
												// event. For example, with local rides 10 and 11 for
												// member 5 in event 7, the first downloaded ride
												// claims 10, the second claims 11, and a third
												// becomes a new record.
												var findRideResult = rideResults.FirstOrDefault(x => x.CompetitionEventId == findCompetitionEvent.CompetitionEventId && x.MemberId == saveOperationArgs.SSToLocalContestantMapping[downloadedRideResult.MemberId].MemberId && !findExistingRideResultIDs.Contains(x.RideResultId)) ?? new Jalranor.SecretarySystem.Data.Local.Entity.RideResult();
												// The change check covers every copied field, so
												// only real differences count as updates. A blank
												// new record also goes through this branch to be
												// filled, and its RideResultId of 0 keeps it out of
												// the updated count.
												if (findRideResult.CompetitionEventId != findCompetitionEvent.CompetitionEventId
													|| findRideResult.EventEntryId != findEventEntry.EventEntryId
													|| findRideResult.MemberId != saveOperationArgs.SSToLocalContestantMapping[downloadedRideResult.MemberId].MemberId
													|| findRideResult.RodeoId != saveOperationArgs.ExistingRodeo.RodeoId
													|| findRideResult.StockId != (findStock == null ? (int?)null : findStock.StockId)
													|| findRideResult.CompetitionPosition != downloadedRideResult.CompetitionPosition
													|| findRideResult.GoPosition != downloadedRideResult.GoPosition
													|| findRideResult.CompetitionPosition != downloadedRideResult.CompetitionPosition
													|| findRideResult.RideTimestamp != downloadedRideResult.RideTimestamp
													|| findRideResult.RideCodeId != downloadedRideResult.RideCodeId
													|| findRideResult.RerideCodeId != downloadedRideResult.RerideCodeId
													|| findRideResult.LeftRide != downloadedRideResult.LeftRide
													|| findRideResult.RightRide != downloadedRideResult.RightRide
													|| findRideResult.LeftStock != downloadedRideResult.LeftStock
													|| findRideResult.RightStock != downloadedRideResult.RightStock
													|| findRideResult.TotalScore != downloadedRideResult.TotalScore
													|| findRideResult.RideElapseTime != downloadedRideResult.RideElapseTime
													|| findRideResult.BarrierPenalty != downloadedRideResult.BarrierPenalty
													|| findRideResult.JerkDownPenalty != downloadedRideResult.JerkDownPenalty
													|| findRideResult.FieldPenalty != downloadedRideResult.FieldPenalty
													|| findRideResult.BarrelPenaltyCount != downloadedRideResult.BarrelPenaltyCount
													|| findRideResult.TotalTime != downloadedRideResult.TotalTime
													|| findRideResult.RideComments != downloadedRideResult.RideComments)
												{
													// Existing records are changed in place, with no
													// separate update call. In a non-preview run, these
													// changes reach the database through the
													// SaveChangesAsync call below.
													findRideResult.CompetitionEventId = findCompetitionEvent.CompetitionEventId;
													findRideResult.EventEntryId = findEventEntry.EventEntryId;
													findRideResult.MemberId = saveOperationArgs.SSToLocalContestantMapping[downloadedRideResult.MemberId].MemberId;
													findRideResult.RodeoId = saveOperationArgs.ExistingRodeo.RodeoId;
													findRideResult.StockId = findStock == null ? (int?)null : findStock.StockId;
													findRideResult.CompetitionPosition = downloadedRideResult.CompetitionPosition;
													findRideResult.GoPosition = downloadedRideResult.GoPosition;
													findRideResult.CompetitionPosition = downloadedRideResult.CompetitionPosition;
													findRideResult.RideTimestamp = downloadedRideResult.RideTimestamp;
													findRideResult.RideCodeId = downloadedRideResult.RideCodeId;
													findRideResult.RerideCodeId = downloadedRideResult.RerideCodeId;
													findRideResult.LeftRide = downloadedRideResult.LeftRide;
													findRideResult.RightRide = downloadedRideResult.RightRide;
													findRideResult.LeftStock = downloadedRideResult.LeftStock;
													findRideResult.RightStock = downloadedRideResult.RightStock;
													findRideResult.TotalScore = downloadedRideResult.TotalScore;
													findRideResult.RideElapseTime = downloadedRideResult.RideElapseTime;
													findRideResult.BarrierPenalty = downloadedRideResult.BarrierPenalty;
													findRideResult.JerkDownPenalty = downloadedRideResult.JerkDownPenalty;
													findRideResult.FieldPenalty = downloadedRideResult.FieldPenalty;
													findRideResult.BarrelPenaltyCount = downloadedRideResult.BarrelPenaltyCount;
													findRideResult.TotalTime = downloadedRideResult.TotalTime;
													findRideResult.RideComments = downloadedRideResult.RideComments;

													// The Contains check stops a record from being
													// counted as updated twice.
													if (findRideResult.RideResultId > 0 && !actualUpdatedRideResultIDs.Contains(findRideResult.RideResultId))
													{
														actualUpdatedRideResultIDs.Add(findRideResult.RideResultId);
													}
												}

												// Every existing record that is matched, changed or
												// not, is marked as claimed, which protects it from
												// removal below. Records with ID 0 are queued for
												// insertion.
												if (findRideResult.RideResultId == 0)
												{
													addRideResults.Add(findRideResult);
												} else
												{
													findExistingRideResultIDs.Add(findRideResult.RideResultId);
												}
												// Replaces the blank placeholder added above with
												// the local entity this downloaded ride resolved to.
												rideResultIds[downloadedRideResult.RideResultId] = findRideResult;
											} else
											{
												Response = AddWarningToResponseAndLog(Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID, TaskType.Import, LogLevel.Trace, $"CompetitionEvent ID {downloadedRideResult.CompetitionEventId} for {findCompetition.CompetitionType.GetDescription()} {findCompetition.SequenceNumber} Contestant ID {downloadedRideResult.MemberId}: {saveOperationArgs.SSToLocalContestantMapping[downloadedRideResult.MemberId].MemberNumber} {saveOperationArgs.SSToLocalContestantMapping[downloadedRideResult.MemberId].FirstName.SafeTrim()} {saveOperationArgs.SSToLocalContestantMapping[downloadedRideResult.MemberId].LastName.SafeTrim()} not found in local database to add to Ride Result record");
											}
										} else
										{
											Response = AddWarningToResponseAndLog(Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID, TaskType.Import, LogLevel.Trace, $"Competition ID {findDownloadedCompetition.CompetitionId} for {findDownloadedCompetition.CompetitionType.GetDescription()} {findDownloadedCompetition.SequenceNumber} not found in local database to add to Ride Result record");
										}
									} else
									{
										Response = AddWarningToResponseAndLog(Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID, TaskType.Import, LogLevel.Trace, $"Competition ID {findDownloadedCompetitionEvent.CompetitionId} not found in download data to add to Ride Result record");
									}
								} else
								{
									Response = AddWarningToResponseAndLog(Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID, TaskType.Import, LogLevel.Trace, $"Competition Event ID {downloadedRideResult.CompetitionEventId} not found in download data to add to Ride Result record");
								}
							} else
							{
								Response = AddWarningToResponseAndLog(Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID, TaskType.Import, LogLevel.Trace, $"Contestant ID {downloadedRideResult.MemberId} for Go Position {downloadedRideResult.GoPosition} competition position {downloadedRideResult.CompetitionPosition} not found in download data to add to Ride Result record");
							}
						}

						// Every local ride not claimed in the loop is deleted, including one whose
						// downloaded counterpart failed a lookup. For example, 6 local rides with
						// 4 claimed gives 2 removals.
						var removeRideResults = rideResults.Where(x => !findExistingRideResultIDs.Contains(x.RideResultId)).ToList();

						// In preview nothing is added, removed or saved, but the counts below are
						// still computed from the same lists.
						if (!saveOperationArgs.PreviewOnly)
						{
							if (addRideResults != null && addRideResults.Count > 0) UnitOfWork.Rides.AddRange(addRideResults);
							if (removeRideResults != null && removeRideResults.Count > 0) UnitOfWork.Rides.RemoveRange(removeRideResults);
							await UnitOfWork.SaveChangesAsync();
						}
						saveOperationArgs.PartialDownloadInfo.DownloadSummary.Rides.PreviewOnly = saveOperationArgs.PreviewOnly;
						// New counts the queued inserts, and Updated counts existing records whose
						// fields actually differed.
						saveOperationArgs.PartialDownloadInfo.DownloadSummary.Rides.New = addRideResults != null ? addRideResults.Count() : 0;
						saveOperationArgs.PartialDownloadInfo.DownloadSummary.Rides.Updated = actualUpdatedRideResultIDs != null ? actualUpdatedRideResultIDs.Count() : 0;
						saveOperationArgs.PartialDownloadInfo.DownloadSummary.Rides.Deleted = removeRideResults != null ? removeRideResults.Count() : 0;
						// Unchanged is the number of claimed existing records that were not
						// updated. For example, 5 claimed with 2 updated gives 3 unchanged.
						saveOperationArgs.PartialDownloadInfo.DownloadSummary.Rides.Unchanged = findExistingRideResultIDs.Count(x => !actualUpdatedRideResultIDs.Contains(x));

					} else
					{
						// With no local competitions, no ride can be matched. Returning early here
						// also keeps every existing local ride from being deleted.
						Response = AddWarningToResponseAndLog(Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID, TaskType.Import, LogLevel.Trace, $"No Competitions found in local database so cannot save Ride Result records");
					}
				}
			} catch (Exception ex)
			{
				// Any exception, including a duplicate downloaded ride ID, is recorded as an error
				// on Response, and Response is still returned below.
				CreateError(ex, saveOperationArgs.ExistingRodeo.RodeoId, "Error in Save Ride Results:");
			}

			return Response;
		}

	}

}
