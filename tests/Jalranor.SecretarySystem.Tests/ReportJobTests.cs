/*
 * Runs reports through IReportService against a freshly seeded draw and checks the rows each data
 * set returns. AddDraw seeds one rodeo with one performance and one bareback go holding two drawn
 * contestants. Each report test fills the report's parameters, then calls GetReportData for each
 * data set that DataSetNames reads from the .rdlc files in ReportsFolder. One test checks that
 * each data set name in each .rdlc matches the row type name of a registered IDataSource. Another
 * stores e-mail report groups and sends a message through the notification client, then finds that
 * message as a JSON file in the mail folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Xml.Linq;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Data;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Jalranor.SecretarySystem.Services.Reporting;
using Jalranor.SecretarySystem.Services.Reporting.DataSources;
using Microsoft.Reporting.WinForms;
using Newtonsoft.Json;
using Xunit;

namespace Jalranor.SecretarySystem.Tests
{
    /// <summary>
    /// Reports: the report screen runs a report as ReportViewModel does (the report row, its
    /// parameters filled for the active rodeo and the picked event, go and performance, then the
    /// rows of each data set its embedded .rdlc names); the e-mail reports keep a rodeo's report
    /// groups and send a report to the central server.
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class ReportJobTests
    {
        [Fact]
        public async Task ReportScreen_JudgesSheetReport_ListsTheDrawOfTheSelectedGo()
        {
            TestDatabase.CreateFresh();
            AppServices.Create();
            var (rodeoId, competitionId) = AddDraw();
            var reportService = IoC.Get<IReportService>();

            // ReportName, then Run: the picker's rodeo, event, go and performance.
            var report = reportService.GetReportByName("JudgesSheetReport.rdlc");
            // Each parameter is set by name, and any parameter not named below is set to null.
            foreach (var parameter in report.Parameters)
            {
                // Only the last branch is cast to object, which gives the chained conditional a
                // single type. EventSelectionIds.BB and go 1 select the seeded go.
                parameter.Value = parameter.Name == "@RodeoId" ? rodeoId
                    : parameter.Name == "@EventSelectionId" ? EventSelectionIds.BB
                    : parameter.Name == "@GoNumber" ? 1
                    : parameter.Name == "@CompetitionId" ? (object)competitionId : null;
            }

            // The rows are keyed by data set name, which is how the report reads them.
            var data = new Dictionary<string, IEnumerable>();
            foreach (var source in DataSetNames("JudgesSheetReport.rdlc"))
            {
                data[source] = await reportService.GetReportData(report, source);
            }

            // The rodeo data set yields exactly one row, for the seeded rodeo.
            Assert.Equal("Report Rodeo", Assert.Single(data["RodeoData"].Cast<RodeoData>()).RodeoName);
            var rows = data["JudgesSheetData"].Cast<JudgesSheetData>().ToList();
            // Positions come back as text, in running order from CompetitionPosition 1 and 2.
            Assert.Equal(new[] { "1", "2" }, rows.Select(r => r.Position));
            Assert.Equal(new[] { "Jo Rider", "Al Roper" }, rows.Select(r => r.PublishName));
            // ContestantNumber was seeded as 6 + position, which gives 7 and 8.
            Assert.Equal(new[] { "7", "8" }, rows.Select(r => r.ContestantNumber));
            Assert.Equal("B1", rows[0].Brand);
            // Only the first entry was given stock, so the second row has no brand.
            Assert.Null(rows[1].Brand);
        }

        [Fact]
        public async Task ReportScreen_PaidFeesReport_TakesTheDatesAsTheParameterBoxGivesThem()
        {
            TestDatabase.CreateFresh();
            AppServices.Create();
            var (rodeoId, _) = AddDraw();
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // The payments go to the first seeded contestant, found by first name.
                var memberId = unitOfWork.Members.Single(m => m.RodeoId == rodeoId && m.FirstName == "Jo").MemberId;
                // Payments fall on days 1, 9 and 12, and each Amount equals its day, so a total
                // shows which days were counted.
                foreach (var day in new[] { 1, 9, 12 })
                {
                    // The month and year match the date parameters below; only the day decides
                    // whether a payment falls in range.
                    unitOfWork.Payments.Add(new Payment { RodeoId = rodeoId, MemberId = memberId, Amount = day, PaymentType = PaymentType.Payment, PaymentMethod = PaymentMethodType.Cash, CreatedTime = new DateTime(2025, 5, day, 14, 0, 0), LastModifiedTime = DateTime.Now });
                }
                unitOfWork.SaveChanges();
            }
            var reportService = IoC.Get<IReportService>();

            // The dates as typed in the report screen's parameter boxes: text.
            var report = reportService.GetReportByName("PaidFeesReport.rdlc");
            report.Parameters.Single(p => p.Name == "@RodeoId").Value = rodeoId;
            // The dates are passed as text, as the parameter boxes give them, so GetReportData has
            // to turn them into dates.
            report.Parameters.Single(p => p.Name == "@FromDate").Value = "2025-05-05";
            report.Parameters.Single(p => p.Name == "@ToDate").Value = "2025-05-10";

            var row = Assert.Single((await reportService.GetReportData(report, "PaidFeesData")).Cast<PaidFeesData>());
            // Only the day-9 payment falls between day 5 and day 10, so Cash is 9, and ToDate
            // comes back as day 10 at midnight.
            Assert.Equal((9m, new DateTime(2025, 5, 10)), (row.Cash, row.ToDate));
        }

        /// <summary>
        /// The report viewer shows #Error in a field whose value can't be read (the circuit code
        /// of a contestant with no circuit) and renders the rest of the report.
        /// </summary>
        [Fact]
        public async Task ReportScreen_ContestantListReport_RendersEveryContestant_WithErrorInTheFieldThatFails()
        {
            TestDatabase.CreateFresh();
            AppServices.Create();
            var (rodeoId, _) = AddDraw();
            var reportService = IoC.Get<IReportService>();

            // Run with the contestant filter's default options, then the viewer's tables.
            var report = reportService.GetReportByName("ContestantListReport.rdlc");
            report.Parameters.Single(p => p.Name == "@RodeoId").Value = rodeoId;
            // All three options are true, so contestants are included whether they have no events,
            // turnouts or no turnouts.
            report.Parameters.Add(new ReportParameter { Name = "@SelectedOptions", Value = new Dictionary<string, bool> { { "Include Contestants with No Events", true }, { "Include Contestants with Turnouts", true }, { "Include Contestants with NO Turnouts", true } } });
            var tables = new List<ReportTable>();
            foreach (var source in DataSetNames("ContestantListReport.rdlc"))
            {
                // ReportTable.From builds the columns and rows from a ReportDataSource made of the
                // data set name and its rows.
                tables.Add(ReportTable.From(new ReportDataSource(source, await reportService.GetReportData(report, source))));
            }

            var table = tables.Single(t => t.Name == "ContestantListData");
            // Names come in last-name-first form, in the order of the seeded members.
            Assert.Equal(new[] { "Rider, Jo", "Roper, Al" }, table.Rows.Select(r => r[table.Columns.IndexOf("ContestantName")]));
            // Neither contestant has a circuit, so each CircuitCode cell holds #Error while the
            // other cells are still filled.
            Assert.All(table.Rows, r => Assert.Equal("#Error", r[table.Columns.IndexOf("CircuitCode")]));
            // The rendered lines must still include the contestant table, which shows that the
            // failing field does not stop the report.
            Assert.Contains(new ReportRenderer(report.Title, tables).Lines(), l => l.StartsWith("ContestantListData"));
        }

        /// <summary>
        /// ReportService finds a report's data source by the name of the rows' class, so every data
        /// set of a shipped report definition must be such a name.
        /// </summary>
        [Fact]
        public void EveryReportDefinition_NamesDataSetsTheReportServiceServes()
        {
            // The container registers the data sources that IoC.GetAll returns below.
            AppServices.Create();
            // Each data source is named by its row type's class name, which is the name a report's
            // data set must use.
            var served = IoC.GetAll<IDataSource>().Select(d => d.DataType.Name).ToList();
            var files = Directory.GetFiles(ReportsFolder(), "*.rdlc");

            // Without this check an empty folder would let the All check below pass with nothing
            // tested.
            Assert.NotEmpty(files);
            Assert.All(files.SelectMany(f => DataSetNames(Path.GetFileName(f))), name => Assert.Contains(name, served));
        }

        [Fact]
        public async Task EmailReports_SaveKeepsTheCheckedReports_AndAReportMailReachesTheServer()
        {
            TestDatabase.CreateFresh();
            AppServices.Create();
            var (rodeoId, _) = AddDraw();
            var settingService = IoC.Get<IEmailReportSettingService>();
            // Takes the first three report ids for a standard rodeo, matching the seeded rodeo's
            // type. Indexing reportIds[2] below needs at least three.
            var reportIds = IoC.Get<IReportService>().GetReports((int)RodeoTypeIds.Standard, true).Select(r => r.ReportId).Take(3).ToList();

            // Add, then Save with two reports checked; then Save again with the second unchecked
            // and the third checked.
            var saved = await settingService.AddOrUpdate(new EmailReportSetting { RodeoId = rodeoId, ReportGroupName = "Committee", RecipientList = "chair@rodeo.example" });
            // The first save subscribes the group to the first two reports.
            await settingService.SetSubscriptions(saved.EmailReportSettingId, reportIds.Take(2).ToList());
            // The second call replaces the whole set, so afterwards the group holds the first and
            // third reports but not the second.
            await settingService.SetSubscriptions(saved.EmailReportSettingId, new List<int> { reportIds[0], reportIds[2] });

            var group = Assert.Single(await settingService.GetByRodeoAsync(rodeoId));
            Assert.Equal("chair@rodeo.example", group.RecipientList);
            // Both sides are sorted, so the comparison does not depend on the order the service
            // returns.
            Assert.Equal(new[] { reportIds[0], reportIds[2] }.OrderBy(i => i),
                (await settingService.GetByEmailReportSettingAsync(group.EmailReportSettingId)).Select(s => s.ReportId).OrderBy(i => i));

            // The report screen's Email: the rendered report goes to the central server to be sent.
            var mailFolder = Path.Combine(CentralWebApi.DataFolder, "mail");
            // A new GUID in the subject singles out this message among mail files left by earlier
            // runs.
            var subject = "Judges Sheet Report " + Guid.NewGuid().ToString("N");
            IoC.Get<INotificationApiClient>().PostSendEmailMessage(new EmailMessageModel
            {
                Subject = subject,
                Message = "Attached is the Judges Sheet Report for the Report Rodeo.",
                Recipients = new List<EmailRecipientModel> { new EmailRecipientModel { EmailAddress = group.RecipientList } },
                Attachments = new List<EmailAttachmentModel> { new EmailAttachmentModel { FileName = "Judges Sheet Report.pdf", File = new byte[] { 37, 80, 68, 70 } } }
            });
            // Each file in the mail folder is read as a JSON EmailMessageModel. Single requires
            // exactly one message with this subject.
            var mail = Directory.GetFiles(mailFolder)
                .Select(f => JsonConvert.DeserializeObject<EmailMessageModel>(File.ReadAllText(f)))
                .Single(m => m.Subject == subject);
            Assert.Equal("chair@rodeo.example", Assert.Single(mail.Recipients).EmailAddress);
            // The attachment bytes must arrive unchanged after the JSON round trip.
            Assert.Equal(new byte[] { 37, 80, 68, 70 }, Assert.Single(mail.Attachments).File);

            // Delete takes the group's subscriptions with it.
            await settingService.DeleteEmailReportSettingAsync(group.EmailReportSettingId);
            // Both the group and its subscriptions must be gone after the delete.
            Assert.Empty(await settingService.GetByRodeoAsync(rodeoId));
            Assert.Empty(await settingService.GetByEmailReportSettingAsync(group.EmailReportSettingId));
        }

        /// <summary>
        /// The data set names of a report definition of 001's Reports folder, as the report viewer
        /// reads them from the embedded .rdlc.
        /// </summary>
        private static IEnumerable<string> DataSetNames(string reportName)
        {
            // Only DataSet elements directly under DataSets are counted. Matching on LocalName
            // ignores the XML namespace of the .rdlc, and a missing Name attribute gives null.
            return XDocument.Load(Path.Combine(ReportsFolder(), reportName)).Descendants()
                .Where(e => e.Name.LocalName == "DataSet" && e.Parent?.Name.LocalName == "DataSets")
                .Select(e => (string)e.Attribute("Name"))
                .ToList();
        }

        /// <summary>
        /// CallerFilePath fills thisFile with the path of this source file, so the folder is found
        /// from the source tree and not from the working directory.
        /// </summary>
        private static string ReportsFolder([CallerFilePath] string thisFile = "")
        {
            // Goes up two levels from the test file's folder, then into the client project's
            // Reports folder.
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "..", "..", "Jalranor.SecretarySystem.Client", "Reports"));
        }

        /// <summary>
        /// A rodeo with one bareback go of one performance: two contestants drawn, the first on
        /// the contractor's horse B1.
        /// </summary>
        private static (int rodeoId, int competitionId) AddDraw()
        {
            // The rodeo, performance, go, contractor and stock are saved first; members are then
            // saved one by one as their ids are needed.
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // RodeoTypeId Standard matches the rodeo type whose reports the e-mail test lists.
                var rodeo = unitOfWork.Rodeos.Add(new Rodeo { RodeoSeasonId = 1, Name = "Report Rodeo", RodeoTypeId = RodeoTypeIds.Standard, StartDate = new DateTime(2024, 6, 1), EndDate = new DateTime(2024, 6, 2) });
                var competition = unitOfWork.Competitions.Add(new Competition { Rodeo = rodeo, CompetitionType = CompetitionType.Performance, CompetitionNumber = "1", Description = "Perf 1", SequenceNumber = 1, StartDate = new DateTime(2024, 6, 1, 19, 0, 0) });
                var competitionEvent = unitOfWork.CompetitionEvents.Add(new CompetitionEvent { Rodeo = rodeo, Competition = competition, EventId = EventIds.BB, GoNumber = 1, GoType = GoType.LongGo });
                var contractor = unitOfWork.StockContractors.Add(new Contractor { Name = "Zed Rodeo Co", Initials = "ZZ" });
                var stock = unitOfWork.Stock.Add(new Stock { Brand = "B1", Name = "Horse B1", EventId = EventIds.BB, Contractor = contractor, AnimalTypeId = AnimalTypeIds.Horse, Active = true });
                // This save sets rodeo.RodeoId, which the members and contestant events below use
                // by id.
                unitOfWork.SaveChanges();
                // position starts at 0 and is raised at the top of the loop, so the first
                // contestant gets 1.
                var position = 0;
                foreach (var (first, last) in new[] { ("Jo", "Rider"), ("Al", "Roper") })
                {
                    position++;
                    // MemberNumber is 10 + position, so the members are 11 and 12. PublishName
                    // joins first and last name, which the judges sheet rows show.
                    var member = unitOfWork.Members.Add(new Member { CardTypeId = CardTypeIds.JALRANORCard, RodeoId = rodeo.RodeoId, FirstName = first, LastName = last, PublishName = first + " " + last, MemberNumber = 10 + position });
                    // Saved at once so that member.MemberId is set before the ContestantEvent uses
                    // it.
                    unitOfWork.SaveChanges();
                    unitOfWork.ContestantEvents.Add(new ContestantEvent { RodeoId = rodeo.RodeoId, MemberId = member.MemberId, EventId = EventIds.BB, ContestantNumber = 6 + position, GoNumber = 1 });
                    // Only position 1 gets the stock B1; the second entry has none, which the
                    // judges sheet test checks as a null brand.
                    unitOfWork.EventEntries.Add(new EventEntry { Rodeo = rodeo, CompetitionEvent = competitionEvent, Member = member, CompetitionPosition = position, GoPosition = position, Stock = position == 1 ? stock : null });
                }

                unitOfWork.SaveChanges();
                // The id returned is the competition's (the performance), not the competition
                // event's, because the report takes @CompetitionId.
                return (rodeo.RodeoId, competition.CompetitionId);
            }
        }
    }
}
