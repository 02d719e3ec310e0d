/*
 * Reads and writes per-rodeo payoff settings through the shared unit of work: payoff overrides
 * keyed by rodeo, event and payoff type, and three rule sets (places, percentages, masters). Each
 * rule set has a base table and a rodeo-scoped override table. The single-record lookups return
 * the rodeo's override row if one exists, otherwise an unsaved copy of the matching base row with
 * key zero. The Save methods call those lookups and use the key to choose between updating a
 * tracked row and adding a new one. The GetAll methods return either the rodeo's overrides or
 * unsaved copies of all base rows, and the write paths audit-log each record first, then pass
 * failures to HandleException and rethrow them.
 */
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Linq;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services {
	public class PayoffService : ServiceBase, IPayoffService {

		/// <summary>
		/// Loads every override row for this rodeo and event across all payoff types, giving an
		/// empty list when there are none.
		/// </summary>
		public async Task<ICollection<RulesetPayoffOverride>> GetPayoffOverrides(int rodeoId, EventIds eventId) {
			return await UnitOfWork.RulesetPayoffOverrides.Where(e => e.RodeoId == rodeoId && e.EventId == eventId).ToListAsync();
		}

		/// <summary>
		/// Returns null when no row matches. If several rows match, the first one the query returns
		/// is used, since there is no ordering.
		/// </summary>
		public async Task<RulesetPayoffOverride> GetPayoffOverride(int rodeoId, EventIds eventId, RodeoPayoffType payoffType) {
			return await UnitOfWork.RulesetPayoffOverrides.Where(e => e.RodeoId == rodeoId && e.EventId == eventId && e.RodeoPayoffType == payoffType).FirstOrDefaultAsync();
		}

		/// <summary>
		/// Audits before writing, so the entry is logged even when the save then fails.
		/// </summary>
		public async Task AddPayoffOverride(RulesetPayoffOverride rulesetPayoffOverride) {
			try {
				LoggerService.Instance.Audit("Adding payoff override", rulesetPayoffOverride, rulesetPayoffOverride.RodeoId);
				var uow = UnitOfWork;
				uow.RulesetPayoffOverrides.Add(rulesetPayoffOverride);
				await uow.SaveChangesAsync();
			} catch (Exception ex) {
				HandleException(ex);
				// throw; rethrows the same exception with its original stack trace once
				// HandleException has run.
				throw;
			}
		}

		/// <summary>
		/// Returns the number of rows SaveChangesAsync wrote. When no row has this key it logs a
		/// warning and returns 0 instead of throwing.
		/// </summary>
		public async Task<int> DeletePayoffOverride(int payoffOverrideId) {

			try {
				var uow = UnitOfWork;
				var payoffOverride = await uow.RulesetPayoffOverrides.FindAsync(payoffOverrideId);

				if (payoffOverride == null) {
					LoggerService.Instance.Log(LogLevel.Warn, $"Could not find payoffOverride to delete with id {payoffOverrideId}");
					return 0;
				}

				LoggerService.Instance.Audit($"Deleting payoff override with id {payoffOverrideId}", payoffOverride);

				uow.RulesetPayoffOverrides.Remove(payoffOverride);

				return await uow.SaveChangesAsync();
			} catch (Exception ex) {
				HandleException(ex);
				throw;
			}

		}

		/// <summary>
		/// Follows the same flow as DeletePayoffOverride for a places override row, but a missing
		/// id only logs a warning and the caller gets no count.
		/// </summary>
		public async Task DeletePayoffPlaceOverride(int id) {

			try {
				var uow = UnitOfWork;
				var record = await uow.RuleSetPayoffPlacesOverride.FindAsync(id);

				if (record == null) {
					LoggerService.Instance.Log(LogLevel.Warn, $"Could not find payoffPlacesOverride to delete with id {id}");
					return;
				}

				LoggerService.Instance.Audit($"Deleting payoff place override with id {id}", record);

				uow.RuleSetPayoffPlacesOverride.Remove(record);

				await uow.SaveChangesAsync();
			} catch (Exception ex) {
				HandleException(ex);
				throw;
			}

		}

		/// <summary>
		/// AddOrUpdate inserts the entity when no row has its primary key and updates it otherwise.
		/// The key is read after the save, so a newly inserted row reports the key the store
		/// assigned.
		/// </summary>
		public async Task<int> UpdatePayoffOverride(RulesetPayoffOverride rulesetPayoffOverride) {
			try {
				LoggerService.Instance.Audit("Updating payoff override", rulesetPayoffOverride, rulesetPayoffOverride.RodeoId);
				var uow = UnitOfWork;
				uow.RulesetPayoffOverrides.AddOrUpdate(rulesetPayoffOverride);
				await uow.SaveChangesAsync();
				return rulesetPayoffOverride.RulesetPayoffOverrideId;
			} catch (Exception ex) {
				HandleException(ex);
				throw;
			}
		}


		/// <summary>
		/// Resolves the places rule for one go range of one rodeo. It first looks for the rodeo's
		/// own override row, then for a base row with the same event, rodeo type, finals flag, go
		/// range and place count, which it copies under this rodeo's id. Failing both, it builds a
		/// copy from the passed record itself, so the result is never null. Only that last case
		/// takes rodeoTypeId from the parameter rather than from a row.
		/// </summary>
		public RuleSetPayoffPlacesOverride GetPayoffPlaces(RuleSetPayoffPlacesOverride payoffPlaces, int goCount, int rodeoId, RodeoTypeIds rodeoTypeId) {
			var uow = UnitOfWork;

			// Mutates the caller's record: a zero place count is stored back as 1, so both queries
			// look for a one-place rule and SavePayoffPlaceOverride sees the changed value.
			if (payoffPlaces.NumberPlaces == 0) {
				payoffPlaces.NumberPlaces = 1;
			}

			// Blocks on Result instead of awaiting, so this method stays synchronous and its
			// callers must not depend on it yielding. A rule is the one with the record's own go
			// range, so rules of the same place count for other gos (e.g. gos 1-999 and 2-999)
			// stay apart.
			var ruleSetPayoffPlacesOverride = uow.RuleSetPayoffPlacesOverride.
				FirstOrDefaultAsync(e => e.EventId == payoffPlaces.EventId
				&& e.RodeoTypeId == payoffPlaces.RodeoTypeId
				&& e.HasFinals == payoffPlaces.HasFinals
				&& e.LowerGo == payoffPlaces.LowerGo
				&& e.UpperGo == payoffPlaces.UpperGo
				&& e.NumberPlaces == payoffPlaces.NumberPlaces
				&& e.RodeoId == rodeoId).Result;

			//If we already have an override and not the global one return it
			if (ruleSetPayoffPlacesOverride != null) return ruleSetPayoffPlacesOverride;

			//Grab the initial records for transferring
			var ruleSetPayoffPlaces = uow.RuleSetPayoffPlaces.
				FirstOrDefaultAsync(e => e.EventId == payoffPlaces.EventId
				&& e.RodeoTypeId == payoffPlaces.RodeoTypeId
				&& e.HasFinals == payoffPlaces.HasFinals
				&& e.LowerGo == payoffPlaces.LowerGo
				&& e.UpperGo == payoffPlaces.UpperGo
				&& e.NumberPlaces == payoffPlaces.NumberPlaces).Result;

			// The copy keeps key zero and is not tracked, which SavePayoffPlaceOverride reads as a
			// row to add.
			if (ruleSetPayoffPlaces != null) {
				ruleSetPayoffPlacesOverride = new RuleSetPayoffPlacesOverride() {
					RodeoId = rodeoId,
					NumberPlaces = ruleSetPayoffPlaces.NumberPlaces,
					EventId = ruleSetPayoffPlaces.EventId,
					HasFinals = ruleSetPayoffPlaces.HasFinals,
					LowerGo = ruleSetPayoffPlaces.LowerGo,
					UpperGo = ruleSetPayoffPlaces.UpperGo,
					LowerMoney = ruleSetPayoffPlaces.LowerMoney,
					UpperMoney = ruleSetPayoffPlaces.UpperMoney,
					RodeoTypeId = ruleSetPayoffPlaces.RodeoTypeId
				};
			} else {
				ruleSetPayoffPlacesOverride = new RuleSetPayoffPlacesOverride() {
					RodeoId = rodeoId,
					NumberPlaces = payoffPlaces.NumberPlaces,
					EventId = payoffPlaces.EventId,
					HasFinals = payoffPlaces.HasFinals,
					LowerGo = payoffPlaces.LowerGo,
					UpperGo = payoffPlaces.UpperGo,
					LowerMoney = payoffPlaces.LowerMoney,
					UpperMoney = payoffPlaces.UpperMoney,
					RodeoTypeId = rodeoTypeId
				};
			}
			return ruleSetPayoffPlacesOverride;
		}

		/// <summary>
		/// Returns the rodeo's places overrides for the event and rodeo type if any exist. Only
		/// when there are none does it return a copy of each matching base row, each with key zero
		/// and none saved. Both lists are sorted by lower money, then finals flag; the rodeo type
		/// sort key is constant after the filter.
		/// </summary>
		public async Task<List<RuleSetPayoffPlacesOverride>> GetAllPayoffPlacesRecords(EventIds eventId, RodeoTypeIds rodeoTypeId, int rodeoId) {
			var uow = UnitOfWork;

			var payoffOverrides = await uow.RuleSetPayoffPlacesOverride.Where(e => e.EventId == eventId && e.RodeoTypeId == rodeoTypeId && e.RodeoId == rodeoId)
				.OrderBy(o => o.RodeoTypeId).ThenBy(o => o.LowerMoney).ThenBy(o => o.HasFinals).ToListAsync();

			// ToListAsync gives an empty list rather than null when nothing matches. That empty
			// list falls through and is reused to collect the copies.
			if (payoffOverrides != null && (payoffOverrides.Count() > 0)) {
				return payoffOverrides;
			}

			//Otherwise, grab the initial records for transferring
			var payoffPlacesRecords = await uow.RuleSetPayoffPlaces.Where(e => e.EventId == eventId && e.RodeoTypeId == rodeoTypeId)
				.OrderBy(o => o.RodeoTypeId).ThenBy(o => o.LowerMoney).ThenBy(o => o.HasFinals).ToListAsync();

			if (payoffPlacesRecords != null) {
				foreach (var ruleSetPayoffPlaces in payoffPlacesRecords) {

					var ruleSetPayoffPlacesOverride = new RuleSetPayoffPlacesOverride() {
						RodeoId = rodeoId,
						NumberPlaces = ruleSetPayoffPlaces.NumberPlaces,
						EventId = ruleSetPayoffPlaces.EventId,
						HasFinals = ruleSetPayoffPlaces.HasFinals,
						LowerGo = ruleSetPayoffPlaces.LowerGo,
						UpperGo = ruleSetPayoffPlaces.UpperGo,
						LowerMoney = ruleSetPayoffPlaces.LowerMoney,
						UpperMoney = ruleSetPayoffPlaces.UpperMoney,
						RodeoTypeId = ruleSetPayoffPlaces.RodeoTypeId
					};
					payoffOverrides.Add(ruleSetPayoffPlacesOverride);
				}
			}
			return payoffOverrides;
		}

		/// <summary>
		/// Uses the same lookup order as GetPayoffPlaces for one finishing place, but returns null
		/// instead of building a record when no base row exists. A zero place or place count is
		/// treated as 1 on the local parameters only; for example, numberPlaces 0 and actualPlace 0
		/// look up the one-place, place-1 percentage.
		/// </summary>
		public RuleSetPayoffPercentageOverride GetPayoffPercentage(EventIds eventId, RodeoTypeIds rodeoTypeId, int rodeoId, int numberPlaces, int actualPlace) {
			var uow = UnitOfWork;

			if (actualPlace == 0) {
				actualPlace = 1;
			}

			if (numberPlaces == 0) {
				numberPlaces = 1;
			}

			var ruleSetPayoffPercentagesOverride = uow.RuleSetPayoffPercentagesOverride.
				FirstOrDefaultAsync(e => e.EventId == eventId
				&& e.RodeoTypeId == rodeoTypeId
				&& e.NumberPlaces == numberPlaces
				&& e.RodeoId == rodeoId
				&& e.ActualPlace == actualPlace).Result;

			//If we already have an override and not the global one return it
			if (ruleSetPayoffPercentagesOverride != null) return ruleSetPayoffPercentagesOverride;

			//Grab the initial records for transferring
			var ruleSetPayoffPercentages = uow.RuleSetPayoffPercentages.
				FirstOrDefaultAsync(e => e.EventId == eventId
				&& e.RodeoTypeId == rodeoTypeId
				&& e.NumberPlaces == numberPlaces
				&& e.ActualPlace == actualPlace).Result;

			// The copy carries this rodeo's id and key zero, which lets
			// SavePayoffPercentageOverride tell it apart from a stored override.
			if (ruleSetPayoffPercentages != null) {
				ruleSetPayoffPercentagesOverride = new RuleSetPayoffPercentageOverride() {
					RodeoId = rodeoId,
					NumberPlaces = ruleSetPayoffPercentages.NumberPlaces,
					EventId = ruleSetPayoffPercentages.EventId,
					RodeoTypeId = ruleSetPayoffPercentages.RodeoTypeId,
					ActualPlace = ruleSetPayoffPercentages.ActualPlace,
					Percentage = ruleSetPayoffPercentages.Percentage
				};
			}

			return ruleSetPayoffPercentagesOverride;
		}

		/// <summary>
		/// Works like GetAllPayoffPlacesRecords for percentages, but neither list is sorted, so the
		/// order is whatever the store returns.
		/// </summary>
		public async Task<List<RuleSetPayoffPercentageOverride>> GetAllPayoffPercentageRecords(EventIds eventId, RodeoTypeIds rodeoTypeId, int rodeoId) {
			var uow = UnitOfWork;

			var payoffOverrides = await uow.RuleSetPayoffPercentagesOverride.Where(e => e.EventId == eventId && e.RodeoTypeId == rodeoTypeId && e.RodeoId == rodeoId).ToListAsync();

			if (payoffOverrides != null && (payoffOverrides.Count() > 0)) {
				return payoffOverrides;
			}

			//Otherwise, grab the initial records for transferring
			var payoffPercentageRecords = await uow.RuleSetPayoffPercentages.Where(e => e.EventId == eventId
				&& e.RodeoTypeId == rodeoTypeId).ToListAsync();

			if (payoffPercentageRecords != null) {
				foreach (var ruleSetPayoffPercentages in payoffPercentageRecords) {

					var ruleSetPayoffPercentagesOverride = new RuleSetPayoffPercentageOverride() {
						RodeoId = rodeoId,
						EventId = ruleSetPayoffPercentages.EventId,
						RodeoTypeId = ruleSetPayoffPercentages.RodeoTypeId,
						NumberPlaces = ruleSetPayoffPercentages.NumberPlaces,
						ActualPlace = ruleSetPayoffPercentages.ActualPlace,
						Percentage = ruleSetPayoffPercentages.Percentage
					};
					payoffOverrides.Add(ruleSetPayoffPercentagesOverride);
				}
			}
			return payoffOverrides;
		}

		/// <summary>
		/// Resolves the divider and multiplier for an event, rodeo type, finals flag and go count.
		/// It returns the rodeo's override, else a key-zero copy of the base master row, else null.
		/// The copy does not set RodeoPayoffType.
		/// </summary>
		public RuleSetPayoffMasterOverride GetPayoffMaster(EventIds eventId, RodeoTypeIds rodeoTypeId, int rodeoId, bool hasFinals, int goCount) {
			var uow = UnitOfWork;

			var ruleSetPayoffMastersOverride = uow.RuleSetPayoffMastersOverride.
				FirstOrDefaultAsync(e => e.EventId == eventId
				&& e.RodeoTypeId == rodeoTypeId
				&& e.Finals == hasFinals
				&& e.GoCount == goCount
				&& e.RodeoId == rodeoId).Result;

			//If we already have an override and not the global one return it
			if (ruleSetPayoffMastersOverride != null) return ruleSetPayoffMastersOverride;

			//Grab the initial records for transferring
			var rodeoTypePayoffMaster = uow.RodeoTypePayoffMasters.
				FirstOrDefaultAsync(e => e.EventId == eventId
				&& e.RodeoTypeId == rodeoTypeId
				&& e.Finals == hasFinals
				&& e.GoCount == goCount).Result;

			if (rodeoTypePayoffMaster != null) {
				ruleSetPayoffMastersOverride = new RuleSetPayoffMasterOverride() {
					RodeoId = rodeoId,
					EventId = rodeoTypePayoffMaster.EventId,
					RodeoTypeId = rodeoTypePayoffMaster.RodeoTypeId,
					Finals = rodeoTypePayoffMaster.Finals,
					GoCount = rodeoTypePayoffMaster.GoCount,
					PayoffDivider = rodeoTypePayoffMaster.PayoffDivider,
					PayoffMultiplier = rodeoTypePayoffMaster.PayoffMultiplier
				};
			}

			return ruleSetPayoffMastersOverride;
		}

		/// <summary>
		/// Follows the same override-or-copies pattern as the other GetAll methods, across every go
		/// count and finals flag for the event and rodeo type, unsorted.
		/// </summary>
		public async Task<List<RuleSetPayoffMasterOverride>> GetAllPayoffMasterRecords(EventIds eventId, RodeoTypeIds rodeoTypeId, int rodeoId) {
			var uow = UnitOfWork;

			var payoffOverrides = await uow.RuleSetPayoffMastersOverride.Where(e => e.EventId == eventId && e.RodeoTypeId == rodeoTypeId && e.RodeoId == rodeoId).ToListAsync();

			if (payoffOverrides != null && (payoffOverrides.Count() > 0)) {
				return payoffOverrides;
			}

			//Otherwise, grab the initial records for transferring
			var rodeoTypePayoffMasters = await uow.RodeoTypePayoffMasters.Where(e => e.EventId == eventId
				&& e.RodeoTypeId == rodeoTypeId).ToListAsync();

			if (rodeoTypePayoffMasters != null) {
				foreach (var rodeoTypePayoffMaster in rodeoTypePayoffMasters) {

					var ruleSetPayoffMastersOverride = new RuleSetPayoffMasterOverride() {
						RodeoId = rodeoId,
						EventId = rodeoTypePayoffMaster.EventId,
						RodeoTypeId = rodeoTypePayoffMaster.RodeoTypeId,
						Finals = rodeoTypePayoffMaster.Finals,
						GoCount = rodeoTypePayoffMaster.GoCount,
						PayoffDivider = rodeoTypePayoffMaster.PayoffDivider,
						PayoffMultiplier = rodeoTypePayoffMaster.PayoffMultiplier
					};
					payoffOverrides.Add(ruleSetPayoffMastersOverride);
				}
			}
			return payoffOverrides;
		}

		/// <summary>
		/// Saves each record's money bounds into the rodeo's places override, with one SaveChanges
		/// per record, so rows saved before a failing record stay saved. GetPayoffPlaces finds the
		/// match from the record's event, rodeo type, finals flag, go range and place count,
		/// together with the rodeoId argument rather than the record's own RodeoId.
		/// </summary>
		public async Task SavePayoffPlaceOverride(List<RuleSetPayoffPlacesOverride> payoffOverrides, int goCount, int rodeoId, RodeoTypeIds rodeoTypeId) {

			if (payoffOverrides == null) return;

			try {
				var uow = UnitOfWork;

				foreach (var payoffOverride in payoffOverrides) {
					LoggerService.Instance.Audit("Saving payoff override", payoffOverride, rodeoId);
					var tmppp = GetPayoffPlaces(payoffOverride, goCount, rodeoId, rodeoTypeId);

					if (tmppp != null) {
						// A key above zero means GetPayoffPlaces found an existing rodeo row; a key
						// of zero means a fresh copy, which is added. Either way only the money
						// bounds are taken from the passed record.
						if (tmppp.RuleSetPayoffPlacesId > 0) {
							// Reloads the row by key so the one edited is the row tracked by this
							// unit of work.
							tmppp = await uow.RuleSetPayoffPlacesOverride.Where(x => x.RuleSetPayoffPlacesId == tmppp.RuleSetPayoffPlacesId).FirstOrDefaultAsync();
						} else {
							uow.RuleSetPayoffPlacesOverride.Add(tmppp);
						}
						tmppp.LowerMoney = payoffOverride.LowerMoney;
						tmppp.UpperMoney = payoffOverride.UpperMoney;
						uow.SaveChanges();
					}
				}
			} catch (Exception ex) {
				HandleException(ex);
				throw;
			}

		}


		/// <summary>
		/// Finds each record's match through GetPayoffPercentage. A stored override gets only the
		/// new percentage, while a base copy causes the passed record itself to be added. When
		/// neither exists nothing is written for that record, though SaveChanges still runs.
		/// </summary>
		public async Task SavePayoffPercentageOverride(List<RuleSetPayoffPercentageOverride> payoffOverrides) {

			if (payoffOverrides == null) return;

			try {
				var uow = UnitOfWork;

				foreach (var payoffOverride in payoffOverrides) {
					LoggerService.Instance.Audit("Saving payoff percentage override", payoffOverride, payoffOverride.RodeoId);
					var tmpp = GetPayoffPercentage(payoffOverride.EventId, payoffOverride.RodeoTypeId, payoffOverride.RodeoId, payoffOverride.NumberPlaces, payoffOverride.ActualPlace);

					if (tmpp != null) {
						if (tmpp.RuleSetPayoffPercentageId > 0) {
							tmpp = uow.RuleSetPayoffPercentagesOverride.Where(x => x.RuleSetPayoffPercentageId == tmpp.RuleSetPayoffPercentageId).FirstOrDefault();
							tmpp.Percentage = payoffOverride.Percentage;
						} else {
							// Adds the passed record rather than the copy, so all its fields come
							// from the caller, and a zero place value stays zero even though the
							// lookup treated it as 1.
							uow.RuleSetPayoffPercentagesOverride.Add(payoffOverride);
						}
					}
					uow.SaveChanges();
				}
			} catch (Exception ex) {
				HandleException(ex);
				throw;
			}

		}

		/// <summary>
		/// Saves master overrides one at a time. A record that matches a stored override updates
		/// its divider, multiplier and payoff type; one that matches only a base row is added as
		/// passed; one that matches neither is skipped.
		/// </summary>
		public async Task SavePayoffMasterOverride(List<RuleSetPayoffMasterOverride> payoffOverrides) {

			if (payoffOverrides == null) return;

			try {

				var uow = UnitOfWork;

				foreach (var payoffOverride in payoffOverrides) {

					// Defaulting happens before the audit and the lookup, so both the logged
					// record and any added row carry Flat instead of Unknown.
					if (payoffOverride.RodeoPayoffType == RodeoPayoffType.Unknown) {
						payoffOverride.RodeoPayoffType = RodeoPayoffType.Flat;
					}

					LoggerService.Instance.Audit("Saving payoff master override", payoffOverride, payoffOverride.RodeoId);

					var tmppm = GetPayoffMaster(payoffOverride.EventId, payoffOverride.RodeoTypeId, payoffOverride.RodeoId, payoffOverride.Finals, payoffOverride.GoCount);

					if (tmppm != null) {

						if (tmppm.RuleSetPayoffMasterId > 0) {
							tmppm = await uow.RuleSetPayoffMastersOverride.Where(x => x.RuleSetPayoffMasterId == tmppm.RuleSetPayoffMasterId).FirstOrDefaultAsync();
							tmppm.PayoffDivider = payoffOverride.PayoffDivider;
							tmppm.PayoffMultiplier = payoffOverride.PayoffMultiplier;
							tmppm.RodeoPayoffType = payoffOverride.RodeoPayoffType;
						} else {
							uow.RuleSetPayoffMastersOverride.Add(payoffOverride);
						}
						
						uow.SaveChanges();
					}
				}
			} catch (Exception ex) {
				HandleException(ex);
				throw;
			}

		}

	

		/// <summary>
		/// Makes the given event's payoff overrides apply to all of the rodeo's events. Overrides
		/// of every other event are removed, then each current row is copied to each other event
		/// that GetEventsForRodeo returns. For example, with overrides for event A (three places)
		/// and event B, ApplyToAll on A removes B's rows and adds three rows for B and for each
		/// other event. If the given event has no overrides, the other events' rows are still
		/// removed and nothing is copied.
		/// </summary>
		public void ApplyToAll(int rodeoId, EventIds eventId) {

			var uow = UnitOfWork;

			// This is still a query, not a list; the two filters below build on it.
			var payoffOverrides = uow.RulesetPayoffOverrides.Where(o => o.RodeoId == rodeoId);

			// ToList fixes the current rows once, so the loop below copies the same set for every
			// event instead of rerunning the query.
			var payoffOverridesCurrent = payoffOverrides.Where(o => o.EventId == eventId).ToList();

			var othersToRemove = payoffOverrides.Where(o => o.EventId != eventId);

			if ((othersToRemove != null) && othersToRemove.Count() > 0) {
				uow.RulesetPayoffOverrides.RemoveRange(othersToRemove);

			}

			if ((payoffOverridesCurrent != null) && payoffOverridesCurrent.Count() > 0) {
				var eventService = new EventService();
				var allEvents = eventService.GetEventsForRodeo(rodeoId, false).Select( a => a.EventId).ToList();


				foreach (var id in allEvents) {
					if (id == eventId) continue;
					// New rows leave the key at its default and copy only place, amount, payoff
					// type and payout type, so the store assigns fresh keys.
					uow.RulesetPayoffOverrides.AddRange(payoffOverridesCurrent.Select(o => new RulesetPayoffOverride() { RodeoId = rodeoId, EventId = id, Place = o.Place, PlaceAmount = o.PlaceAmount, RodeoPayoffType = o.RodeoPayoffType, OverridePayoutType = o.OverridePayoutType }));
				}
			}

			// A single SaveChanges writes the removals and all the copies together.
			uow.SaveChanges();
		}

	}
}
