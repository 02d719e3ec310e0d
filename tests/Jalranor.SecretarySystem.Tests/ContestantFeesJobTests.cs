/*
 * Walks the contestant fee dialog's service calls in the order the dialog makes them, reloading
 * the fee data after each step and checking the balance. A rodeo is seeded with one member entered
 * in BB and one 150 entry fee configured for that event and the member's card. Adding the offered
 * fee raises the balance from 0 to 150, and 50 of mount money raises it to 200. Paying 200 brings
 * it to 0 with total payments of 200. Voiding that payment removes the payment row and brings the
 * balance back to 200.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using Xunit;

namespace Jalranor.SecretarySystem.Tests
{
    /// <summary>
    /// The contestant's "Fees" dialog (FeeMaintenanceViewModel): a fee added through AddFees, mount
    /// money (MountMoneyViewModel), a payment, then voiding it (VoidPaymentViewModel), with the
    /// balance the dialog shows after each reload.
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class ContestantFeesJobTests
    {
        [Fact]
        public async Task FeesAndPayments_AddFeeMountMoneyPayAndVoid()
        {
            TestDatabase.CreateFresh();
            AppServices.Create();
            int rodeoId, adaId;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // The test relies on the fresh database holding a season with id 1.
                var rodeo = unitOfWork.Rodeos.Add(new Rodeo { RodeoSeasonId = 1, Name = "Fee Rodeo", StartDate = new DateTime(2024, 7, 4), EndDate = new DateTime(2024, 7, 4) });
                // The rodeo is saved first because the member and the other rows take
                // rodeo.RodeoId as a plain value, and the id exists only after this save.
                unitOfWork.SaveChanges();
                // The card type and level match the fee configuration below, so exactly one fee is
                // offered for BB.
                var ada = unitOfWork.Members.Add(new Member { RodeoId = rodeo.RodeoId, FirstName = "Ada", LastName = "Zane", MemberNumber = 11, OrganizationId = OrganizationIds.JALRANOR, CardTypeId = CardTypeIds.JALRANORCard, CardLevelId = CardLevelIds.CardFull, Active = true });
                // The contestant number 7 is what GetBackNumber returns as "7".
                unitOfWork.ContestantEvents.Add(new ContestantEvent { RodeoId = rodeo.RodeoId, Member = ada, EventId = EventIds.BB, ContestantNumber = 7 });
                unitOfWork.EventFeeConfigurations.Add(new EventFeeConfiguration { RodeoId = rodeo.RodeoId, EventId = EventIds.BB, FeeCodeId = FeeCodeIds.Entry, CardTypeId = CardTypeIds.JALRANORCard, CardLevelId = CardLevelIds.CardFull, Amount = 150m });
                unitOfWork.SaveChanges();
                (rodeoId, adaId) = (rodeo.RodeoId, ada.MemberId);
            }
            // These resolve only because AppServices.Create has already pointed IoC at the
            // container.
            var feeMaintenanceService = IoC.Get<IFeeMaintenanceService>();
            var eventService = IoC.Get<IEventService>();

            // LoadDataAsync and SetContestant.
            var data = await feeMaintenanceService.GetFeesForContestant(rodeoId, adaId, true);
            // Before any fee is added the balance is 0, and the events text lists the member's one
            // event, BB.
            Assert.Equal((0m, "BB", "C"), (data.Balance, data.Events, data.Contestant.CardType.LegacyPrefix));
            Assert.Equal("7", await feeMaintenanceService.GetBackNumber(data.Contestant.RodeoId, data.Contestant.MemberId));

            // AddFees: the fees configured for the contestant's events and card.
            var events = await eventService.GetContestantEvents(rodeoId, adaId);
            // Assert.Single fails if the configuration offers anything other than the one 150 fee.
            // CardLevelId.Value throws if the contestant has no card level.
            var offered = Assert.Single(feeMaintenanceService.GetAvailableFeesByEvents(rodeoId, events.Select(e => e.EventId).ToList(), data.Contestant.CardTypeId, data.Contestant.CardLevelId.Value));
            // The fee copies the offered amount, so the balance becomes 150.
            await feeMaintenanceService.AddFee(new Fee { MemberId = adaId, Amount = offered.Amount, EventId = offered.EventId, FeeCodeId = offered.FeeCodeId, RodeoId = rodeoId });
            Assert.Equal(150m, (await feeMaintenanceService.GetFeesForContestant(rodeoId, adaId, true)).Balance);

            // MountMoney, on the event the dialog preselects.
            var mountEvent = (await eventService.GetContestantEvents(rodeoId, adaId)).First();
            // Adding 50 on the BB event takes the balance from 150 to 200.
            await feeMaintenanceService.AddMountMoney(new MountMoneyModel { Amount = 50m, ContestantId = adaId, RodeoId = rodeoId, EventId = mountEvent.EventId });
            data = await feeMaintenanceService.GetFeesForContestant(rodeoId, adaId, true);
            Assert.Equal(200m, data.Balance);
            // The mount money row's comment is the event code followed by "Mount Money".
            Assert.Contains(data.FinancialItems, i => i.Comments == "BB Mount Money" && i.Amount == 50m);

            // SavePayment of the balance; the receipt prints the last payment.
            var paymentId = await feeMaintenanceService.AddPayment(new Payment { Amount = data.Balance, MemberId = adaId, RodeoId = rodeoId, PaymentType = PaymentType.Payment, PaymentMethod = PaymentMethodType.Cash, CreatedTime = DateTime.Now, LastModifiedTime = DateTime.Now });
            // The receipt uses GetLastPayment, which must return the payment just added.
            Assert.Equal(paymentId, feeMaintenanceService.GetLastPayment(rodeoId, adaId).PaymentId);
            data = await feeMaintenanceService.GetFeesForContestant(rodeoId, adaId, true);
            // Paying the whole 200 leaves a balance of 0 (200 - 200).
            Assert.Equal((0m, 200m), (data.Balance, data.TotalPayments));

            // Void the payment row: it is no longer a payment, and the fees are owed again.
            var paymentRow = data.FinancialItems.Single(i => i.FinancialItemType == FinancialItemType.Payment);
            // The payment id is taken from the row's Item, which for a payment row is cast to
            // Payment.
            await feeMaintenanceService.VoidPayment(new VoidPaymentModel { PaymentId = ((Payment)paymentRow.Item).PaymentId, Comments = "VOIDED Payment" });
            data = await feeMaintenanceService.GetFeesForContestant(rodeoId, adaId, true);
            Assert.DoesNotContain(data.FinancialItems, i => i.FinancialItemType == FinancialItemType.Payment);
            // Once the payment is voided it counts no longer, so the 200 of fees is owed again.
            Assert.Equal(200m, data.Balance);
        }
    }
}
