namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    #region

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;
    using System.Threading.Tasks;

    using Caliburn.Micro;

    using Contracts;

    using Data.Local.Contracts;
    using Data.Local.Entity;

    using Jalranor.Common.Enum;

    #endregion

    /// <summary>
    /// Builds the header rows of the day money report from the rodeo's event configuration, fees
    /// and entries and the report parameters.
    /// </summary>
    internal class DayMoneyHeaderDataSource : IDataSource
    {
        public Type DataType
        {
            get
            {
                return typeof(DayMoneyHeaderData);
            }
        }

        public Task<IEnumerable> GetData(Report report, ServiceBase service)
        {
            return this.GetData(report);
        }

        /// <summary>
        /// One row per event and performance of the selected event, competition and go: the day
        /// money purse, the contestant fees that feed it and the secretary's deduction, as the day
        /// money calculation works them out.
        /// </summary>
        public async Task<IEnumerable> GetData(Report report)
        {
            var rodeoId = (int)report.Parameters.First(p => p.Name == "@RodeoId").Value;
            var uow = IoC.Get<ISecretarySystemUnitOfWork>();
            var competitionEvents = await SelectedCompetitionEvents(report, uow);
            var configs = IoC.Get<IEventConfigurationService>().GetEventConfigForRodeo(rodeoId, true);
            var feeConfigs = await uow.EventFeeConfigurations.AsNoTracking()
                .Where(f => f.RodeoId == rodeoId && f.FeeCodeId == FeeCodeIds.Entry && f.GoNumber == 1)
                .ToListAsync();
            var ids = competitionEvents.Select(c => c.CompetitionEventId).ToList();
            var entries = await uow.EventEntries.AsNoTracking()
                .Where(e => ids.Contains(e.CompetitionEventId.Value) && e.MemberId != null)
                .ToListAsync();
            var paid = await uow.Rides.AsNoTracking()
                .Where(r => ids.Contains(r.CompetitionEventId.Value) && r.DayMoney > 0)
                .Select(r => r.CompetitionEventId)
                .ToListAsync();

            return competitionEvents.Select(c =>
            {
                var config = configs.FirstOrDefault(e => e.EventId == c.EventId) ?? new EventConfiguration();
                var fee = feeConfigs.FirstOrDefault(f => f.EventId == c.EventId)?.Amount ?? 0;
                var initialEntries = entries.Count(e => e.CompetitionEventId == c.CompetitionEventId);
                // Turned-out entries (doctor, draw-out and vet releases) give their fee back.
                var releases = entries.Count(e => e.CompetitionEventId == c.CompetitionEventId && e.TurnoutCodeId != null);
                return new DayMoneyHeaderData
                {
                    Perf = c.Competition?.Description,
                    Event = c.Event?.Description,
                    DayMoneyForPerf = config.CommitteeDayMoneyPurse,
                    NumberPaid = paid.Count(id => id == c.CompetitionEventId),
                    GrossDay = config.CommitteeDayMoneyPurse + fee * initialEntries,
                    FeeAdjustments = fee * releases,
                    LessDeduction = config.CommitteeDayMoneyPurse * config.DayMoneyDeduction / 100,
                    InitialEntries = initialEntries,
                    DRDOVRs = releases,
                    DayMoneyFee = fee,
                    MaxPlacesPaid = config.DayMoneyPayoutPositions.ToString()
                };
            }).ToList();
        }

        /// <summary>
        /// The competition events of the report's event selection, narrowed to its competition and
        /// go when those are given (0 or none means all), in performance and event order.
        /// </summary>
        internal static async Task<List<CompetitionEvent>> SelectedCompetitionEvents(Report report, ISecretarySystemUnitOfWork uow)
        {
            var rodeoId = (int)report.Parameters.First(p => p.Name == "@RodeoId").Value;
            var eventSelectionId = (EventSelectionIds?)report.Parameters.FirstOrDefault(p => p.Name == "@EventSelectionId")?.Value;
            var competitionId = (int?)report.Parameters.FirstOrDefault(p => p.Name == "@CompetitionId")?.Value ?? 0;
            var goNumber = (int?)report.Parameters.FirstOrDefault(p => p.Name == "@GoNumber")?.Value ?? 0;
            var eventIds = await uow.EventSelectionLinks
                .Where(l => l.EventSelectionID == eventSelectionId)
                .Select(l => l.EventID)
                .ToListAsync();

            return (await uow.CompetitionEvents.AsNoTracking()
                    .Include(c => c.Competition)
                    .Include(c => c.Event)
                    .Where(c => c.RodeoId == rodeoId && eventIds.Contains(c.EventId) &&
                                (competitionId == 0 || c.CompetitionId == competitionId) &&
                                (goNumber == 0 || c.GoNumber == goNumber))
                    .ToListAsync())
                .OrderBy(c => c.Competition.SequenceNumber)
                .ThenBy(c => c.Event.DisplayOrder)
                .ToList();
        }
    }
}
