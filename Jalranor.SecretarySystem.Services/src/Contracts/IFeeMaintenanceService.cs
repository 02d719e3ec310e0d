/*
 * Declares fee and payment operations for a contestant at a rodeo: reading fee totals, the last
 * payment and the back number, adding payments, fees and mount money, voiding payments, and
 * refunding event fees or reversing those refunds. Refund and reverse calls return a bool, and
 * most come in overloads with and without a list of fee codes.
 */
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    public interface IFeeMaintenanceService
    {
        /// <summary>
        /// Both overloads return a ContestantFeeModel, but the Rodeo-entity form takes contestantId
        /// first while the id form takes rodeoId first.
        /// </summary>
        Task<ContestantFeeModel> GetFeesForContestant(int contestantId, Rodeo rodeo, bool includeTurnedOutFees);

        Task<ContestantFeeModel> GetFeesForContestant(int rodeoId, int contestantId, bool includeTurnedOutFees);

        Payment GetLastPayment(int rodeoId, int memberId);

        Task<string> GetBackNumber(int rodeoId, int memberId);

        Task<int> AddPayment(Payment payment);

        Task AddFee(Fee fee);

        Task VoidPayment(VoidPaymentModel model);

        Task AddMountMoney(MountMoneyModel model);

        Task<bool> RefundEventFees(RefundEventFeesModel model);
        Task<bool> ReverseRefundEventFees(RefundEventFeesModel model);
        Task<bool> ReverseRefundEventFees(RefundEventFeesModel model, List<FeeCodeIds> feeCodesToReverse);
        /// <summary>
        /// Works on a single Fee; turnoutCodeId and newEventId default to their Unknown values.
        /// </summary>
        Task<bool> ReverseRefundEventFee(Fee fee, TurnoutCodeIds turnoutCodeId = TurnoutCodeIds.Unknown, EventIds newEventId = EventIds.Unknown);
        Task<bool> RefundEventFees(RefundEventFeesModel model, List<FeeCodeIds> feeCodesToRefund);

        Task AddStockFeeForShortGosAsync(List<EventEntry> eventEntries, bool clearfee);

        /// <summary>
        /// CardTypeId and CardLevelId default to Unknown.
        /// </summary>
        List<EventFeeConfiguration> GetAvailableFeesByEvents(int RodeoId, List<EventIds> EventIds, CardTypeIds CardTypeId = CardTypeIds.Unknown, CardLevelIds CardLevelId = CardLevelIds.Unknown);

        Task UpdateProcomFeeAsync(int rodeoId, int memberId);

    }
}
