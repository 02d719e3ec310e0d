using Jalranor.Common;
using Jalranor.Common.Data.Contracts;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services
{
	/// <summary>
	/// Service for calculating day money
	/// </summary>
	public class DayMoneyCalculationService : ServiceBase, IDayMoneyCalculationService
	{
		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="DayMoneyCalculationService"/> class.
		/// </summary>
		/// <param name="eventConfigurationService"></param>
		/// <param name="competitionEventService"></param>
		public DayMoneyCalculationService(
			IEventConfigurationService eventConfigurationService,
			ICompetitionEventService competitionEventService)
		{
			EventConfigurationService = eventConfigurationService;
			CompetitionEventService = competitionEventService;
		}
		#endregion

		#region Properties
		private IEventConfigurationService EventConfigurationService { get; }
		private ICompetitionEventService CompetitionEventService { get; }
		#endregion

		#region IDayMoneyCalculationService Members
		/// <summary>
		/// Gets the day money current standings based on the current event rides
		/// </summary>
		/// <param name="rodeoId"></param>
		/// <param name="eventId"></param>
		/// <param name="competitionEventIds"></param>
		/// <returns></returns>
		public async Task<DayMoneyInfo> GetDayMoneyAsync(int rodeoId, EventIds eventId, List<int> competitionEventIds)
		{
			var model = await GetDayMoneyDataAsync(rodeoId, eventId, competitionEventIds);
			return await CalculateDayMoneyAsync(model);
		}

		/// <summary>
		/// Calculates the day money current standings based on the provided calculation model
		/// </summary>
		/// <param name="model"></param>
		/// <returns></returns>
		public async Task<DayMoneyInfo> CalculateDayMoneyAsync(DayMoneyCalculationModel model)
		{
			// An empty or missing ride list reports riders as not finished, so callers never write
			// day money for it.
			if (model == null || model.Rides == null || !model.Rides.Any())
				return new DayMoneyInfo { AllRidersHaveGone = false };

			Ensure.IsTrue(model.DayMoneyPurse >= 0, nameof(model.DayMoneyPurse));
			Ensure.IsTrue(model.DayMoneyDeduction >= 0, nameof(model.DayMoneyDeduction));

			// The same-perf group is taken from the first ride only. All rides in the model are
			// expected to share it.
			var competitionEventId = model.Rides.First().CompetitionEventId;
			if (competitionEventId == null)
			{
				Jalranor.Common.Logging.LoggerService.Instance.Warn("CalculateDayMoneyAsync - No CompetitionEventId found on first ride");
				return new DayMoneyInfo { AllRidersHaveGone = false };
			}

			var compEvtIds = await CompetitionEventService.GetSamePerfCompetitionEvents(competitionEventId.Value);

			var uow = UnitOfWork;
			// Entries are matched to fees by member, so an entry is counted once for each matching
			// fee row.
			var entForRideIncomplete = uow.EventEntries
				.Join(uow.Fees, ee => ee.MemberId, f => f.MemberId, (ee, f) => new { ee, f })
				.Where(x =>
					x.f.RodeoId == model.RodeoId && x.f.EventId == model.EventId && x.f.Refunded == false && x.f.FeeCodeId == FeeCodeIds.Entry &&
					compEvtIds.Contains(x.ee.OriginalCompetitionEventId.Value))
				.Select(x => x.ee);
			var eligibleEventEntryWithoutRide = new List<EventEntry>();
			var rideResultIdsByCompetitionEvent = UnitOfWork.Rides
				.Where(r => r.RodeoId == model.RodeoId && compEvtIds.Contains(r.EventEntry.OriginalCompetitionEventId.Value));
			foreach (var ee in entForRideIncomplete)
			{
				if (!ee.TurnoutCodeId.HasValue)
				{
					// An entry without a turnout code counts as still to go until a ride exists
					// for it.
					var ride = rideResultIdsByCompetitionEvent.Where(w => w.EventEntryId == ee.EventEntryId).FirstOrDefault();
					if (ride == null)
					{
						eligibleEventEntryWithoutRide.Add(ee);
					}
				}
			}
			var memberIds = entForRideIncomplete
				.Select(x => x.MemberId)
				.ToList();

			// Nothing is paid until every contestant with a paid, unrefunded entry fee and no
			// turnout has a ride. Until then the purse is zeroed, so no payouts are produced.
			if (eligibleEventEntryWithoutRide != null && eligibleEventEntryWithoutRide.Count > 0)
			{
				model.DayMoneyPurse = 0;
			}
			else
			{
				// The purse written back to the model here replaces the committee value for the
				// payout step that follows.
				model.DayMoneyPurse = CalculateDayMoneyPurse(model, memberIds);
			}

			return new DayMoneyInfo
			{
				DayMoneyPayouts = CalculateDayMoneyPayouts(model),
				UnclaimedGoesInAverage = model.UseAverage,
				EligibleEventEntryWithoutRide = eligibleEventEntryWithoutRide,
				AllRidersHaveGone = eligibleEventEntryWithoutRide.Count() == 0,
				CompetitionEventIds = compEvtIds,
				AllRides = rideResultIdsByCompetitionEvent.ToList()
			};
		}

		/// <summary>
		/// Calculates all completed perfs for a rodeo and event that haven't been calculated yet
		/// </summary>
		/// <param name="rodeoId"></param>
		/// <param name="eventId"></param>
		/// <param name="loggingTaskType"></param>
		/// <returns></returns>
		public async Task<string> CalculateAllCompletedPerfs(int rodeoId, EventIds eventId, LogTaskType loggingTaskType)
		{
			var errorMessage = string.Empty;
			EventIds? currentEventId = null;
			try
			{
				var uow = UnitOfWork;
				var dayMoneySet = false;

				// Team roping is worked out separately for heading and heeling. Any team roping id
				// expands to both sides.
				var eventIdsToTry = eventId != EventIds.TR && eventId != EventIds.TRHD && eventId != EventIds.TRHL
					? new List<EventIds> { eventId }
					: new List<EventIds> { EventIds.TRHD, EventIds.TRHL };

				// Get all potentially relevant comp events for the rodeo and event
				var relevantCompEvents = await uow.CompetitionEvents.Where(x => x.RodeoId == rodeoId && eventIdsToTry.Contains(x.EventId)).ToListAsync();

				foreach (var eventIdToDo in eventIdsToTry)
				{
					currentEventId = eventIdToDo;
					var compEventIdsList = relevantCompEvents?.Where(x => x.EventId == eventIdToDo)?.Select(x => x.CompetitionEventId)?.ToList() ?? new List<int>();
					var numInList = compEventIdsList.Count;

					// Get day money current standings for the possibly multiple comp events as seperated by approximately same time
					var dayMoneyInfos = new List<DayMoneyInfo>();
					var tryCtr = 0;
					// Each pass takes one comp event and removes it together with its same-perf
					// group, so every group is calculated once. The counter caps the passes at the
					// starting list size.
					while (compEventIdsList.Any() && tryCtr < numInList)
					{
						var nextCompEventId = compEventIdsList.First();
						var nextGroup = new List<int> { nextCompEventId };
						var perfCompEvts = await CompetitionEventService.GetSamePerfCompetitionEvents(nextCompEventId);
						if (perfCompEvts != null && perfCompEvts.Any())
						{
							compEventIdsList = compEventIdsList.Except(perfCompEvts).ToList() ?? new List<int>();
							nextGroup = nextGroup.Union(perfCompEvts).Distinct().ToList() ?? new List<int>();
						}
						// Remove nextCompEventId from compEventIdsList, if it still exists
						if (compEventIdsList.Contains(nextCompEventId))
						{
							compEventIdsList.RemoveAll(x => x == nextCompEventId);
						}

						// Only the first id is passed, because GetDayMoneyDataAsync expands it to
						// the whole perf group again.
						dayMoneyInfos.Add(await GetDayMoneyAsync(rodeoId, eventIdToDo, new List<int> { nextCompEventId }));
						tryCtr++;
					}

					// Get all RideResults that have been calculated for these comp events
					var rideResultIds = dayMoneyInfos.Where(x => x.AllRidersHaveGone && x.AllRides?.Any() == true).SelectMany(x => x.AllRides.Select(y => y.RideResultId)).Distinct()?.ToList() ?? new List<int>();
					var comEvsRideResults = rideResultIds.Any()
						? await uow.Rides.Where(x => x.RodeoId == rodeoId && rideResultIds.Contains(x.RideResultId)).ToListAsync()
						: new List<RideResult>();

					foreach (var dmi in dayMoneyInfos)
					{
						// If all riders went for a competition event, update the day money for each ride
						if (dmi.AllRidersHaveGone && dmi.AllRides?.Any() == true)
						{
							foreach (var ride in dmi.AllRides)
							{
								var dmp = dmi.DayMoneyPayouts?.FirstOrDefault(x => x.RideResultId == ride.RideResultId);
								var compEvsRideResult = comEvsRideResults.FirstOrDefault(x => x.RideResultId == ride.RideResultId);
								if (compEvsRideResult != null)
								{
									// Rides in a completed perf with no payout are set to 0, which
									// clears any earlier amount.
									compEvsRideResult.DayMoney = dmp?.DayMoney ?? 0;
									dayMoneySet = true;
								}
							}
						}
					}
				}

				// Nothing is saved unless at least one ride was updated.
				if (dayMoneySet)
				{
					await uow.SaveChangesAsync();
				}
			}
			catch (Exception ex)
			{
				// Errors are logged and returned as text rather than thrown, so the caller checks
				// for an empty string.
				errorMessage = $"Error calculating Day Money for event {currentEventId ?? eventId}";
				Jalranor.Common.Logging.LoggerService.Instance.Error(loggingTaskType, ex, errorMessage, rodeoId);
			}
			return errorMessage;
		}

		/// <summary>
		/// Gets the day money pool details for a rodeo/event
		/// </summary>
		/// <param name="rodeoId"></param>
		/// <param name="eventId"></param>
		/// <returns></returns>
		public async Task<DayMoneyCalculationModel> GetDayMoneyPurseAsync(int rodeoId, EventIds eventId)
		{
			var model = new DayMoneyCalculationModel();
			var evtCfg = await EventConfigurationService.GetEventConfigForRodeoEventAsync(rodeoId, eventId);
			if (evtCfg != null)
			{
				model.DayMoneyPurse = evtCfg.CommitteeDayMoneyPurse;
				model.DayMoneyDeduction = evtCfg.DayMoneyDeduction;
				model.DayMoneyPayoutPositions = evtCfg.DayMoneyPayoutPositions;
				// Here UseAverage means more than one go, unlike GetDayMoneyDataAsync, which uses
				// HasAverage.
				model.UseAverage = evtCfg.GoCount > 1;
			}
			return model;
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Calculates the day money payouts based on current standings
		/// </summary>
		/// <param name="model"></param>
		/// <returns></returns>
		private List<DayMoneyPayoffModel> CalculateDayMoneyPayouts(DayMoneyCalculationModel model)
		{
			Ensure.ArgumentNotNull(model, nameof(model));

			var payouts = new List<DayMoneyPayoffModel>();
			var perPersonDayMoney = default(decimal);
			var dayMoneyPlaces = Math.Min(model.Rides.Count, model.DayMoneyPayoutPositions);

			// Ties are only extended when there are at least as many rides as payout positions;
			// with fewer rides every ride is already paid.
			if (dayMoneyPlaces == model.DayMoneyPayoutPositions && dayMoneyPlaces > 0)
			{
				// Rides arrive sorted best first, so extending past the configured count keeps
				// every ride tied with the last paid place. Example: 4 positions with places
				// 1,2,3,4,4,6 pays 5 rides.
				var lastRidePlace = model.Rides[dayMoneyPlaces - 1].Place;
				for (int i = dayMoneyPlaces; i < model.Rides.Count; i++)
				{
					if (model.Rides[i].Place != lastRidePlace)
						break;

					dayMoneyPlaces += 1;
				}
			}

			// If there are rides and a day money pool, then calculate per person per ride day money
			if (dayMoneyPlaces > 0 && model.DayMoneyPurse > 0)
			{
				// The purse is split evenly across all paid rides, ties included, and rounded down
				// to cents so the total never exceeds the purse. Example: 1000 over 3 places gives
				// 333.33 each.
				perPersonDayMoney = DecimalUtil.RoundDown(model.DayMoneyPurse / dayMoneyPlaces, 2);

				// If there is day money to pay per person per ride, then set it
				if (perPersonDayMoney > 0)
				{
					// Same ordering as the ranking query, so Take keeps exactly the rides counted
					// above, tied ones included.
					var dayMoneys = model.Rides.OrderBy(r => r.TotalTime).ThenByDescending(r => r.TotalScore).Take(dayMoneyPlaces)
						.Select(r => new DayMoneyPayoffModel
						{
							DayMoney = perPersonDayMoney,
							RideResultId = r.RideResultId
						});

					payouts.AddRange(dayMoneys);
				}
			}
			return payouts;
		}

		/// <summary>
		/// Calculates the day money purse based on the contestant fees paid
		/// </summary>
		/// <returns></returns>
		private decimal CalculateDayMoneyPurse(DayMoneyCalculationModel model, List<int?> memberIds)
		{
			// DayMoneyDeduction is a percentage. Example: a purse of 1000 with 10 deducts 100,
			// leaving 900.
			var committeeAmount = (model.DayMoneyPurse - (model.DayMoneyPurse * model.DayMoneyDeduction / 100));

			var uow = UnitOfWork;
			var entryFees = uow.Fees
				.Where(f => f.RodeoId == model.RodeoId && f.EventId == model.EventId && f.Refunded == false && f.FeeCodeId == FeeCodeIds.Entry &&
					memberIds.Contains(f.MemberId));

			// If there are entries, add in the contestant fees amounts
			if (entryFees != null && entryFees.Count() > 0)
			{
				var eventFeeCfgs = uow.EventFeeConfigurations
					.Where(e => e.RodeoId == model.RodeoId && e.EventId == model.EventId && e.FeeCodeId == FeeCodeIds.Entry && e.GoNumber == 1);

				if (!eventFeeCfgs.Any())
				{
					Jalranor.Common.Logging.LoggerService.Instance.Log(LogLevel.Warn, $"No event fee configurations found for event {model.EventId}, FeeCode: {FeeCodeIds.Entry}, Go: 1", model.RodeoId);
				}
				var contestantFeeAmount = eventFeeCfgs.FirstOrDefault()?.Amount ?? 0;

				// Each unrefunded contestant fee adds the go-1 fee amount. If no go-1 fee
				// configuration exists, nothing is added beyond the committee amount.
				contestantFeeAmount = contestantFeeAmount * entryFees.Count();
				return committeeAmount + contestantFeeAmount;
			}
			return committeeAmount;
		}

		/// <summary>
		/// Gets the day money calculation data for the given competition events
		/// </summary>
		/// <param name="rodeoId"></param>
		/// <param name="eventId"></param>
		/// <param name="competitionEventIds"></param>
		/// <returns></returns>
		private async Task<DayMoneyCalculationModel> GetDayMoneyDataAsync(int rodeoId, EventIds eventId, List<int> competitionEventIds)
		{
			var model = new DayMoneyCalculationModel
			{
				RodeoId = rodeoId,
				EventId = eventId
			};
			var evtCfg = await EventConfigurationService.GetEventConfigForRodeoEventAsync(rodeoId, eventId);
			if (evtCfg != null)
			{
				model.DayMoneyPurse = evtCfg.CommitteeDayMoneyPurse;
				model.DayMoneyDeduction = evtCfg.DayMoneyDeduction;
				model.DayMoneyPayoutPositions = evtCfg.DayMoneyPayoutPositions;
				model.UseAverage = evtCfg.HasAverage;
			}

			var compEvtIds = new List<int>();
			foreach (var competitionEventId in competitionEventIds)
			{
				var perfCompEvts = await CompetitionEventService.GetSamePerfCompetitionEvents(competitionEventId);
				compEvtIds.AddRange(perfCompEvts);
			}

			var rideInfo = await UnitOfWork.Rides
				.Where(r => r.RodeoId == rodeoId && compEvtIds.Contains(r.EventEntry.OriginalCompetitionEventId.Value))
				.Select(r => new
				{
					r.CompetitionEventId,
					r.EventEntry.OriginalCompetitionEventId,
					r.CompetitionEvent.AllRidesComplete,
					r.CompetitionEvent.Competition.CompetitionType
				})
				.FirstOrDefaultAsync();

			// Only the first matching ride decides whether this is a performance. Rides are loaded
			// only for performance types.
			model.IsPerf = rideInfo != null && (rideInfo.CompetitionType == CompetitionType.Performance || rideInfo.CompetitionType == CompetitionType.ExtendedPerformance);
			model.IsPerfComplete = rideInfo != null && rideInfo.AllRidesComplete;
			model.Rides = null;

			if (rideInfo != null && model.IsPerf && rideInfo.OriginalCompetitionEventId.HasValue)
			{
				model.Rides = await GetRidesForPayoutAsync(rodeoId, eventId, compEvtIds, model.UseAverage);
			}

			return model;
		}

		/// <summary>
		/// Gets the ride results ready to pay day money
		/// </summary>
		/// <param name="rodeoId"></param>
		/// <param name="eventId"></param>
		/// <param name="competitionEventIds"></param>
		/// <param name="useAverage"></param>
		/// <returns></returns>
		private async Task<List<RideModel>> GetRidesForPayoutAsync(int rodeoId, EventIds eventId, List<int> competitionEventIds, bool useAverage)
		{
			var rides = await UnitOfWork.Rides
				.Where(r =>
					r.RodeoId == rodeoId
					&& r.CompetitionEvent.EventId == eventId
					&& competitionEventIds.Contains(r.EventEntry.OriginalCompetitionEventId.Value)
					&& (r.TotalScore > 0 || r.TotalTime > 0))
				.Include(x => x.EventEntry)
				.OrderBy(r => r.TotalTime).ThenByDescending(r => r.TotalScore)
				.ToListAsync();

			var modelToReturn = new List<RideModel>();
			var curPlace = 0;
			var place = 1;
			// Starts below any valid score or time, so the first ride always takes place 1.
			var prevDec = -1M;
			var curDec = 0M;

			foreach (var ride in rides)
			{
				// A ride with a score is ranked by score, otherwise by time. Equal values with the
				// previous ride share its place, and the next different value skips ahead.
				// Example: scores 80, 80, 75 get places 1, 1, 3.
				if (ride.TotalScore > 0)
				{
					if (ride.TotalScore != prevDec)
						curPlace = place;

					curDec = ride.TotalScore;
				}
				else
				{
					if (ride.TotalTime != prevDec)
						curPlace = place;

					curDec = (decimal)ride.TotalTime;
				}

				var rideModel = new RideModel
				{
					MemberId = ride.MemberId,
					RideResultId = ride.RideResultId,
					TotalTime = ride.TotalTime,
					TotalScore = ride.TotalScore,
					IsEligibleForDayMoney = true,
					CompetitionEventId = ride.EventEntry.OriginalCompetitionEventId, // pay day money on the original competition event id for averaging rides
					Place = curPlace
				};

				modelToReturn.Add(rideModel);
				place++;
				prevDec = curDec;
			}

			return modelToReturn;
		}

		#endregion
	}
}
