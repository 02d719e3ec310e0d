/*
 * Keeps a contestant's fee ledger for a rodeo in the local store, using the UnitOfWork inherited
 * from ServiceBase. It reads fees and payments into a ContestantFeeModel with totals, records
 * payments, fees and mount money, voids payments, and keeps nomination and short-go stock fees in
 * line with event entries. Turnout handling runs through RefundEventFees, which picks a fee
 * adjustment configuration for each fee. It then either adds a negative ReverseRefund payment and
 * sets Fee.Refunded, or hands the fee to ReverseRefundEventFee, which adds a positive
 * ReverseRefund payment and clears the flag. The payment, fee and refund methods write an audit
 * entry first, and their failures go through HandleException and are rethrown.
 */
namespace Jalranor.SecretarySystem.Services
{
	using System;
	using System.Collections.Generic;
	using System.Data.Entity;
	using System.Linq;
	using System.Threading.Tasks;

	using Caliburn.Micro;

	using Jalranor.Common.Enum;
	using Jalranor.Common.Logging;
	using Jalranor.Common.Logging.Models;
	using Jalranor.Common.Util;
	using Jalranor.SecretarySystem.Data.Local.Contracts;
	using Jalranor.SecretarySystem.Data.Local.Entity;
	using Jalranor.SecretarySystem.Services.Contracts;
	using Jalranor.SecretarySystem.Services.Models;

	public class FeeMaintenanceService : ServiceBase, IFeeMaintenanceService
	{
		/// <summary>
		/// Backing field for the lazily resolved EventAggregator property; null until that property
		/// is first read.
		/// </summary>
		private IEventAggregator _eventAggregator;

		/// <summary>
		/// Leaves RodeoService, ContestantEventService and EventFeeConfigurationService unset, so
		/// only members that go through UnitOfWork alone can run on an instance built this way.
		/// </summary>
		public FeeMaintenanceService()
		{
			
		}

		public FeeMaintenanceService(IRodeoService rodeoService, IContestantEventService contestantEventService, IEventFeeConfigurationService eventFeeConfigurationService)
		{
			this.RodeoService = rodeoService;
			this.ContestantEventService = contestantEventService;
			this.EventFeeConfigurationService = eventFeeConfigurationService;
		}

		private IRodeoService RodeoService { get; }

		private IContestantEventService ContestantEventService { get; }

		public IEventFeeConfigurationService EventFeeConfigurationService { get; }

		/// <summary>
		/// Resolved from the Caliburn.Micro IoC container on first access and cached, so later
		/// reads return the same instance.
		/// </summary>
		private IEventAggregator EventAggregator
		{
			get
			{
				if (_eventAggregator == null)
				{
					_eventAggregator = IoC.Get<IEventAggregator>();
				}

				return _eventAggregator;
			}
		}

		/// <summary>
		/// Loads the rodeo by id and delegates to the overload that takes a Rodeo; if RodeoService
		/// returns no rodeo, that overload returns null.
		/// </summary>
		public async Task<ContestantFeeModel> GetFeesForContestant(int rodeoId, int contestantId, bool includeTurnedOutFees)
		{
			// A zero or negative id yields null without touching the store.
			if (contestantId <= 0 || rodeoId <= 0) return null;

			var rodeo = await this.RodeoService.Get(rodeoId);

			return await this.GetFeesForContestant(contestantId, rodeo, includeTurnedOutFees);
		}

		/// <summary>
		/// Builds the model in steps: the refunded fee ids are found first, then fees are loaded
		/// without them, then payments are loaded, then totals are computed, and event codes are
		/// added last. A null rodeo or a non-positive contestant id gives null. An unknown member
		/// gives an empty model with no Contestant.
		/// </summary>
		public async Task<ContestantFeeModel> GetFeesForContestant(int contestantId, Rodeo rodeo, bool includeTurnedOutFees)
		{
			try
			{
				if (contestantId <= 0 || rodeo == null)
					return null;

				var uow = UnitOfWork;

				var member =
					await uow.Members.Include(c => c.CardType)
						.FirstOrDefaultAsync(c => c.MemberId == contestantId);

				ContestantFeeModel returnModel = new ContestantFeeModel();

				// Everything below needs the member row, so a missing member leaves the model with
				// its default values.
				if (member != null)
				{
					returnModel.Contestant = member;

					var rodeoId = rodeo.RodeoId;

					// Materialized to a list so it can be used as a Contains filter in the fee
					// query below.
					var refundableFeeTypes = uow.EventFeeConfigurations
						.Where(
							c => c.RodeoId == rodeoId &&
								c.Refundable)
						.Select(c => c.FeeCodeId).ToList();

					// Left as a deferred query and composed into the event entry query, so both
					// are sent to the store as one statement.
					var adjustsPayoffTurnoutCodeIds = uow.TurnoutCodes
						.Where(t => t.AdjustsPayoff)
						.Select(t => t.TurnoutCodeId);

					// Event ids where this member's entry has a turnout code that adjusts payoff;
					// entries without a turnout code are left out.
					var turnoutEventIds = uow.EventEntries.Include(e => e.CompetitionEvent)
						.Where(
							e => e.RodeoId == rodeoId && e.MemberId == contestantId
								&& e.TurnoutCodeId.HasValue
								&& adjustsPayoffTurnoutCodeIds.Any(c => c == e.TurnoutCodeId.Value))
						.Select(e => e.CompetitionEvent.EventId)
						.ToList();

					// A fee counts as refunded here when its code is refundable for this rodeo and
					// it sits on a turned-out event. For example, an Entry fee on an event turned
					// out with a payoff-adjusting code is included if Entry is configured as
					// refundable.
					var feeIdsRefunded = uow.Fees
						.Where(
							f => f.RodeoId == rodeoId &&
							f.MemberId == contestantId &&
							refundableFeeTypes.Contains(f.FeeCodeId) &&
							turnoutEventIds.Contains(f.EventId))
						.Select(f => f.FeeId)
						.ToList();

					returnModel.FeeIdsRefunded = feeIdsRefunded;

					// Passes the refunded ids so that, unless includeTurnedOutFees is true, those
					// fees are dropped from the list.
					returnModel.Fees = await this.GetFeesAsync(rodeoId, contestantId, includeTurnedOutFees, feeIdsRefunded);

					returnModel.Payments = await uow.Payments.Where(
						p => p.RodeoId == rodeoId && p.MemberId == contestantId).ToListAsync();

					// Fees, adjustments and refunds are summed together into TotalFees, while only
					// Payment items go into TotalPayments.
					returnModel.TotalFees = returnModel.FinancialItems.Where(m => m.FinancialItemType == FinancialItemType.Fee || m.FinancialItemType == FinancialItemType.Adjustment || m.FinancialItemType == FinancialItemType.Refund).Sum(m => m.Amount);
					returnModel.TotalPayments = returnModel.FinancialItems.Where(m => m.FinancialItemType == FinancialItemType.Payment).Sum(m => m.Amount);
					// Example: fees of 300 with payments of 250 and no cash back give a balance of
					// 50 still owed.
					returnModel.Balance = returnModel.TotalFees - returnModel.TotalPayments + returnModel.TotalCashBack;

					returnModel.Events = await this.ContestantEventService.GetEventCodesForMemberAsync(rodeoId, contestantId);
				}

				return returnModel;
			}
			catch (Exception ex)
			{
				// HandleException runs first, then the bare throw rethrows the original exception
				// with its stack trace.
				HandleException(ex);
				throw;
			}
		}

		/// <summary>
		/// Filters in the store, then sorts in memory. Each key maps a match to 0 and anything else
		/// to 1, so Entry fees come first, then GoFee, StockFeeForShortGo, NominationFee,
		/// MountMoney and Entries, then all other codes. Ties are broken by EventId. When
		/// includeTurnedOutFees is true, feeIdsToExclude is ignored.
		/// </summary>
		private async Task<ICollection<Fee>> GetFeesAsync(int rodeoId, int contestantId, bool includeTurnedOutFees, List<int> feeIdsToExclude)
		{
			//get all fees
			var fees = (await UnitOfWork.Fees.Where(
				f => f.RodeoId == rodeoId &&
				     f.MemberId == contestantId &&
				     (includeTurnedOutFees || feeIdsToExclude.All(e => e != f.FeeId)))
					.ToListAsync())
				.OrderBy(f => f.FeeCodeId != FeeCodeIds.Entry ? 1 : 0)
				.ThenBy(f => f.FeeCodeId != FeeCodeIds.GoFee ? 1 : 0)
				.ThenBy(f => f.FeeCodeId != FeeCodeIds.StockFeeForShortGo ? 1 : 0)
				.ThenBy(f => f.FeeCodeId != FeeCodeIds.NominationFee ? 1 : 0)
				.ThenBy(f => f.FeeCodeId != FeeCodeIds.MountMoney ? 1 : 0)
				.ThenBy(f => f.FeeCodeId != FeeCodeIds.Entries ? 1 : 0)
				.ThenBy(f => f.EventId)
				.ToList();

			return fees;
		}

		/// <summary>
		/// Returns the ContestantNumber of the first contestant event row found for the member at
		/// this rodeo; no order is applied. Returns an empty string when the member has no rows.
		/// </summary>
		public async Task<string> GetBackNumber(int rodeoId, int memberId)
		{
			var ces = await UnitOfWork.ContestantEvents.Where(e => e.RodeoId == rodeoId && e.MemberId == memberId).ToListAsync();

			if (ces.Count > 0)
			{
				return ces[0].ContestantNumber.ToString();
			}

			return "";
		}

		/// <summary>
		/// Runs synchronously and returns the member's most recently created payment for the rodeo,
		/// or null when there is none.
		/// </summary>
		public Payment GetLastPayment(int rodeoId, int memberId)
		{
			var result = UnitOfWork.Payments.Where(p => p.MemberId == memberId && p.RodeoId == rodeoId).OrderByDescending(o => o.CreatedTime).FirstOrDefault();

			return result;
		}

		/// <summary>
		/// Audits with the rodeo id, adds the payment, and saves it in one step.
		/// </summary>
		public async Task<int> AddPayment(Payment payment)
		{
			try
			{
				LoggerService.Instance.Audit($"Adding payment for {payment.Amount}", payment, payment.RodeoId);

				var uow = this.UnitOfWork;

				uow.Payments.Add(payment);
				await uow.SaveChangesAsync();
			}
			catch (Exception ex)
			{
				HandleException(ex);
				throw;
			}

			// Read only after the save, when Entity Framework has written back any store-generated
			// key.
			return payment.PaymentId;
		}

		/// <summary>
		/// Audits with the rodeo id, then adds the fee and saves it at once.
		/// </summary>
		public async Task AddFee(Fee fee)
		{
			try
			{
				LoggerService.Instance.Audit($"Adding fee for {fee.Amount}", fee, fee.RodeoId);

				var uow = this.UnitOfWork;

				uow.Fees.Add(fee);
				await uow.SaveChangesAsync();
			}
			catch (Exception ex)
			{
				HandleException(ex);
				throw;
			}
		}

		/// <summary>
		/// A payment is voided by changing its PaymentType and keeping the row, so it still appears
		/// among the contestant's payments.
		/// </summary>
		public async Task VoidPayment(VoidPaymentModel model)
		{
			try
			{
				LoggerService.Instance.Audit("Voiding payment", model);

				ISecretarySystemUnitOfWork uow = this.UnitOfWork;

				var p = await uow.Payments.FirstOrDefaultAsync(m => m.PaymentId == model.PaymentId);

				if (p == null)
				{
					throw new ApplicationException("Payment not found.");
				}

				// The ApplicationException for a missing payment is raised inside the try block,
				// so it also passes through HandleException before it is rethrown.
				p.PaymentType = PaymentType.Voided;

				await uow.SaveChangesAsync();
			}
			catch (Exception ex)
			{
				HandleException(ex);
				throw;
			}
		}
		
		/// <summary>
		/// Pairs a debug message with the payment it describes, so LogLocal can write these only
		/// after SaveChangesAsync succeeds.
		/// </summary>
		public class LogItem
		{
			public string Message { get; set; }

			public Payment Payment { get; set; }
		}

		/// <summary>
		/// Looks up the event only to confirm it exists and to get its code for the fee comment.
		/// </summary>
		public async Task AddMountMoney(MountMoneyModel model)
		{
			try
			{
				LoggerService.Instance.Audit($"Adding mount money for {model.Amount}", model, model.RodeoId);

				var uow = UnitOfWork;

				// SingleOrDefaultAsync throws if more than one event has this id.
				var evnt = await uow.Events.Where(e => e.EventId == model.EventId).SingleOrDefaultAsync();

				if (evnt == null)
				{
					throw new ApplicationException("Event not found.");
				}

				// Mount money is recorded as a Mount Money fee on the event, and its comment is
				// built from the event code.
				var fee = new Fee
				          {
					          Amount = model.Amount,
					          MemberId = model.ContestantId,
					          Comment = $"{evnt.Code} Mount Money",
					          CreatedTime = DateTime.Now,
					          EventId = model.EventId,
					          FeeCodeId = FeeCodeIds.MountMoney,
					          LastModifiedTime = DateTime.Now,
					          RodeoId = model.RodeoId,
				          };

				uow.Fees.Add(fee);

				await uow.SaveChangesAsync();
			}
			catch (Exception ex)
			{
				HandleException(ex);
				throw;
			}
		}

		/// <summary>
		/// Uses the same fee codes as the default RefundEventFees list, except Entries, which is
		/// not reversed here.
		/// </summary>
		public Task<bool> ReverseRefundEventFees(RefundEventFeesModel model)
		{
			LoggerService.Instance.Audit("Reversing Refunded event fees", model, model.RodeoId);

			//set what fees to refund
			var feeCodesToReverse = new List<FeeCodeIds>
			                        {
				                        FeeCodeIds.Entry,
				                        FeeCodeIds.NominationFee,
				                        FeeCodeIds.GoFee,
				                        FeeCodeIds.MountMoney
			                        };

			return ReverseRefundEventFees(model, feeCodesToReverse);
		}

		/// <summary>
		/// Returns false when the member does not exist. Otherwise it returns true, and exceptions
		/// are rethrown. Only fees on the model's event with the given codes are considered.
		/// </summary>
		public async Task<bool> ReverseRefundEventFees(RefundEventFeesModel model, List<FeeCodeIds> feeCodesToReverse)
		{
			LoggerService.Instance.Audit("Reversing refunded event fees", model);

			var success = true;

			try
			{
				var uow = this.UnitOfWork;

				if (await uow.Members.FirstOrDefaultAsync(x => x.MemberId == model.MemberId) == null)
				{
					return false;
				}

				var q = uow.Fees.Where(
					f => feeCodesToReverse.Contains(f.FeeCodeId) &&
						f.RodeoId == model.RodeoId &&
						f.MemberId == model.MemberId &&
						f.EventId == model.EventId);

				var logs = new List<LogItem>();

				// Every matching fee marked refunded gets a positive reverse-refund payment. As in
				// the single-fee overload, fees not marked refunded are skipped.
				foreach (var x in q)
				{
					if (!x.Refunded) continue;

					var pm = new Payment
					         {
						         Amount = x.Amount,
						         RodeoId = model.RodeoId,
						         MemberId = model.MemberId,
						         CreatedTime = DateTime.Now,
						         LastModifiedTime = DateTime.Now,
						         PaymentType = PaymentType.ReverseRefund,
						         Comment = $"{GetFeeDescription(x)} reversed from TO: {model.TurnoutCodeId.GetDescription()}",
						         AssociatedFeeId = x.FeeId,
						         FeeRefundOverridden = false
					         };

					// Clearing the flag lets a later RefundEventFees call refund this fee again.
					x.Refunded = false;

					logs.Add(
						new LogItem
						{
							Message = $"Reversed refunding contestant with memberId {model.MemberId} with amount {pm.Amount} with Comment {pm.Comment}",
							Payment = pm
						});

					uow.Payments.Add(pm);
				}

				// One save commits all added payments and cleared flags together; the debug log
				// follows only on success.
				await uow.SaveChangesAsync();

				LogLocal(logs);
			}
			catch (Exception ex)
			{
				HandleException(ex);
				throw;
			}

			return success;
		}

		/// <summary>
		/// Finds the fee again by FeeId and builds the payment from the stored row, so fields
		/// passed in on the fee argument other than FeeId and MemberId are not used. Returns false
		/// when the member is missing. Returns true when no refunded row is found.
		/// </summary>
		public async Task<bool> ReverseRefundEventFee(Fee fee, TurnoutCodeIds turnoutCodeId, EventIds newEventId = EventIds.Unknown)
		{
			LoggerService.Instance.Audit("Reversing refunded event fee", fee);

			// A turnout code of Unknown is described as clearing the turnout; any other code names
			// the new turnout code.
			var comment = $"{GetFeeDescription(fee)} refund reversed from {(turnoutCodeId != TurnoutCodeIds.Unknown ? $"changing TO to {turnoutCodeId.GetDescription()}" : "clearing TO")}";

			var success = true;

			try
			{
				var uow = this.UnitOfWork;

				var member =
					await uow.Members.FirstOrDefaultAsync(
						x => x.MemberId == fee.MemberId);

				if (member == null)
				{
					return false;
				}

				var q = uow.Fees.Where(
					f => f.FeeId == fee.FeeId);

				var logs = new List<LogItem>();

				foreach (var x in q)
				{
					if (!x.Refunded) continue;

					// Positive amount equal to the fee, undoing the negative refund payment that
					// RefundEventFees writes.
					var pm = new Payment
							 {
						         Amount = x.Amount,
						         RodeoId = x.RodeoId,
						         MemberId = x.MemberId,
						         CreatedTime = DateTime.Now,
						         LastModifiedTime = DateTime.Now,
						         PaymentType = PaymentType.ReverseRefund,
						         Comment = comment,
						         AssociatedFeeId = x.FeeId,
						         FeeRefundOverridden = false,
					         };

					x.Refunded = false;
					// Moves the fee to another event when one is given. EventIds.Unknown is treated
					// as no move.
					if (newEventId != 0)
					{
						x.EventId = newEventId;
					}

					logs.Add(new LogItem {Message = $"Reversed refunding contestant with memberId {x.MemberId} with amount {pm.Amount} with Comment {pm.Comment}", Payment = pm});

					uow.Payments.Add(pm);
				}

				await uow.SaveChangesAsync();

				LogLocal(logs);

			}
			catch (Exception ex)
			{
				HandleException(ex);
				success = false;
				throw;
			}

			return success;
		}

		/// <summary>
		/// Refunds the five default fee codes: Entry, NominationFee, GoFee, MountMoney and Entries.
		/// </summary>
		public Task<bool> RefundEventFees(RefundEventFeesModel model)
		{
			LoggerService.Instance.Audit("Refunding event fees", model, model.RodeoId);

			//set what fees to refund
			var feeCodesToRefund = new List<FeeCodeIds>
			                       {
				                       FeeCodeIds.Entry,
				                       FeeCodeIds.NominationFee,
				                       FeeCodeIds.GoFee,
				                       FeeCodeIds.MountMoney,
				                       FeeCodeIds.Entries
			                       };

			return RefundEventFees(model, feeCodesToRefund);
		}

		/// <summary>
		/// For each matching fee, this either adds a refund, leaves the fee as it is, or reverses
		/// an earlier refund. It returns false when the member does not exist. An invalid model
		/// throws from the validation step. The returned success is whatever the last
		/// ReverseRefundEventFee call returned, or true if there was none.
		/// </summary>
		public async Task<bool> RefundEventFees(RefundEventFeesModel model, List<FeeCodeIds> feeCodesToRefund)
		{
			LoggerService.Instance.Audit("Refunding event fees", model);

			var success = true;

			try
			{
				// Runs inside the try block, so an ArgumentException here is also passed to
				// HandleException before it is rethrown.
				ValidateRefundEventFeesModel(model);

				var uow = this.UnitOfWork;

				var member = await uow.Members.FirstOrDefaultAsync(x => x.MemberId == model.MemberId);

				if (member == null)
				{
					return false;
				}

				//Figure out all possible TO codes
				var allTOCodes = new List<TurnoutCodeIds> {model.TurnoutCodeId};

				if (model.OtherTurnoutCodeIds != null && model.OtherTurnoutCodeIds.Any())
				{
					allTOCodes.AddRange(model.OtherTurnoutCodeIds);
				}

				// Loads configurations for any of the model's turnout codes and any fee code being
				// refunded; it is narrowed for each fee inside the loop.
				var foundTOForContestant = await uow.FeeAdjustmentConfigurations
					.Where(c => feeCodesToRefund.Contains(c.FeeCodeId) && allTOCodes.Contains(c.TurnoutCodeId))
					.ToListAsync();

				var feeAdjustmentConfigurations = foundTOForContestant
												  ?? new List<FeeAdjustmentConfiguration>();

				var events = await uow.EventEntries.Include(e => e.CompetitionEvent).Where(e => e.RodeoId == model.RodeoId && e.MemberId == model.MemberId).ToListAsync();

				// check for other events not turned out
				var eventsForMemberTurningOut = events.Any(p => p.CompetitionEvent.EventId != model.EventId && p.TurnoutCodeId == null);

				// check fees not turned out
				var noRefundTOCodes = this.UnitOfWork.TurnoutCodes.Where(x => x.AdjustsPayoff == false).Select(x => x.TurnoutCodeId).ToList();
				// An entry with no turnout code maps to 0 here, so it matches only if 0 is one of
				// the non-adjusting codes.
				var hasOtherEventsNotTurnedOut = events.Any(p => p.CompetitionEvent.EventId != model.EventId && noRefundTOCodes.Contains(p.TurnoutCodeId.GetValueOrDefault(0)));

				// check for other go's not turned out
				var otherEvents = events.Where(p => p.CompetitionEvent.EventId == model.EventId && p.TurnoutCodeId == null).ToList();
				// True when this event still has an entry without a turnout code in an earlier go.
				// Example: GoNumber "2" with an open go 1 entry gives true, and that blocks the
				// refund. A GoNumber that does not parse leaves this false.
				var hasOtherGos = false;
				int modelGo;
				if (int.TryParse(model.GoNumber, out modelGo))
				{
					hasOtherGos = otherEvents.Any(p => p.GoNumber < modelGo);
				}

				IQueryable<Fee> fees;

				// With other events still open, only this event's fees are taken, including ones
				// already refunded. Otherwise, unrefunded fees on this event are taken along with
				// the member's nomination fees on any event.
				if (eventsForMemberTurningOut)
				{
					fees = uow.Fees.Where(
						f => feeCodesToRefund.Contains(f.FeeCodeId) &&
							 f.RodeoId == model.RodeoId &&
							 f.MemberId == model.MemberId &&
							 f.EventId == model.EventId);
				}
				else
				{
					fees = uow.Fees.Where(
						f => feeCodesToRefund.Contains(f.FeeCodeId) &&
							 f.RodeoId == model.RodeoId &&
							 f.MemberId == model.MemberId &&
							 !f.Refunded &&
							 (f.EventId == model.EventId || f.FeeCodeId == FeeCodeIds.NominationFee));
				}

				var logs = new List<LogItem>();

				foreach (var f in fees)
				{
					// Keeps the state the fee had before this loop changes anything, because the
					// branches below depend on it.
					var refunded = f.Refunded;

					//reverse refunding mounts if contestant is still being turned out
					if ((eventsForMemberTurningOut || hasOtherEventsNotTurnedOut) &&
					    f.FeeCodeId == FeeCodeIds.NominationFee)
					{
						f.Refunded = false;

						// Only a fee that was actually refunded needs an offsetting positive
						// payment; otherwise clearing the flag is enough.
						if (refunded)
						{
							//reverse refunding of the entry fee in gather event
							LoggerService.Instance.Audit("ReverseRefundEventFee call", model);
							success = await this.ReverseRefundEventFee(f, model.TurnoutCodeId);
						}

						continue;
					}

					// Narrows to the most specific configuration in four steps. It first matches
					// fee code, card type, card level and payment option, then drops payment
					// option, then card level, then card type. Each later step runs only if the
					// one before it found nothing.
					var feeAdjustmentConfigForMemberCardTOCard =
						feeAdjustmentConfigurations.Where(
							x => x.FeeCodeId == f.FeeCodeId
								 && x.CardTypeId == member.CardTypeId
								 && x.CardLevelId == member.CardLevelId
								 && x.PaymentOptionId == member.PaymentOptionId).ToList();

					if (!feeAdjustmentConfigForMemberCardTOCard.Any())
					{
						// find the feeconfigurations for membercard and to card.
						feeAdjustmentConfigForMemberCardTOCard =
						feeAdjustmentConfigurations.Where(
							x => x.FeeCodeId == f.FeeCodeId
								 && x.CardTypeId == member.CardTypeId
								 && x.CardLevelId == member.CardLevelId).ToList();
					}

					if (!feeAdjustmentConfigForMemberCardTOCard.Any())
					{
						//find all generic for membercard and to card.
						feeAdjustmentConfigForMemberCardTOCard =
							feeAdjustmentConfigurations.Where(
								x => x.FeeCodeId == f.FeeCodeId
									&& x.CardTypeId == member.CardTypeId).ToList();
					}

					if (!feeAdjustmentConfigForMemberCardTOCard.Any())
					{
						//find last genereic for to card
						feeAdjustmentConfigForMemberCardTOCard = feeAdjustmentConfigurations.Where(
							x => x.FeeCodeId == f.FeeCodeId).ToList();
					}

					if (feeAdjustmentConfigForMemberCardTOCard.Any(sc => sc.EventId == model.EventId))
					{
						//since we want specifically the one with event id -- replace the old list, with the only one with the configs (this should only have one config, but just incase it doesn't we still get all the configs)
						feeAdjustmentConfigForMemberCardTOCard = feeAdjustmentConfigForMemberCardTOCard.Where(x => x.EventId == model.EventId).ToList();
					}
					else
					{
						// otherwise keep only the generic configs.
						feeAdjustmentConfigForMemberCardTOCard = feeAdjustmentConfigForMemberCardTOCard.Where(x => x.EventId.HasValue == false).ToList();
					}

					// All on an empty list is true, so a fee with no matching configuration is
					// treated as refundable.
					if (model.RefundFee)
					{
						if (feeAdjustmentConfigForMemberCardTOCard.All(x => x.Refundable) && !refunded && !hasOtherGos)
						{
							// Negative amount cancels the fee. For example, a 75 Entry fee
							// produces a payment of -75.
							var pm = new Payment
							         {
								         Amount = f.Amount*-1,
								         RodeoId = model.RodeoId,
								         MemberId = model.MemberId,
								         CreatedTime = DateTime.Now,
								         LastModifiedTime = DateTime.Now,
								         PaymentType = PaymentType.ReverseRefund,
								         Comment = $"{this.GetFeeDescription(f)} adjusted from TO: {model.TurnoutCodeId.GetDescription()}",
								         AssociatedFeeId = f.FeeId,
								         FeeRefundOverridden = model.RefundFee && !feeAdjustmentConfigurations.Any(x => x.Refundable)
							         };

							// Marks the fee so a repeat call with the same model skips it through
							// the refunded check above.
							f.Refunded = true;

							logs.Add(new LogItem
							         {
								         Message = $"Refunded contestant with memberId {model.MemberId} with amount {pm.Amount} with Comment {pm.Comment}, this refund {(model.RefundFee && feeAdjustmentConfigurations.Any(x => x.Refundable) ? "was not" : "was")} overriden",
								         Payment = pm
							         });

							uow.Payments.Add(pm);

							continue;
						}
					}

					// Two cases are left alone: a fee that was never refunded, and a refunded fee
					// that is still refundable under RefundFee. What remains is a refunded fee
					// that should no longer be refunded, and that one is reversed.
					if (!refunded || (model.RefundFee && feeAdjustmentConfigForMemberCardTOCard.All(x => x.Refundable)))
					{
						continue;
					}

					//must already have been refunded so reverse
					LoggerService.Instance.Audit("ReverseRefundEventFee call", model);
					success = await this.ReverseRefundEventFee(f, model.TurnoutCodeId);
				}

				// One save commits the new refund payments and the changed Refunded flags.
				await uow.SaveChangesAsync();

				LogLocal(logs);
			}
			catch (Exception ex)
			{
				HandleException(ex);
				success = false;
				throw;
			}

			return success;
		}

		/// <summary>
		/// Writes each item at Debug level with its payment and that payment's rodeo id.
		/// </summary>
		private static void LogLocal(List<LogItem> logs)
		{
			foreach (var l in logs)
			{
				LoggerService.Instance.Log(LogLevel.Debug, l.Message, l.Payment, l.Payment.RodeoId);
			}
		}

		/// <summary>
		/// Works on short-go stock fees for the given entries. It returns early when none of the
		/// entries' events uses AfterGo1Back or GoRounds. All entries are taken to share the rodeo
		/// of the first loaded entry.
		/// </summary>
		public async Task AddStockFeeForShortGosAsync(List<EventEntry> eventEntries, bool clearfee)
		{
			// A null or empty list exits before any store access.
			if (eventEntries == null || !eventEntries.Any()) return;

			var uow = this.UnitOfWork;

			var eventEntryIds = eventEntries.Select(e => e.EventEntryId).ToList();

			var eventEntriesWithCompEvent = await uow.EventEntries.Include(e => e.CompetitionEvent)
				.Where(e => eventEntryIds.Contains(e.EventEntryId)).ToListAsync();

			var goTypes = new[] { GoType.AfterGo1Back, GoType.GoRounds };
			if (eventEntriesWithCompEvent.All(e => !goTypes.Contains(e.CompetitionEvent.GoType)))
			{
				return;
			}

			var rodeoId = eventEntriesWithCompEvent.First().RodeoId;

			var memberIds = eventEntriesWithCompEvent
				.Where(e => e.MemberId > 0)
				.Select(e => e.MemberId).Distinct().ToList();

			// Loads every existing short-go stock fee for these members at the rodeo once, so the
			// loop below matches against memory.
			var existingFees = await uow.Fees.Where(f => f.FeeCodeId == FeeCodeIds.StockFeeForShortGo &&
														f.RodeoId == rodeoId &&
														memberIds.Contains(f.MemberId)).ToListAsync();

			var eventIds = eventEntriesWithCompEvent.Select(e => e.CompetitionEvent.EventId).Distinct().ToList();

			var eventFeeConfigs = await uow.EventFeeConfigurations.Where(
				x => x.RodeoId == rodeoId && eventIds.Contains(x.EventId) && x.FeeCodeId == FeeCodeIds.StockFeeForShortGo).ToListAsync();

			//cycle thru the event entries, create entries if they dont exist and delete them if they do (per cashier)
			foreach (var eventEntry in eventEntriesWithCompEvent)
			{
				// A member who already has a stock fee for this go type is skipped. When clearfee
				// is true, that fee is removed first.
				if (existingFees.Any(f => f.MemberId == eventEntry.MemberId && f.GoType == eventEntry.CompetitionEvent.GoType))
				{
					if (clearfee)
					{
						// There is a new requirement to combine Go1/After Go1 Back/Go Rounds and Ride Back. So we need
						// to clear the fee if one go type is changed to ride back.
						Fee feeToRemove =
							existingFees.Where(x => x.MemberId == eventEntry.MemberId && x.GoType == eventEntry.CompetitionEvent.GoType).FirstOrDefault();
						uow.Fees.Remove(feeToRemove);
					}

					continue;
				}

				// A new fee is built only when an existing stock fee for the same member and event
				// is found, but with a different go type. Its member and rodeo are copied from
				// that fee.
				var fee = existingFees.FirstOrDefault(f => 
				                                           f.FeeCodeId == FeeCodeIds.StockFeeForShortGo &&
				                                           f.MemberId == eventEntry.MemberId &&
				                                           f.EventId == eventEntry.CompetitionEvent.EventId);

				if (fee == null) continue;

				// The amount comes from the event's stock fee configuration, or 0 when the event
				// has none.
				var efconfig = eventFeeConfigs.FirstOrDefault(x => x.EventId == eventEntry.CompetitionEvent.EventId);

				var feeToAdd = new Fee
				               {
					               MemberId = fee.MemberId,
					               RodeoId = fee.RodeoId,
					               EventId = eventEntry.CompetitionEvent.EventId,
					               Amount = efconfig?.StockFeeForShortGoAmount ?? 0,
					               FeeCodeId = FeeCodeIds.StockFeeForShortGo,
					               GoType = eventEntry.CompetitionEvent.GoType
				               };

				uow.Fees.Add(feeToAdd);
			}

			// One save commits all additions and removals together.
			await uow.SaveChangesAsync();
		}

		/// <summary>
		/// Event-bound fee codes (GoFee, Entry, StockFeeForShortGo and MountMoney) are prefixed
		/// with the event id name. Other codes use only their description.
		/// </summary>
		private string GetFeeDescription(Fee fee)
		{
			return fee.FeeCodeId == FeeCodeIds.GoFee ||
					fee.FeeCodeId == FeeCodeIds.Entry ||
					fee.FeeCodeId == FeeCodeIds.StockFeeForShortGo ||
					fee.FeeCodeId == FeeCodeIds.MountMoney
					? $"{fee.EventId.ToString()} {fee.FeeCodeId.GetDescription()}"
					: fee.FeeCodeId.GetDescription();
		}

		/// <summary>
		/// Requires positive rodeo, member and event ids and throws ArgumentException naming the
		/// first one that fails.
		/// </summary>
		private static void ValidateRefundEventFeesModel(RefundEventFeesModel model)
		{
			if (model.RodeoId <= 0)
			{
				throw new ArgumentException("Invalid Rodeo ID", nameof(model.RodeoId));
			}

			if (model.MemberId <= 0)
			{
				throw new ArgumentException("Invalid Member ID", nameof(model.MemberId));
			}

			if (model.EventId <= 0)
			{
				throw new ArgumentException("Invalid Event ID", nameof(model.EventId));
			}
		}

		/// <summary>
		/// Runs synchronously. Card type and card level must match exactly, so the Unknown defaults
		/// return only configurations stored with Unknown. Mount money configurations are always
		/// left out.
		/// </summary>
		public List<EventFeeConfiguration> GetAvailableFeesByEvents(int RodeoId, List<EventIds> EventIds, CardTypeIds CardTypeId = CardTypeIds.Unknown, CardLevelIds CardLevelId = CardLevelIds.Unknown)
		{
			var eventFeeConfigs = UnitOfWork.EventFeeConfigurations.Where(
				x => x.RodeoId == RodeoId
				     && EventIds.Contains(x.EventId)
				     && x.CardLevelId == CardLevelId
				     && x.CardTypeId == CardTypeId
				     && x.FeeCodeId != FeeCodeIds.MountMoney).ToList();
			return eventFeeConfigs;
		}

		/// <summary>
		/// Sets the member's nomination fee to the highest nomination amount configured among the
		/// events they have not turned out of. Non-positive ids exit at once.
		/// </summary>
		public async Task UpdateProcomFeeAsync(int rodeoId, int memberId)
		{
			if (rodeoId <= 0 || memberId <= 0) return;

			var uow = UnitOfWork;

			// Events this member was turned out of with a payoff-adjusting code; these events no
			// longer count toward the nomination fee.
			var turnoutEvents = await uow.EventEntries.Include(e => e.TurnoutData).Include(e => e.CompetitionEvent).Where(
				e => e.RodeoId == rodeoId
					 && e.MemberId == memberId
					 && e.TurnoutCodeId != null
					 && e.TurnoutData.AdjustsPayoff
					 && e.CompetitionEvent.EventId != 0)
				.Select(e => e.CompetitionEvent.EventId).ToListAsync();

			// Contestant events without an event id are kept, alongside those not in the
			// turned-out list.
			var events = await uow.ContestantEvents
				.Where(
					ce => ce.RodeoId == rodeoId && ce.MemberId == memberId &&
						   (!ce.EventId.HasValue || !turnoutEvents.Contains(ce.EventId.Value)))
				.Select(ce => ce.EventId).ToListAsync();

			// Highest configured nomination amount wins. Example: configurations of 150 and 200
			// give 200.
			var fee = uow.EventFeeConfigurations.Where(
				f => f.RodeoId == rodeoId
				     && f.FeeCodeId == FeeCodeIds.NominationFee
				     && events.Contains(f.EventId))
				.OrderByDescending(m => m.Amount).FirstOrDefault();

			var fieldEntry = await uow.Fees.FirstOrDefaultAsync(
				f => f.RodeoId == rodeoId
					 && f.MemberId == memberId
					 && f.FeeCodeId == FeeCodeIds.NominationFee);

			// Nothing is created when the member has no nomination fee, and nothing is saved when
			// the amount already matches. When the amount changes, the fee is also moved to the
			// event of the winning configuration.
			if (fee != null && fieldEntry != null && fieldEntry.Amount != fee.Amount)
			{
				fieldEntry.Amount = fee.Amount;
				fieldEntry.EventId = fee.EventId;

				await uow.SaveChangesAsync();
			}
		}
	}
}
