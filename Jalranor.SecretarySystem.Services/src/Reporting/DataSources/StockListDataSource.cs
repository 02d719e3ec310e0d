/*
 * Fetches stock-list rows for a rodeo and a set of event selections, sorts them by the column
 * named in @OrderBy, and numbers them 1, 2, 3 in that order. Sort values that parse as integers
 * are zero-padded first, so they order by number rather than as plain text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Reporting.DataSources;

namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    public class StockListDataSource : IDataSource
    {
        public Type DataType => typeof(StockListData);

        public Task<IEnumerable> GetData(Report report, ServiceBase service)
        {
            return GetData(report);
        }

        public async Task<IEnumerable> GetData(Report report)
        {
            // The stock list report is stored with @RodeoId, @OrderBy and @EventSelections.
            var rodeoId = (int)report.Parameters.FirstOrDefault(p => p.Name == "@RodeoId").Value;
            var orderBy = (string)report.Parameters.FirstOrDefault(p => p.Name == "@OrderBy").Value;
            // The parameter holds a boxed object array. Each element is cast to the event
            // selection enum, so it must hold that enum or its underlying integer.
            var eventSelectionIds = ((object[])report.Parameters.FirstOrDefault(p => p.Name == "@EventSelections").Value).Cast<Jalranor.Common.Enum.EventSelectionIds>().ToArray();

            var stockList = await DataService.GetStockListData(rodeoId, eventSelectionIds);

            // Line numbers follow the chosen order.
            var sorted = GetSortOrder(stockList, orderBy);
            for (var i = 0; i < sorted.Count; i++)
            {
                sorted[i].LineNumber = i + 1;
            }

            return sorted;
        }

        /// <summary>
        /// Writes each row's SortOrder as a side effect and returns a new list ordered by it. An
        /// unrecognised or null orderBy falls back to Brand.
        /// </summary>
        private List<StockListData> GetSortOrder(List<StockListData> stockList, string orderBy)
        {
            foreach (var s in stockList)
            {
                switch (orderBy)
                {
                    case "Stock Name":
                        s.SortOrder = s.StockName;
                        break;
                    case "Contractor Name":
                        s.SortOrder = s.ContractorName;
                        break;
                    case "Delivery":
                        s.SortOrder = s.Delivery;
                        break;
                    default:
                        s.SortOrder = s.Brand;
                        break;
                }

                int i = 0;
                // Padding makes text order follow number order: 7 becomes 000007 and sorts before
                // 000042. A negative value v becomes 999999 + v padded to twelve digits, so -5
                // gives 000000999994. That sorts after 000000 but before 1 through 999999.
                if (Int32.TryParse(s.SortOrder, out i))
                {
                    if (i < 0)
                    {
                        s.SortOrder = string.Format("{0:00000000000#}", 999999 + i);
                    }
                    else
                    {
                        s.SortOrder = string.Format("{0:00000#}", i);
                    }
                }
            }

            return stockList.OrderBy(s => s.SortOrder).ToList();
        }
    }
}
