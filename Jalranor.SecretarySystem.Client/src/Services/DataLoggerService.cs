using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Logging.Contracts;
using Jalranor.Common.Logging.Models;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Services;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Extensibility;
using Newtonsoft.Json;
using ApplicationLog = Jalranor.SecretarySystem.Data.Local.Entity.ApplicationLog;
using ApplicationLogDetailEntity = Jalranor.SecretarySystem.Data.Local.Entity.ApplicationLogDetail;

namespace Jalranor.SecretarySystem.Client.Services
{
    /// <summary>
    /// The store behind LoggerService: each log item becomes an ApplicationLog row (with its
    /// detail) in the local database, where the error list reads them back and the upload sends
    /// them on. Page views and slow dependencies go to Application Insights.
    /// </summary>
    public class DataLoggerService : IDataLoggerService
    {
        /// <summary>
        /// The length of ApplicationLog's UserName, Title and Message columns.
        /// </summary>
        private const int MaxColumnLength = 255;

        private static readonly JsonSerializerSettings ItemSerializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new ChildObjectContractResolver(),
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        private TelemetryConfiguration _telemetryConfiguration;

        /// <summary>
        /// The Application Insights client; set by InitializeLogging.
        /// </summary>
        public TelemetryClient TelemetryClient { get; private set; }

        /// <summary>
        /// Starts the telemetry client, tagged with the application version. Without an Application
        /// Insights connection string in the environment, telemetry is not sent anywhere.
        /// </summary>
        public void InitializeLogging(string applicationVersion)
        {
            _telemetryConfiguration = TelemetryConfiguration.CreateDefault();
            TelemetryClient = new TelemetryClient(_telemetryConfiguration);
            TelemetryClient.Context.Component.Version = applicationVersion;
            TelemetryClient.Context.Session.Id = Guid.NewGuid().ToString();
            TelemetryClient.Context.Device.OperatingSystem = Environment.OSVersion.ToString();
        }

        /// <summary>
        /// Sends what telemetry is still buffered.
        /// </summary>
        public void ShutdownLogging()
        {
            TelemetryClient?.Flush();
        }

        public void TrackPageView(string vmTitle)
        {
            TelemetryClient?.TrackPageView(vmTitle ?? string.Empty);
        }

        public void LogDependency(string commandType, string dependencyName, string data, DateTimeOffset startTime, TimeSpan elapsed, bool success)
        {
            TelemetryClient?.TrackDependency(commandType, dependencyName, data, startTime, elapsed, success);
        }

        /// <summary>
        /// Writes the item as an ApplicationLog row. A log that cannot be written (no database yet,
        /// during the first start) is written to the trace instead, so logging never fails its
        /// caller.
        /// </summary>
        public async Task LogItem(ApplicationLogItem item)
        {
            try
            {
                using (var uow = IoC.Get<ISecretarySystemUnitOfWork>())
                {
                    var log = new ApplicationLog
                    {
                        RodeoId = item.RodeoId,
                        UserName = Truncate(item.UserName),
                        LogLevel = (int)item.LogLevel,
                        Timestamp = item.Timestamp,
                        Title = Truncate(item.Title),
                        Message = Truncate(item.Message),
                        StackTrace = item.StackTrace ?? item.Exception?.StackTrace,
                        Exception = item.ExceptionString ?? item.Exception?.ToString(),
                        TaskType = item.TaskType == default(LogTaskType) ? (int?)null : (int)item.TaskType
                    };

                    if (item.Detail != null)
                    {
                        log.ApplicationLogDetail = new ApplicationLogDetailEntity
                        {
                            View = item.Detail.View,
                            Control = item.Detail.Control,
                            Item = ItemText(item.Detail.Item),
                            ModifiedText = item.Detail.ModifiedText
                        };
                    }

                    uow.ApplicationLog.Add(log);
                    await uow.SaveChangesAsync();
                    item.Id = log.ApplicationLogId;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{item.Timestamp:G} {item.LogLevel}: {item.Message} (not stored: {ex.Message})");
            }
        }

        public ApplicationLogItem GetLogItem(int id)
        {
            using (var uow = IoC.Get<ISecretarySystemUnitOfWork>())
            {
                var log = uow.ApplicationLog
                    .Include(x => x.ApplicationLogDetail)
                    .FirstOrDefault(x => x.ApplicationLogId == id);
                return log == null ? null : ToItem(log);
            }
        }

        /// <summary>
        /// Every stored log, newest first.
        /// </summary>
        public IEnumerable<ApplicationLogItem> GetLogItems()
        {
            using (var uow = IoC.Get<ISecretarySystemUnitOfWork>())
            {
                return uow.ApplicationLog
                    .Include(x => x.ApplicationLogDetail)
                    .OrderByDescending(x => x.Timestamp)
                    .ToList()
                    .Select(ToItem)
                    .ToList();
            }
        }

        /// <summary>
        /// The stored logs of the severity or above, written from startDate to endDate, newest
        /// first.
        /// </summary>
        public IEnumerable<ApplicationLogItem> GetLogItems(LogLevel selectedSeverity, DateTime startDate, DateTime endDate)
        {
            var minimumLevel = (int)selectedSeverity;
            var start = new DateTimeOffset(startDate);
            var end = new DateTimeOffset(endDate);
            using (var uow = IoC.Get<ISecretarySystemUnitOfWork>())
            {
                return uow.ApplicationLog
                    .Include(x => x.ApplicationLogDetail)
                    .Where(x => x.LogLevel >= minimumLevel && x.Timestamp >= start && x.Timestamp <= end)
                    .OrderByDescending(x => x.Timestamp)
                    .ToList()
                    .Select(ToItem)
                    .ToList();
            }
        }

        private static ApplicationLogItem ToItem(ApplicationLog log)
        {
            var item = new ApplicationLogItem
            {
                Id = log.ApplicationLogId,
                RodeoId = log.RodeoId,
                UserName = log.UserName,
                LogLevel = (LogLevel)log.LogLevel,
                Timestamp = log.Timestamp,
                Title = log.Title,
                Message = log.Message,
                ExceptionString = log.Exception,
                StackTrace = log.StackTrace,
                TaskType = (LogTaskType)(log.TaskType ?? 0)
            };

            if (log.ApplicationLogDetail != null)
            {
                item.Detail = new ApplicationLogDetail
                {
                    Id = log.ApplicationLogDetail.ApplicationLogId,
                    View = log.ApplicationLogDetail.View,
                    Control = log.ApplicationLogDetail.Control,
                    Item = log.ApplicationLogDetail.Item,
                    ModifiedText = log.ApplicationLogDetail.ModifiedText
                };
            }

            return item;
        }

        /// <summary>
        /// The logged object as stored text: a string as it is, anything else as JSON without its
        /// entity navigation properties.
        /// </summary>
        private static string ItemText(object item)
        {
            if (item == null || item is string)
            {
                return (string)item;
            }

            try
            {
                return JsonConvert.SerializeObject(item, ItemSerializerSettings);
            }
            catch (Exception)
            {
                return item.ToString();
            }
        }

        private static string Truncate(string text)
        {
            return text != null && text.Length > MaxColumnLength ? text.Substring(0, MaxColumnLength) : text;
        }
    }
}
