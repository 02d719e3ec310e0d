using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.ApplicationInsights;
using Jalranor.Common.Logging.Models;

namespace Jalranor.Common.Logging.Contracts
{
    #region Interfaces

    /// <summary>
    /// Logging contract that also exposes the Application Insights client, so callers can send
    /// telemetry directly alongside the stored log items.
    /// </summary>
    public interface IDataLoggerService
    {
        /// <summary>
        /// The telemetry client
        /// </summary>
        TelemetryClient TelemetryClient { get; }

        /// <summary>
        /// Log a message
        /// </summary>
        /// <param name="item">The item to log</param>
        /// <returns></returns>
        Task LogItem(ApplicationLogItem item);

        /// <summary>
        /// Get a log by id
        /// </summary>
        /// <param name="id">The desired id</param>
        /// <returns></returns>
        ApplicationLogItem GetLogItem(int id);

        /// <summary>
        /// Get all messages
        /// </summary>
        /// <returns></returns>
        IEnumerable<ApplicationLogItem> GetLogItems();

        /// <summary>
        /// Get all messages
        /// </summary>
        /// <param name="selectedSeverity">The minimum log severity</param>
        /// <param name="startDate">The minimum date/time of logged items</param>
        /// <param name="endDate">The maximum date/time of logged items</param>
        /// <returns></returns>
        IEnumerable<ApplicationLogItem> GetLogItems(LogLevel selectedSeverity, DateTime startDate, DateTime endDate);
        /// <summary>
        /// Records a timed call to an outside dependency. The start time and elapsed duration come
        /// from the caller, so time the call before reporting it.
        /// </summary>
        void LogDependency(string commandType, string dependencyName, string data, DateTimeOffset startTime, TimeSpan elapsed, bool success);
        void TrackPageView(string vmTitle);
        /// <summary>
        /// Call before logging starts, and call ShutdownLogging at the end so buffered telemetry is
        /// not lost.
        /// </summary>
        void InitializeLogging(string applicationVersion);
        void ShutdownLogging();
    }

    #endregion

}
