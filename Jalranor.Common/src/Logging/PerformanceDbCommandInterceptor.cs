using System;
using System.Data.Common;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Infrastructure.Interception;
using System.Diagnostics;

namespace Jalranor.Common.Logging
{
    /// <summary>
    /// EF6 database command interceptor specifically for performance monitoring.
    /// Tracks query execution times and provides detailed performance logging.
    /// </summary>
    public class PerformanceDbCommandInterceptor : IDbCommandInterceptor
    {
        // Configuration for slow query detection
        private const int SlowQueryThresholdMs = 100;      // Log queries slower than 100ms
        /// <summary>
        /// Very slow is a subset of slow: a query taking 600ms increments both SlowQueryCount and
        /// VerySlowQueryCount.
        /// </summary>
        private const int VerySlowQueryThresholdMs = 500;  // Highlight queries slower than 500ms
        private const int MaxQueryTextLength = 500;        // Truncate long queries
        
        // Feature flag to enable/disable performance logging
        private readonly bool _isEnabled;

        // Static singleton instance for accessing from anywhere
        public static PerformanceDbCommandInterceptor GlobalInstance { get; set; }

        /// <summary>
        /// Gets the total number of queries executed
        /// </summary>
        public long TotalQueryCount { get; private set; }

        /// <summary>
        /// Gets the number of slow queries detected
        /// </summary>
        public long SlowQueryCount { get; private set; }

        /// <summary>
        /// Gets the number of very slow queries detected
        /// </summary>
        public long VerySlowQueryCount { get; private set; }

        /// <summary>
        /// Gets the total database time in milliseconds
        /// </summary>
        public long TotalDatabaseTimeMs { get; private set; }

        /// <summary>
        /// Initializes a new instance of the PerformanceDbCommandInterceptor
        /// </summary>
        /// <param name="isEnabled">Whether performance tracking is enabled</param>
        public PerformanceDbCommandInterceptor(bool isEnabled = true)
        {
            // A disabled instance can still become GlobalInstance if it is constructed first.
            _isEnabled = isEnabled;
            
            // Set the global instance if not already set
            if (GlobalInstance == null)
            {
                // Only the first instance constructed while GlobalInstance is null registers
                // itself. Later instances leave it unchanged, though the public setter can replace
                // it.
                GlobalInstance = this;
            }
        }

        #region IDbCommandInterceptor Implementation

        public void NonQueryExecuting(DbCommand command, DbCommandInterceptionContext<int> interceptionContext)
        {
            if (_isEnabled)
            {
                // The stopwatch is stored in this context's UserState so that the matching
                // Executed call can read it back.
                StartTracking(interceptionContext);
            }
        }

        public void NonQueryExecuted(DbCommand command, DbCommandInterceptionContext<int> interceptionContext)
        {
            if (_isEnabled)
            {
                // For a NonQuery the result is the affected row count. For a Scalar the returned
                // value is printed under the same RowsAffected label.
                LogIfSlow(command, interceptionContext, "NonQuery", interceptionContext.Result);
            }
        }

        public void ReaderExecuting(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext)
        {
            if (_isEnabled)
            {
                StartTracking(interceptionContext);
            }
        }

        public void ReaderExecuted(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext)
        {
            if (_isEnabled)
            {
                // A reader has no row count, so null suppresses the RowsAffected part.
                LogIfSlow(command, interceptionContext, "Reader", null);
            }
        }

        public void ScalarExecuting(DbCommand command, DbCommandInterceptionContext<object> interceptionContext)
        {
            if (_isEnabled)
            {
                StartTracking(interceptionContext);
            }
        }

        public void ScalarExecuted(DbCommand command, DbCommandInterceptionContext<object> interceptionContext)
        {
            if (_isEnabled)
            {
                LogIfSlow(command, interceptionContext, "Scalar", interceptionContext.Result);
            }
        }

        #endregion

        #region Performance Tracking Methods

        /// <summary>
        /// Starts tracking timing for a database command
        /// </summary>
        /// <typeparam name="TResult">The type of command result</typeparam>
        /// <param name="interceptionContext">The interception context</param>
        private void StartTracking<TResult>(DbCommandInterceptionContext<TResult> interceptionContext)
        {
            interceptionContext.UserState = new InterceptionState
            {
                Stopwatch = Stopwatch.StartNew(),
                StartTime = DateTime.UtcNow
            };
        }

        /// <summary>
        /// Logs performance information if the query is slow
        /// </summary>
        /// <typeparam name="TResult">The type of command result</typeparam>
        /// <param name="command">The database command</param>
        /// <param name="interceptionContext">The interception context</param>
        /// <param name="commandType">The type of database command</param>
        /// <param name="result">The command result (rows affected for non-query)</param>
        private void LogIfSlow<TResult>(DbCommand command, DbCommandInterceptionContext<TResult> interceptionContext,
            string commandType, object result)
        {
            var state = interceptionContext.UserState as InterceptionState;
            // A command with no state from its Executing call is ignored entirely and is not
            // counted in the totals.
            if (state?.Stopwatch == null)
                return;

            state.Stopwatch.Stop();
            var elapsedMs = state.Stopwatch.ElapsedMilliseconds;

            // Update metrics
            TotalQueryCount++;
            TotalDatabaseTimeMs += elapsedMs;

            // Check if query is slow
            if (elapsedMs >= SlowQueryThresholdMs)
            {
                SlowQueryCount++;

                // Queries of 100–499ms are logged at Info, and queries of 500ms and above at
                // Warning.
                if (elapsedMs >= VerySlowQueryThresholdMs)
                {
                    VerySlowQueryCount++;
                }

                // Determine log level based on severity
                var logLevel = elapsedMs >= VerySlowQueryThresholdMs
                    ? Models.LogLevel.Warn
                    : Models.LogLevel.Info;

                // Format result information
                var resultInfo = result != null ? $", RowsAffected={result}" : "";

                // Truncate query text for logging
                var queryText = TruncateQuery(command.CommandText);

                // Get parameter information
                var parameterInfo = GetParameterInfo(command);

                // Log the performance information
                var logMessage = $"PERF: DB {commandType} Query took {elapsedMs}ms{resultInfo}\n" +
                                $"Query: {queryText}" +
                                parameterInfo;

                // Logging exceptions are swallowed so that a broken logger cannot fail the
                // database call.
                try
                {
                    LoggerService.Instance.Log(logLevel, logMessage);
                }
                catch
                {
                    // Never let logging failures affect application functionality
                }
            }

            // Log EXTREMELY slow queries at Error level for visibility
            if (elapsedMs >= 1000) // 1 second
            {
                // A query of 1000ms or more is logged twice: once at Warning with parameters and
                // 500 chars of query text, and once at Error with 200 chars and no parameters.
                var criticalMessage = $"PERF: EXTREMELY SLOW DB Query: {elapsedMs}ms - {TruncateQuery(command.CommandText, 200)}";
                
                try
                {
                    LoggerService.Instance.Log(Models.LogLevel.Error, criticalMessage);
                }
                catch
                {
                    // Never let logging failures affect application functionality
                }
            }
        }

        /// <summary>
        /// Truncates a query to a specified max length for logging
        /// </summary>
        /// <param name="query">The SQL query</param>
        /// <param name="maxLength">Maximum allowed length</param>
        private string TruncateQuery(string query, int maxLength = MaxQueryTextLength)
        {
            // A null or empty command text logs as a placeholder instead of an empty line.
            if (string.IsNullOrEmpty(query))
                return "[No query text]";

            // Remove excessive whitespace and normalize formatting
            query = System.Text.RegularExpressions.Regex.Replace(query, @"\s+", " ").Trim();

            // Length is measured after whitespace is collapsed. Output is at most maxLength + 3
            // chars, the extra 3 being "...".
            if (query.Length <= maxLength)
                return query;

            return query.Substring(0, maxLength) + "...";
        }

        /// <summary>
        /// Gets formatted parameter information
        /// </summary>
        /// <param name="command">The database command</param>
        private string GetParameterInfo(DbCommand command)
        {
            if (command.Parameters == null || command.Parameters.Count == 0)
                return string.Empty;

            try
            {
                var paramInfo = new System.Text.StringBuilder();
                paramInfo.Append("\nParameters: ");

                // Limit to first 10 parameters to avoid huge logs
                for (int i = 0; i < Math.Min(command.Parameters.Count, 10); i++)
                {
                    // Only the first 10 parameters are listed. With 13 parameters the log shows 10
                    // followed by " ... and 3 more".
                    var param = command.Parameters[i];
                    if (i > 0)
                        paramInfo.Append(", ");

                    paramInfo.Append($"{param.ParameterName}={FormatParameterValue(param.Value)}");
                }

                if (command.Parameters.Count > 10)
                {
                    paramInfo.Append($" ... and {command.Parameters.Count - 10} more");
                }

                return paramInfo.ToString();
            }
            catch
            {
                // Never let parameter logging failures affect functionality
                return "\nParameters: [Unable to retrieve]";
            }
        }

        /// <summary>
        /// Formats a parameter value for logging
        /// </summary>
        /// <param name="value">The parameter value</param>
        private string FormatParameterValue(object value)
        {
            // Both a CLR null and DBNull print as NULL.
            if (value == null || value == DBNull.Value)
                return "NULL";

            // Strings are quoted, and anything over 50 chars is cut to 50 with "..." inside the
            // quotes.
            if (value is string strValue)
            {
                // Truncate long strings
                return strValue.Length > 50 ? $"'{strValue.Substring(0, 50)}...'" : $"'{strValue}'";
            }

            // DateTimes print to the second only; fractional seconds and Kind are dropped.
            if (value is DateTime dtValue)
                return dtValue.ToString("yyyy-MM-dd HH:mm:ss");

            return value.ToString();
        }

        #endregion

        #region Performance Metrics

        /// <summary>
        /// Resets all performance metrics
        /// </summary>
        public void ResetMetrics()
        {
            TotalQueryCount = 0;
            SlowQueryCount = 0;
            VerySlowQueryCount = 0;
            TotalDatabaseTimeMs = 0;
        }

        /// <summary>
        /// Gets a summary of database performance metrics
        /// </summary>
        public string GetMetricsSummary()
        {
            if (TotalQueryCount == 0)
                return "No database queries tracked";

            // The early return guarantees a nonzero divisor here. Example: 4 queries, 1000ms
            // total, 1 slow gives Avg=250.0ms and Slow=1 (25.0%).
            var avgTime = (double)TotalDatabaseTimeMs / TotalQueryCount;
            var slowPercent = TotalQueryCount > 0 ? (SlowQueryCount * 100.0) / TotalQueryCount : 0;

            return $"DB Metrics: Total={TotalQueryCount}, Slow={SlowQueryCount} ({slowPercent:F1}%), " +
                   $"VerySlow={VerySlowQueryCount}, TotalTime={TotalDatabaseTimeMs}ms, Avg={avgTime:F1}ms";
        }

        /// <summary>
        /// Adds metrics to the performance context
        /// </summary>
        /// <param name="context">The performance context to update</param>
        public void ApplyMetricsToContext(PerformanceContext context)
        {
            if (context == null) return;

            // SetCounter and AddTiming replace values, so applying the metrics twice to one
            // context does not double them.
            context.SetCounter("DB.TotalQueries", (int)TotalQueryCount);
            context.SetCounter("DB.SlowQueries", (int)SlowQueryCount);
            context.SetCounter("DB.VerySlowQueries", (int)VerySlowQueryCount);
            context.AddTiming("DB.TotalTime", TotalDatabaseTimeMs);
            
            if (TotalQueryCount > 0)
            {
                // When no queries have run, DB.AvgTime is left absent rather than set to 0.
                context.AddMetric("DB.AvgTime", (double)TotalDatabaseTimeMs / TotalQueryCount);
            }
        }

        #endregion

        #region Helper Classes

        /// <summary>
        /// Holds interception state for timing database commands
        /// </summary>
        private class InterceptionState
        {
            public Stopwatch Stopwatch { get; set; }
            public DateTime StartTime { get; set; }
        }

        #endregion
    }
}
