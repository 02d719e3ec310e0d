using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Xunit;
using Xunit.Abstractions;

namespace Jalranor.SecretarySystem.Tests
{
    [Collection(TestDatabase.Collection)]
    public class ZzTmpReportSmoke
    {
        private readonly ITestOutputHelper _out;
        public ZzTmpReportSmoke(ITestOutputHelper o) { _out = o; }

        [Fact]
        public async Task Smoke()
        {
            TestDatabase.CreateFresh();
            AppServices.Create();
            int rodeoId, paymentId;
            using (var uow = new SecretarySystemUnitOfWork())
            {
                var rodeo = uow.Rodeos.Add(new Rodeo { RodeoSeasonId = 1, Name = "R", RodeoCity = "Cody", StartDate = DateTime.Today, EndDate = DateTime.Today, UseTagNumber = true });
                uow.SaveChanges();
                rodeoId = rodeo.RodeoId;
                var member = uow.Members.Add(new Member { RodeoId = rodeoId, FirstName = "Jo", LastName = "Rider", MemberNumber = 12, CardTypeId = uow.CardTypes.First().CardTypeId });
                var competition = uow.Competitions.Add(new Competition { Rodeo = rodeo, CompetitionType = CompetitionType.Performance, CompetitionNumber = "1", Description = "Perf 1" });
                var ce = uow.CompetitionEvents.Add(new CompetitionEvent { Rodeo = rodeo, Competition = competition, EventId = EventIds.BB, GoNumber = 1, GoType = GoType.LongGo });
                var contractor = uow.StockContractors.Add(new Contractor { Name = "C", Initials = "CC" });
                var stock = uow.Stock.Add(new Stock { Name = "Horse", Brand = "X1", EventId = EventIds.BB, Contractor = contractor });
                uow.SaveChanges();
                uow.RodeoStock.Add(new RodeoStock { RodeoId = rodeoId, StockId = stock.StockId, EventId = EventIds.BB, TagNumber = 7 });
                uow.EventEntries.Add(new EventEntry { Rodeo = rodeo, CompetitionEvent = ce, MemberId = member.MemberId, StockId = stock.StockId, CompetitionPosition = 1, GoPosition = 1, TurnoutCodeId = TurnoutCodeIds.DrawOut });
                uow.RerideEntries.Add(new RerideEntry { Rodeo = rodeo, CompetitionEvent = ce, StockId = stock.StockId, RerideNumber = 1 });
                uow.ContestantEvents.Add(new ContestantEvent { RodeoId = rodeoId, MemberId = member.MemberId, EventId = EventIds.BB, ContestantNumber = 101, Unofficial = true, CompetitionEventId = ce.CompetitionEventId });
                uow.Fees.Add(new Fee { RodeoId = rodeoId, MemberId = member.MemberId, FeeCodeId = FeeCodeIds.Entry, EventId = EventIds.BB, Amount = 100m });
                uow.Fees.Add(new Fee { RodeoId = rodeoId, MemberId = member.MemberId, FeeCodeId = FeeCodeIds.StockCharge, EventId = EventIds.BB, Amount = 10m });
                var p = uow.Payments.Add(new Payment { RodeoId = rodeoId, MemberId = member.MemberId, Amount = 50m, PaymentMethod = PaymentMethodType.Cash, CreatedTime = DateTime.Now, LastModifiedTime = DateTime.Now });
                uow.SaveChanges();
                paymentId = p.PaymentId;
            }
            var rs = IoC.Get<IReportService>();
            try { var d = await new Jalranor.SecretarySystem.Services.Reporting.DataSources.RecapPayoffDataSource().GetData(new Report { Parameters = new List<ReportParameter> { new ReportParameter { Name = "@RodeoId", Value = rodeoId } } }); } catch (Exception e) { _out.WriteLine(e.ToString()); }
            var names = new[] { "JudgesSheetData", "GoHeaderData", "GoPayoffData", "ContestantReleaseData", "StockChargeSummaryData", "PaidFeesData", "PositionData", "RodeoData", "StockListData", "UnpaidFeesData", "WalkupUnofficialData", "CreditDueData", "PaymentReceiptData", "ContractPersonnelData", "TopGunData", "GoRoundData", "RecapPayoffData" };
            foreach (var n in names)
            {
                var report = new Report { Name = "x", Parameters = new List<ReportParameter>
                {
                    new ReportParameter { Name = "@RodeoId", Value = (int?)rodeoId },
                    new ReportParameter { Name = "@EventSelectionId", Value = (EventSelectionIds?)EventSelectionIds.BB },
                    new ReportParameter { Name = "@GoNumber", Value = (int?)1 },
                    new ReportParameter { Name = "@CompetitionId", Value = null },
                    new ReportParameter { Name = "@EventSelections", Value = new object[] { EventSelectionIds.BB } },
                    new ReportParameter { Name = "@OrderBy", Value = "Brand" },
                    new ReportParameter { Name = "@PaymentId", Value = paymentId.ToString() },
                    new ReportParameter { Name = "@DisplayComment", Value = true },
                    new ReportParameter { Name = "@PlaceCount", Value = 3 },
                    new ReportParameter { Name = "@WhatIf", Value = false },
                } };
                try
                {
                    var data = await rs.GetReportData(report, n);
                    var list = data?.Cast<object>().ToList();
                    _out.WriteLine($"{n}: {(list == null ? "NULL" : list.Count.ToString())}");
                    if (list != null) foreach (var o in list.Take(3)) _out.WriteLine("   " + string.Join("; ", o.GetType().GetProperties().Select(pp => { try { return pp.Name + "=" + pp.GetValue(o); } catch { return pp.Name + "=!"; } })));
                }
                catch (Exception e) { _out.WriteLine($"{n}: EXC {e.GetType().Name} {e.Message} {e.InnerException?.Message}"); }
            }
        }
    }
}
