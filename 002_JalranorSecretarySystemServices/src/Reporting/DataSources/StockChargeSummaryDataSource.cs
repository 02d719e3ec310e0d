using System;
using System.Collections;
using System.Threading.Tasks;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Extensions;

namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    public class StockChargeSummaryDataSource : IDataSource
    {
        public Type DataType
        {
            get { return typeof(StockChargeSummaryData); }
        }

        /// <summary>
        /// Always returns null rather than an empty collection, so callers get no rows and must
        /// handle null.
        /// </summary>
        public async Task<IEnumerable> GetData(Report report, ServiceBase service)
        {
            return null;
        }
    }
}
