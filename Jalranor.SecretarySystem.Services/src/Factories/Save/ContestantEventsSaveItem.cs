/*
 * Merges the contestants and contestant events from a downloaded rodeo into the local database and
 * records a preview of each change. Save first matches each downloaded contestant to a local
 * member, or builds a new one, and stores the result in SSToLocalContestantMapping, which is keyed
 * by the downloaded MemberId. It then compares the downloaded contestant events with the rodeo's
 * local ones on the pair of MemberId and EventId, and sorts them into added, deleted and matched
 * rows. When PreviewOnly is set, the work fills only PartialDownloadInfo and its counts and writes
 * nothing. Otherwise new members are committed first, so that their generated MemberIds can be
 * used for the contestant event rows, which are committed after that.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalranor.Common.Data.Contracts;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Util;
using Jalranor.Common.Util.ExtensionMethods;
using Jalranor.Common.Util.IO;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using DB = Jalranor.SecretarySystem.Data.Local.Entity;
using SS = Jalranor.ScoreService.Entity;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Services.Factories.Save
{
	/// <summary>
	/// Save step for contestants and their events. Other steps can read the
	/// SSToLocalContestantMapping it fills in on the shared RodeoSaveOperationArgs.
	/// </summary>
	public class ContestantEventsSaveItem : SaveItemBase, ISaveItem
	{
		/// <summary>
		/// The unit of work goes to SaveItemBase, which exposes it as UnitOfWork for every query
		/// and save in this class.
		/// </summary>
		public ContestantEventsSaveItem(ISecretarySystemUnitOfWork unitOfWork)
			: base(unitOfWork)
		{
		}

		public string Description
		{
			get
			{
				return "Contestant Events";
			}
		}

		public int Order
		{
			get
			{
				return 15;
			}
		}

		#region Save
		/// <summary>
		/// Results and errors are collected in the inherited Response rather than thrown. Any
		/// exception inside the try is handed to CreateError, and the method still returns
		/// Response.
		/// </summary>
		public async Task<ServiceResponse> Save(
			RodeoSaveOperationArgs saveOperationArgs,
			CancellationToken token)
		{
			try
			{
				// Cancellation is checked once, before anything is loaded. A token cancelled later
				// does not stop the queries or the saves.
				if (token.IsCancellationRequested)
				{
					return this.Response;
				}

				// When the request asks for contestant downloads, a per-contestant preview entry
				// is also built for PartialDownloadInfo.
				var doContestantPartial = saveOperationArgs.RequestData.DownloadTypes.Contains(DownloadType.Contestants);
				List<DB.CardType> dbCardTypes = UnitOfWork.CardTypes.AsNoTracking().ToList();

				// Save contestants first
				List<DB.Member> newContestants = new List<DB.Member>();

				// These lists hold IDs without repeats. They feed the Updated and Unchanged counts
				// in the download summary.
				var actualMemberIDsUpdated = new List<int>();
				var actualContestantEventIdsUpdated = new List<int>();
				var actualMemberIDsFound = new List<int>();
				var findExistingContestantEventIDs = new List<int>();

				// Only rows for this rodeo are loaded. In a real save they are tracked, because
				// the in-place contestant number edits and the RemoveRange further down rely on
				// that.
				var existingContestantEvents = EntityQueryHelper.AsNoTrackingIf(UnitOfWork.ContestantEvents
					.Where(x => x.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId), saveOperationArgs.PreviewOnly)
					.ToList();

				var contestantEventMemberIDs = existingContestantEvents
					.Select(x => x.MemberId)
					.ToList();

				// Only positive MemberIds are kept, so download rows with no MemberId cannot match
				// a local ScoreServiceId of 0.
				var scoreServeIDs = saveOperationArgs.DownloadedRodeoData != null && saveOperationArgs.DownloadedRodeoData.Contestants != null
					? saveOperationArgs.DownloadedRodeoData.Contestants
					.Where(x => x.MemberId > 0)
					.Select(x => x.MemberId)
					.ToList() : new List<int>();
				var memberNumbers = saveOperationArgs.DownloadedRodeoData != null && saveOperationArgs.DownloadedRodeoData.Contestants != null
					? saveOperationArgs.DownloadedRodeoData.Contestants
					.Select(x => x.MemberNumber)
					.ToList() : new List<int>();

				// One query loads every local member that could match by any key: it is already in
				// this rodeo, or it has a matching ScoreServiceId or MemberNumber. All the
				// matching below searches only this in-memory list.
				var existingContestants = EntityQueryHelper
					.AsNoTrackingIf(UnitOfWork.Members
					.Include(x => x.CardType)
					.Include(x => x.Address)
					.Include(x => x.HometownAddress)
					.Where(x => contestantEventMemberIDs.Contains(x.MemberId) 
						|| scoreServeIDs.Contains(x.ScoreServiceId) || memberNumbers.Contains(x.MemberNumber)), saveOperationArgs.PreviewOnly)
					.ToList();

				// With a missing or empty download list, no members are added and the mapping
				// receives no entries from this call.
				if (saveOperationArgs.DownloadedRodeoData != null && saveOperationArgs.DownloadedRodeoData.Contestants != null && saveOperationArgs.DownloadedRodeoData.Contestants.Count > 0)
				{
					foreach (var contestant in saveOperationArgs.DownloadedRodeoData.Contestants)
					{
						// Matching tries ZensavanPersonId first. Next it tries ScoreServiceId when the
						// download has a MemberId; otherwise it uses MemberNumber together with
						// CardTypeId.
						DB.Member m = contestant.ZensavanPersonId > 0 ? existingContestants.FirstOrDefault(x => x.ZensavanPersonId == contestant.ZensavanPersonId) : null;

						if (m == null)
						{
							m = contestant.MemberId > 0 ? existingContestants.FirstOrDefault(x => x.ScoreServiceId == contestant.MemberId) :
								existingContestants.FirstOrDefault(x => x.MemberNumber == contestant.MemberNumber && x.CardTypeId == contestant.CardTypeId);
						}

						DB.Member localContestant = m;
						// With no direct match, a JALRANOR member can match a local PRO rodeo
						// member with the same number, and the reverse also holds. This way one
						// competitor does not get two local rows.
						if (localContestant == null && contestant.CardTypeId == CardTypeIds.JALRANOR_Member)
						{
							localContestant = existingContestants.FirstOrDefault(x => x.MemberNumber == contestant.MemberNumber && x.CardTypeId == CardTypeIds.PRO_Rodeo_Member);
						}
						else if (localContestant == null && contestant.CardTypeId == CardTypeIds.PRO_Rodeo_Member)
						{
							localContestant = existingContestants.FirstOrDefault(x => x.MemberNumber == contestant.MemberNumber && x.CardTypeId == CardTypeIds.JALRANOR_Member);
						}

						// Contestants with ZensavanPersonId 0 are skipped here, so they never enter
						// SSToLocalContestantMapping. Their contestant events are then logged as
						// missing from the mapping and are not linked.
						if (contestant.ZensavanPersonId != 0) // Only update contestants that are in ZENSAVAN
						{
							if (localContestant == null)
							{
								// The new member keeps MemberId 0 until it is saved, and that zero
								// is what marks it as new further down. The download's MemberId is
								// stored as ScoreServiceId so a later download can match it
								// directly.
								var newContestant = new DB.Member
								{
									MemberId = 0,
									CardTypeId = contestant.CardTypeId,
									CardLevelId = contestant.CardLevelId,
									MemberNumber = contestant.MemberNumber,
									Active = true,
									CircuitId = contestant.CircuitId,
									FirstName = contestant.FirstName.SafeTrim(),
									MiddleName = contestant.MiddleName.SafeTrim(),
									LastName = contestant.LastName.SafeTrim(),
									Nickname = contestant.Nickname.SafeTrim(),
									PublishName = contestant.PublishName.SafeTrim(),
									OrganizationId = contestant.OrganizationId,
									ZensavanPersonId = contestant.ZensavanPersonId,
									ScoreServiceId = contestant.MemberId,
									Address = contestant.Address != null ? new DB.Address
									{
										AddressLine1 = contestant.Address.AddressLine1.SafeTrim(),
										AddressLine2 = contestant.Address.AddressLine2.SafeTrim(),
										AddressLine3 = contestant.Address.AddressLine3.SafeTrim(),
										AddressLine4 = contestant.Address.AddressLine4.SafeTrim(),
										City = contestant.Address.City,
										StateId = contestant.Address.StateId,
										CountryId = contestant.Address.CountryId,
										County = contestant.Address.County.SafeTrim(),
										PostalCode = contestant.Address.PostalCode.SafeTrim()
									} : null,
									HometownAddress = contestant.HometownAddress != null ? new DB.Address
									{
										AddressLine1 = contestant.HometownAddress.AddressLine1.SafeTrim(),
										AddressLine2 = contestant.HometownAddress.AddressLine2.SafeTrim(),
										AddressLine3 = contestant.HometownAddress.AddressLine3.SafeTrim(),
										AddressLine4 = contestant.HometownAddress.AddressLine4.SafeTrim(),
										City = contestant.HometownAddress.City,
										StateId = contestant.HometownAddress.StateId,
										CountryId = contestant.HometownAddress.CountryId,
										County = contestant.HometownAddress.County.SafeTrim(),
										PostalCode = contestant.HometownAddress.PostalCode.SafeTrim()
									} : null
								};

								localContestant = newContestant;
							}

							// Only members that are already stored are counted as found, and each
							// one only once even if several downloaded rows resolve to it.
							if (localContestant != null && localContestant.MemberId > 0)
							{
								if (!actualMemberIDsFound.Contains(localContestant.MemberId))
								{
									actualMemberIDsFound.Add(localContestant.MemberId);
								}
							}
							// After the creation step above, localContestant is never null here. A
							// zero MemberId therefore always means a member that is still unsaved.
							if (localContestant.MemberId == 0)
							{
								newContestants.Add(localContestant);
							}

							// When two downloaded contestants share a MemberId, the first one
							// keeps the mapping entry and later ones are not mapped.
							if (!saveOperationArgs.SSToLocalContestantMapping.ContainsKey(contestant.MemberId))
							{
								saveOperationArgs.SSToLocalContestantMapping.Add(contestant.MemberId, localContestant);
							}

							if (doContestantPartial)
							{
								// The entry refers to the same member object as the mapping. In a
								// real save it therefore shows the generated MemberId once the
								// first save has run.
								var partialContestantEntry = new PartialDownloadContestantEntryModel
								{
									ContestantMatch = new DownloadToLocalMatchModel<SS.Member, DB.Member>
									{
										DownloadedEntry = contestant,
										LocalEntry = localContestant,
										IsNew = localContestant != null && localContestant.MemberId == 0,
										IsUpdated = false,
										UpdateDescription = string.Empty,
										DownloadedEntryDescription = PartialDescription.GetPartialDescription(contestant),
										LocalEntryDescription = PartialDescription.GetPartialDescription(localContestant)
									},
									ContestantEventMatches = new List<DownloadToLocalMatchModel<SS.ContestantEvent, DB.ContestantEvent>>(),
									EventEntryMatches = new List<DownloadToLocalMatchModel<SS.EventEntry, DB.EventEntry>>(),
									RideMatches = new List<DownloadToLocalMatchModel<SS.RideResult, DB.RideResult>>()
								};

								partialContestantEntry.EventEntryMatches = new List<DownloadToLocalMatchModel<SS.EventEntry, DB.EventEntry>>();
								partialContestantEntry.RideMatches = new List<DownloadToLocalMatchModel<SS.RideResult, DB.RideResult>>();


								// The downloaded event entries and rides for this contestant are
								// listed with no local counterpart. Only their downloaded side and
								// description are filled in.
								if (saveOperationArgs.DownloadedRodeoData.EventEntries != null && saveOperationArgs.DownloadedRodeoData.EventEntries.Count > 0)
								{
									var memberEventEntries = saveOperationArgs.DownloadedRodeoData.EventEntries.Where(x => x.MemberId == contestant.MemberId).ToList();

									if (memberEventEntries != null && memberEventEntries.Count > 0)
									{
										foreach (var eventEntry in memberEventEntries)
										{
											// If no competition event has that ID, ce is null. The
											// description is then built without it, and the
											// entry's CompetitionEvent stays as downloaded.
											var ce = saveOperationArgs.DownloadedRodeoData.CompetitionEvents.FirstOrDefault(x => x.CompetitionEventId == eventEntry.CompetitionEventId);
											// Only an empty CompetitionEvent is filled in, so the
											// shared download data is changed in place for later
											// readers.
											if (eventEntry.CompetitionEvent == null)
											{
												eventEntry.CompetitionEvent = ce;
											}
											partialContestantEntry.EventEntryMatches.Add(new DownloadToLocalMatchModel<SS.EventEntry, DB.EventEntry>
											{
												DownloadedEntry = eventEntry,
												DownloadedEntryDescription = PartialDescription.GetPartialDescription(eventEntry, ce, null, null, contestant)
											});
										}
									}
								}

								if (saveOperationArgs.DownloadedRodeoData.Rides != null && saveOperationArgs.DownloadedRodeoData.Rides.Count > 0)
								{
									var memberRides = saveOperationArgs.DownloadedRodeoData.Rides.Where(x => x.MemberId == contestant.MemberId).ToList();

									if (memberRides != null && memberRides.Count > 0)
									{
										foreach (var ride in memberRides)
										{
											var ce = saveOperationArgs.DownloadedRodeoData.CompetitionEvents.FirstOrDefault(x => x.CompetitionEventId == ride.CompetitionEventId);
											partialContestantEntry.RideMatches.Add(new DownloadToLocalMatchModel<SS.RideResult, DB.RideResult>
											{
												DownloadedEntry = ride,
												DownloadedEntryDescription = PartialDescription.GetPartialDescription(ride, ce, null, null, contestant)
											});
										}
									}
								}

								saveOperationArgs.PartialDownloadInfo.RodeoContestantsPartial.ContestantEntries.Add(partialContestantEntry);
							}
						}
					}
				}

				// Contestants are never deleted in this step, so Deleted is always 0. Unchanged
				// counts the found IDs that are not in the updated list. For example, found {5, 8,
				// 9} and updated {8} give 2.
				saveOperationArgs.PartialDownloadInfo.DownloadSummary.Contestants.PreviewOnly = saveOperationArgs.PreviewOnly;
				saveOperationArgs.PartialDownloadInfo.DownloadSummary.Contestants.Updated = actualMemberIDsUpdated.Count;
				saveOperationArgs.PartialDownloadInfo.DownloadSummary.Contestants.New = newContestants != null ? newContestants.Count : 0;
				saveOperationArgs.PartialDownloadInfo.DownloadSummary.Contestants.Deleted = 0;
				saveOperationArgs.PartialDownloadInfo.DownloadSummary.Contestants.Unchanged = actualMemberIDsFound.Count(x => !actualMemberIDsUpdated.Contains(x));

				// Existing members are not changed in this step. Only the new ones are added, and
				// one SaveChangesAsync commits them before the event diff needs their IDs.
				if (!saveOperationArgs.PreviewOnly)
				{
					if (newContestants != null && newContestants.Count > 0)
					{
						UnitOfWork.Members.AddRange(newContestants);
					}
					await UnitOfWork.SaveChangesAsync();
				}

				// In a real save, newly added members have received their MemberId from the
				// SaveChangesAsync above. In a preview nothing is saved, so new members still have
				// MemberId 0 here and are looked up again by MemberNumber and CardTypeId. If that
				// lookup fails, the mapping entry keeps the unsaved member.
				var missedEvents = saveOperationArgs.SSToLocalContestantMapping.Where(x => x.Value.MemberId == 0).ToList();
				if (missedEvents != null && missedEvents.Count > 0)
				{
					foreach (var entry in missedEvents)
					{
						// The first downloaded contestant with the mapping key supplies the
						// MemberNumber and CardTypeId used for the fallback lookup.
						var ssContestant = saveOperationArgs.DownloadedRodeoData.Contestants.FirstOrDefault(x => x.MemberId == entry.Key);
						var localContestant = EntityQueryHelper.AsNoTrackingIf(UnitOfWork.Members.Include(x => x.CardType),
							saveOperationArgs.PreviewOnly).FirstOrDefault(x =>
							x.MemberNumber == ssContestant.MemberNumber && x.CardTypeId == ssContestant.CardTypeId);
						if (localContestant == null)
						{
							LoggerService.Instance.Error(string.Format("Error in Save Contestants, Contestant {0}{1} {2} {3} not found in local DB",
								((CardTypeIds)ssContestant.CardTypeId).GetDescription(), ssContestant.MemberNumber, ssContestant.FirstName.SafeTrim(),
								ssContestant.LastName.SafeTrim()), saveOperationArgs.ExistingRodeo.RodeoId, null);
						}
						// The key already exists, so the indexer replaces the value instead of
						// adding it. Either the found row or the original unsaved member stays
						// mapped.
						saveOperationArgs.SSToLocalContestantMapping[entry.Key] = localContestant ?? entry.Value;
					}
				}

				//diffing Contestant Events
				#region Save Contestant Events

				var newContestantEvents = new List<DB.ContestantEvent>();

				// This builds the event rows the rodeo should end up with, translating each
				// downloaded MemberId into a local MemberId through the mapping.
				if (saveOperationArgs.DownloadedRodeoData.ContestantEvents != null && saveOperationArgs.DownloadedRodeoData.ContestantEvents.Count > 0)
				{
					foreach (var ce in saveOperationArgs.DownloadedRodeoData.ContestantEvents)
					{
						// If the mapping holds null, the access to
						// MemberId in the block below throws. That exception is caught at the
						// bottom of the method and reported through CreateError.
						if (!saveOperationArgs.SSToLocalContestantMapping.ContainsKey(ce.MemberId))
						{
							LoggerService.Instance.Error(string.Format("Error in Save Contestants, ContestantId {0} in Event {1} not found in mapping",
								ce.MemberId, ce.EventId.ToString()), saveOperationArgs.ExistingRodeo.RodeoId, null);
						}
						else
						{
							// In a preview, a member that is still unsaved gives these rows
							// MemberId 0. Such rows then match no existing row and are counted as
							// new.
							var dbCE = new DB.ContestantEvent
							{
								EventId = ce.EventId,
								MemberId = saveOperationArgs.SSToLocalContestantMapping[ce.MemberId].MemberId,
								ContestantNumber = ce.ContestantNumber,
								RodeoId = saveOperationArgs.ExistingRodeo.RodeoId
							};

							newContestantEvents.Add(dbCE);
						}
					}
				}

				// The diff uses the pair of MemberId and EventId as the key. Example: existing
				// (5,1),(6,1) and downloaded (5,1),(7,1) delete (6,1), add (7,1), and compare
				// (5,1) on contestant number.
				var addedContestantEvents = new List<DB.ContestantEvent>();
				var deletedContestantEvents = new List<DB.ContestantEvent>();

				foreach (var existingCE in existingContestantEvents)
				{
					if (!newContestantEvents.Any(x => x.MemberId == existingCE.MemberId && x.EventId == existingCE.EventId))
					{
						deletedContestantEvents.Add(existingCE);
						if (doContestantPartial)
						{
							// The preview entry is found through the local member's MemberId. When
							// no entry is found, for example when no downloaded contestant maps to
							// that member, the row is still deleted but it is not shown in the
							// preview.
							var partialContestantEntry = saveOperationArgs.PartialDownloadInfo.RodeoContestantsPartial.ContestantEntries
								.FirstOrDefault(x => x.ContestantMatch != null && x.ContestantMatch.LocalEntry != null && x.ContestantMatch.LocalEntry.MemberId == existingCE.MemberId);
							if (partialContestantEntry != null)
							{
								// The member can be null when it was not among the loaded
								// candidates. The description is then built without member
								// details.
								var member = existingContestants.FirstOrDefault(x => x.MemberId == existingCE.MemberId);
								//Match with contestant event
								partialContestantEntry.ContestantEventMatches.Add(new DownloadToLocalMatchModel<SS.ContestantEvent, DB.ContestantEvent>
								{
									DownloadedEntry = null,
									DownloadedEntryDescription = PartialDescription.NotInDownloadString,
									LocalEntry = existingCE,
									LocalEntryDescription = PartialDescription.GetPartialDescription(existingCE, member),
									IsDeleted = true
								});
							}
						}
					}
				}
				// A downloaded row with no existing row of the same pair is added as a new entity.
				// It carries the rodeo ID that was set when it was built.
				foreach (var newCE in newContestantEvents)
				{
					if (!existingContestantEvents.Any(x => x.MemberId == newCE.MemberId && x.EventId == newCE.EventId))
					{
						addedContestantEvents.Add(newCE);
						if (doContestantPartial)
						{
							var partialContestantEntry = saveOperationArgs.PartialDownloadInfo.RodeoContestantsPartial.ContestantEntries
								.FirstOrDefault(x => x.ContestantMatch != null && x.ContestantMatch.LocalEntry != null && x.ContestantMatch.LocalEntry.MemberId == newCE.MemberId);
							if (partialContestantEntry != null)
							{
								var member = existingContestants.FirstOrDefault(x => x.MemberId == newCE.MemberId);
								//Match with contestant event
								partialContestantEntry.ContestantEventMatches.Add(new DownloadToLocalMatchModel<SS.ContestantEvent, DB.ContestantEvent>
								{
									DownloadedEntry = new SS.ContestantEvent
									{
										ContestantNumber = newCE.ContestantNumber,
										EventId = newCE.EventId.GetValueOrDefault(),
										MemberId = newCE.MemberId
									},
									DownloadedEntryDescription = PartialDescription.GetPartialDescription(newCE, member),
									LocalEntry = null,
									LocalEntryDescription = PartialDescription.NotInLocalDatabaseString,
									IsNew = true
								});
							}
						}
					}
				}
				// Matched pairs are only compared on ContestantNumber, and a difference changes
				// the existing row in place. No update call is made: in a real save the tracked
				// entity is written by the SaveChangesAsync further down.
				foreach (var newCE in newContestantEvents)
				{
					var existingCE = existingContestantEvents.FirstOrDefault(x => x.MemberId == newCE.MemberId && x.EventId == newCE.EventId);
					// Example: existing row 40 has number 12 and the download says 15. The row
					// becomes 15, ID 40 goes into both lists, and it counts as Updated but not as
					// Unchanged.
					if (existingCE != null && existingCE.MemberId > 0)
					{
						if (existingCE.ContestantNumber != newCE.ContestantNumber)
						{
							existingCE.ContestantNumber = newCE.ContestantNumber;

							if (existingCE.ContestantEventId > 0 && !actualContestantEventIdsUpdated.Contains(existingCE.ContestantEventId))
							{
								actualContestantEventIdsUpdated.Add(existingCE.ContestantEventId);
							}
						}

						if (existingCE.ContestantEventId > 0 && !findExistingContestantEventIDs.Contains(existingCE.ContestantEventId))
						{
							findExistingContestantEventIDs.Add(existingCE.ContestantEventId);
						}

						// Matched rows appear in the preview whether they changed or not.
						// IsUpdated and UpdateDescription come from the updated-ID list.
						if (doContestantPartial)
						{
							var partialContestantEntry = saveOperationArgs.PartialDownloadInfo.RodeoContestantsPartial.ContestantEntries
								.FirstOrDefault(x => x.ContestantMatch != null && x.ContestantMatch.LocalEntry != null && x.ContestantMatch.LocalEntry.MemberId == newCE.MemberId);
							if (partialContestantEntry != null)
							{
								var member = existingContestants.FirstOrDefault(x => x.MemberId == newCE.MemberId);
								//Match with contestant event
								partialContestantEntry.ContestantEventMatches.Add(new DownloadToLocalMatchModel<SS.ContestantEvent, DB.ContestantEvent>
								{
									DownloadedEntry = new SS.ContestantEvent
									{
										ContestantNumber = newCE.ContestantNumber,
										EventId = newCE.EventId.GetValueOrDefault(),
										MemberId = newCE.MemberId
									},
									DownloadedEntryDescription = PartialDescription.GetPartialDescription(newCE, member),
									LocalEntry = existingCE,
									LocalEntryDescription = PartialDescription.GetPartialDescription(existingCE, member),
									IsUpdated = actualContestantEventIdsUpdated.Contains(existingCE.ContestantEventId),
									UpdateDescription = actualContestantEventIdsUpdated.Contains(existingCE.ContestantEventId) ? "Contestant Number" : null
								});
							}
						}
					}
				}

				// The summary counts are filled in for both previews and real saves. Unchanged
				// leaves out every ID that was updated, so Updated and Unchanged never count the
				// same row.
				saveOperationArgs.PartialDownloadInfo.DownloadSummary.ContestantEvents.PreviewOnly = saveOperationArgs.PreviewOnly;
				saveOperationArgs.PartialDownloadInfo.DownloadSummary.ContestantEvents.New = addedContestantEvents != null ? addedContestantEvents.Count : 0;
				saveOperationArgs.PartialDownloadInfo.DownloadSummary.ContestantEvents.Updated = actualContestantEventIdsUpdated != null ? actualContestantEventIdsUpdated.Count : 0;
				saveOperationArgs.PartialDownloadInfo.DownloadSummary.ContestantEvents.Deleted = deletedContestantEvents != null ? deletedContestantEvents.Count : 0;
				saveOperationArgs.PartialDownloadInfo.DownloadSummary.ContestantEvents.Unchanged = findExistingContestantEventIDs.Count(x => !actualContestantEventIdsUpdated.Contains(x));

				// Adds and deletes are committed in the same single save as the in-place
				// contestant number changes. A preview leaves all of them unsaved.
				if (!saveOperationArgs.PreviewOnly)
				{
					if (addedContestantEvents != null && addedContestantEvents.Count > 0)
					{
						UnitOfWork.ContestantEvents.AddRange(addedContestantEvents);
					}
					if (deletedContestantEvents != null && deletedContestantEvents.Count > 0)
					{
						UnitOfWork.ContestantEvents.RemoveRange(deletedContestantEvents);
					}
					await UnitOfWork.SaveChangesAsync();
				}
				#endregion
			}
			catch (Exception e)
			{
				// New members committed by the first save stay in the database even when this
				// later contestant event step fails.
				this.CreateError(e, saveOperationArgs.ExistingRodeo.RodeoId, "Error in Save Contestants and Contestant Events:");
			}

			// The same Response is returned on every path: after a cancel, after success, or after
			// an error was recorded.
			return this.Response;
		}
		#endregion
	}
}
