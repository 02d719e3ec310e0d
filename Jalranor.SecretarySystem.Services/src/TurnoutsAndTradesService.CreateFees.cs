using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Services
{
    public partial class TurnoutsAndTradesService : ServiceBase, ITurnoutsAndTradesService
    {
        private async Task CreateFees(int rodeoId, Member member, EventIds eventId)
        {
            if (member.CardLevelId == null)
            {
                throw new Exception($"Card level not defined for member (ID:{member.MemberId}).");
            }

            // Rodeo secretaries are priced as Active members, so the fee configuration is looked
            // up under the Active card type.
            var cardType = member.CardTypeId == CardTypeIds.Rodeo_Secretary
                ? CardTypeIds.Active
                : member.CardTypeId;

            var cardTypes = new List<CardTypeIds>()
            {
                cardType
            };

            var cardLevels = new List<CardLevelIds>()
            {
                member.CardLevelId.Value
            };

            var fees = await this.EventFeeConfigurationService.GetAll(rodeoId, eventId, cardTypes, cardLevels);
            // An event with no configured fees for this card type and level fails rather than
            // entering the member free.
            if (!fees.Any())
            {
                throw new Exception($"No applicable fees were found. MemberId: {member.MemberId} EventId: {eventId}");
            }

            var userFees =
                await this.FeeMaintenanceService.GetFeesForContestant(rodeoId, member.MemberId, false);

            // Judge fees are never created here.
            var newFees = fees.Where(x => x.FeeCodeId != FeeCodeIds.Judge);

            foreach (var fee in newFees)
            {
                if (fee.FeeCodeId.Equals(FeeCodeIds.Secretary))
                {
                    // A Secretary fee is charged once per contestant per rodeo. It is skipped if
                    // one already exists; with no fee record at all, it is added.
                    if (userFees != null && userFees.Fees.Any(f => f.FeeCodeId == FeeCodeIds.Secretary))
                        continue;
                }

                var newFee = new Fee
                {
                    MemberId = member.MemberId,
                    Amount = fee.Amount,
                    EventId = eventId,
                    FeeCodeId = fee.FeeCodeId,
                    RodeoId = rodeoId
                };

                await this.FeeMaintenanceService.AddFee(newFee);
            }
        }
    }
}
