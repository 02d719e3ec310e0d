/*
 * Produces day-money recap rows of type RecapDayMoneyData for a rodeo. It takes the rodeo id from
 * the report's parameters and asks the payoff purse calculation service for the data.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;

namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    public class RecapDayMoneyDataSource : IDataSource
    {
        public Type DataType
        {
            get => typeof(RecapDayMoneyData);
        }

        public Task<IEnumerable> GetData(Report report, ServiceBase service)
        {
            return GetData(report);
        }

        public async Task<IEnumerable> GetData(Report report)
        {
            // First() throws if the report has no @RodeoId parameter.
            var rodeoId = (int?) report.Parameters.First(p => p.Name == "@RodeoId").Value;

            var service = Caliburn.Micro.IoC.Get<IPayoffPurseCalculationService>();

            // A null @RodeoId value makes Value throw InvalidOperationException before the service
            // is called.
            var recapDayMoneyData = await service.GetDayMoneyData(rodeoId.Value);

            return recapDayMoneyData;
        }

        
    }
}
