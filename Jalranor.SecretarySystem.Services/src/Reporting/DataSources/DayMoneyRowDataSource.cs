/*
 * Lists one row per ride for the competition events chosen by the same selection the day money
 * header uses. Each row carries the contestant's number, the rodeo's stock record and the event's
 * decimal precision. GetData loads the rides with their member, stock and event. It also loads the
 * rodeo-wide contestant events and rodeo stock, then matches them to each ride in memory by member
 * or stock and the ride's event. Initialize rewrites the report's rodeo parameter.
 */
namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    #region

    using System;
    using System.Collections;
    using System.Data.Entity;
    using System.Linq;
    using System.Threading.Tasks;

    using Caliburn.Micro;

    using Jalranor.Common.Enum;

    using Contracts;

    using Data.Local.Contracts;
    using Data.Local.Entity;

    #endregion

    /// <summary>
    /// Gives the day money rows (the rides) of the selected event, competition and go, placed
    /// rides first.
    /// </summary>
    internal class DayMoneyRowDataSource : IDataSource,IFinancialDataSource
    {
        public Type DataType
        {
            get
            {
                return typeof(DayMoneyRowData);
            }
        }

        public Task<IEnumerable> GetData(Report report, ServiceBase service)
        {
            return GetData(report);
        }

        public async Task<IEnumerable> GetData(Report report)
        {
            var rodeoId = (int)report.Parameters.First(p => p.Name == "@RodeoId").Value;
            var uow = IoC.Get<ISecretarySystemUnitOfWork>();
            // Reusing the header source's selection keeps these rows and the header rows on the
            // same competition events.
            var competitionEvents = await DayMoneyHeaderDataSource.SelectedCompetitionEvents(report, uow);
            var ids = competitionEvents.Select(c => c.CompetitionEventId).ToList();
            // An event with no configuration gets decimal precision 0.
            var configs = IoC.Get<IEventConfigurationService>().GetEventConfigForRodeo(rodeoId, true);
            // The includes supply what each row reads later. A ride with no place sorts as
            // int.MaxValue, so places 2, none, 1 list as 1, 2, none.
            var rides = await uow.Rides.AsNoTracking()
                .Include(r => r.Member)
                .Include(r => r.Stock)
                .Include(r => r.CompetitionEvent.Event)
                .Where(r => ids.Contains(r.CompetitionEventId.Value))
                .ToListAsync();
            // Both lists are loaded once for the whole rodeo and searched per ride. A ride with no
            // match gets a null contestant number or rodeo stock.
            var contestantEvents = await uow.ContestantEvents.AsNoTracking().Where(c => c.RodeoId == rodeoId).ToListAsync();
            var rodeoStock = await uow.RodeoStock.AsNoTracking().Where(s => s.RodeoId == rodeoId).ToListAsync();

            // Placed rides first by place, then the rest; a timed event's score is its time.
            return rides
                .OrderBy(r => r.Place ?? int.MaxValue)
                .Select(r => new DayMoneyRowData
                {
                    Score = r.CompetitionEvent.Event?.EventType == EventType.Timed ? r.TotalTime : r.TotalScore,
                    Contestant = r.Member,
                    ContestantNumber = contestantEvents.FirstOrDefault(c => c.MemberId == r.MemberId && c.EventId == r.CompetitionEvent.EventId)?.ContestantNumber,
                    Stock = r.Stock,
                    RodeoStock = rodeoStock.FirstOrDefault(s => s.StockId == r.StockId && s.EventId == r.CompetitionEvent.EventId),
                    DayMoneyWon = r.DayMoney,
                    DecimalPrecision = configs.FirstOrDefault(c => c.EventId == r.CompetitionEvent.EventId)?.DecimalPrecision ?? 0
                })
                .ToList();
        }

        public async Task Initialize(Report report, int activeRodeoId)
        {
            // As the go-round source does: later requests for this report (a re-run or an
            // export) read the active rodeo.
            foreach (var parameter in report.Parameters.Where(p => p.Name == "@RodeoId"))
            {
                // Every parameter named @RodeoId is overwritten, replacing whatever rodeo the
                // report held.
                parameter.Value = activeRodeoId;
            }
        }
    }
}
