/*
 * Looks up report definitions, produces report rows through pluggable data sources, and builds the
 * choice lists for report parameters. Every IDataSource registered in the Caliburn.Micro container
 * is gathered once at construction. A requested data source is found by the Name of its DataType.
 * GetReportData hands two source names the standings service in addition to the report, while
 * InitializeReportData acts only on sources that also implement IFinancialDataSource. Missing
 * inputs and failures in the general path end in null or a plain return rather than an exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Data.Local.Entity.Enum;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Reporting;
using Jalranor.SecretarySystem.Services.Reporting.DataSources;

namespace Jalranor.SecretarySystem.Services
{
    public class ReportService : ServiceBase, IReportService
    {
        private readonly IStandingsService _standingService;
        private readonly List<IDataSource> _dataSources;

        public ReportService(IStandingsService standingsService)
        {
            // ToList takes a snapshot of the container's registrations at this moment, so sources
            // registered later are never seen by this instance.
            _dataSources = IoC.GetAll<IDataSource>().ToList();
            _standingService = standingsService;
        }

        public Report GetReportByName(string name)
        {
            // Include loads Parameters in the same query; FirstOrDefault returns null when no
            // report has the name, and the first match when several do.
            return UnitOfWork.Reports.Where(r => r.Name == name).Include(t => t.Parameters).FirstOrDefault();
        }

        public IList<Report> GetReports(int? ActiveRodeoType, bool includeNFRReports = false)
        {
            // The four media and receipt report names are kept out of the main list, which is
            // sorted by Category and then Name.
            var list = UnitOfWork.Reports.Where(r =>
                    r.Name != "PaymentReceipt.rdlc" && r.Name != ReportType.MediaProgramReport && r.Name !=
                    "MediaWorldAllAround.rdlc" && ReportType.MediaDaysheet != r.Name)
                .OrderBy(r => r.Category)
                .ThenBy(r => r.Name)
                .ToList();

            if (includeNFRReports)
            {
                // The three media reports are appended after the sorted list without their own
                // ordering, so they always follow the other reports.
                list.AddRange(UnitOfWork.Reports.Where(r =>
                    r.Name == ReportType.MediaProgramReport ||
                    r.Name == "MediaWorldAllAround.rdlc" ||
                    ReportType.MediaDaysheet == r.Name).ToList());
            }

            return list;
        }

        public async Task<IEnumerable> GetReportData(Report report, string dataSourceName)
        {
            if (report == null)
            {
                LoggerService.Instance.Error("Report was not specified in GetReportData");
                return null;
            }

            // Matching uses the short type name only, so two sources whose data types share a name
            // resolve to whichever the container listed first.
            var dataSource = _dataSources.FirstOrDefault(d => d.DataType.Name == dataSourceName);
            if (dataSource == null)
            {
                LoggerService.Instance.Error($"Report data source {dataSourceName} was not found.");
                return null;
            }
            // Standings-based sources need the standings service; the cast throws
            // InvalidCastException if the injected implementation does not derive from
            // ServiceBase, and because this call sits outside the try below, any exception reaches
            // the caller.
            if (dataSourceName == "StandingData")
            {
                return await dataSource.GetData(report, (ServiceBase)_standingService);
            }
            if (dataSourceName == "LongSheetDataRow")
            {
                return await dataSource.GetData(report, (ServiceBase)_standingService);
            }

            // For every other source an exception is logged and written to the console, and null
            // is returned, the same result a caller gets for a missing report or source.
            try
            {
                return await dataSource.GetData(report);
            }
            catch (Exception e)
            {
                LoggerService.Instance.Error(e);
                Console.WriteLine(e.Message);
                return null;
            }
        }

        public async Task InitializeReportData(Report report, string dataSourceName, int activeRodeoId)
        {
            if (report == null)
            {
                LoggerService.Instance.Error("Report was not specified in InitializeReportData");
                return;
            }

            var dataSource = _dataSources.FirstOrDefault(d => d.DataType.Name == dataSourceName);
            if (dataSource == null)
            {
                LoggerService.Instance.Error($"Report data source {dataSourceName} was not found.");
                return;
            }

            // Sources that are not financial need no preparation, so they return without a log
            // entry.
            if (!(dataSource is IFinancialDataSource financeDateSource))
            {
                return;
            }

            // Here a failure is only written to the console, not to the logger, and the caller
            // still sees a normal completion.
            try
            {
                await financeDateSource.Initialize(report, activeRodeoId);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// selectedEvent affects only the EventSelections list; an unknown name is logged and
        /// yields null.
        /// </summary>
        public IEnumerable GetParameterData(int rodeoId, string dataSourceName,
            EventSelectionIds selectedEvent = EventSelectionIds.Unknown)
        {
            switch (dataSourceName)
            {
                case "EventSelections":
                    return GetEventSelections(selectedEvent);
                case "Competitions":
                    return GetCompetitions(rodeoId);
                case "StockSortOrder":
                    return GetStockSortOrder();
                case "StandingsSortOrder":
                    return GetStandingsSortOrder();
                default:
                    LoggerService.Instance.Error($"Report data source {dataSourceName} was not found.");
                    return null;
            }
        }

        private IEnumerable GetEventSelections(EventSelectionIds selectedEvent)
        {
            // The "All" entry leads the list with Value Unknown and is selected only when no
            // specific event was requested.
            var list = new List<ParameterValue<EventSelectionIds>>
            {
                new ParameterValue<EventSelectionIds>
                {
                    Key = "All",
                    Value = EventSelectionIds.Unknown,
                    Selected = selectedEvent == EventSelectionIds.Unknown
                }
            };
            // Both sides are compared as integers, so a selectedEvent of 3 marks the stored row
            // whose EventSelectionID converts to 3.
            list.AddRange(UnitOfWork.EventSelections.OrderBy(o => o.DisplayOrder).Select(s =>
                new ParameterValue<EventSelectionIds>
                {
                    Key = s.DisplayValue,
                    Value = s.EventSelectionID,
                    Selected = (int)selectedEvent == (int)s.EventSelectionID
                }).ToList());
            return list;
        }

        private IEnumerable GetCompetitions(int rodeoId)
        {
            // "All" uses 0 as its value and is always the preselected entry.
            var list = new List<ParameterValue<int>>
            {
                new ParameterValue<int>
                {
                    Key = "All",
                    Value = 0,
                    Selected = true
                }
            };
            // AddRange runs the query at once; competitions for the rodeo come in SequenceNumber
            // order and none is preselected, so an unknown rodeoId leaves only "All".
            list.AddRange(UnitOfWork.Competitions.Where(cp => cp.RodeoId == rodeoId).OrderBy(cp => cp.SequenceNumber)
                .Select(cp =>
                    new ParameterValue<int>
                    {
                        Key = cp.Description,
                        Value = cp.CompetitionId,
                        Selected = false
                    }));
            return list;
        }

        private IEnumerable GetStockSortOrder()
        {
            // Key and Value are the same text, and Brand is the default sort.
            return new List<ParameterValue<string>>
            {
                new ParameterValue<string>
                {
                    Key = "Brand",
                    Value = "Brand",
                    Selected = true
                },
                new ParameterValue<string>
                {
                    Key = "Stock Name",
                    Value = "Stock Name",
                    Selected = false
                },
                new ParameterValue<string>
                {
                    Key = "Contractor Name",
                    Value = "Contractor Name",
                    Selected = false
                },
                new ParameterValue<string>
                {
                    Key = "Delivery",
                    Value = "Delivery",
                    Selected = false
                }
            };
        }

        private IEnumerable GetStandingsSortOrder()
        {
            // Go Round Place is the default; Aggregate Place is the only alternative.
            return new List<ParameterValue<string>>
            {
                new ParameterValue<string>
                {
                    Key = "Go Round Place",
                    Value = "Go Round Place",
                    Selected = true
                },
                new ParameterValue<string>
                {
                    Key = "Aggregate Place",
                    Value = "Aggregate Place",
                    Selected = false
                }
            };
        }
    }
}
