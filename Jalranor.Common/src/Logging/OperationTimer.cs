using System;
using System.Diagnostics;
using Jalranor.Common.Logging.Models;

namespace Jalranor.Common.Logging
{
    /// <summary>
    /// Times operations and logs performance metrics.
    /// Automatically logs when operation completes using RAII pattern.
    /// </summary>
    public class OperationTimer : IDisposable
    {
        /// <summary>
        /// Disposable timer that logs a start entry when created and a completion entry once when
        /// stopped or disposed. Elapsed times at or above the threshold are logged as Warn with a
        /// [SLOW] marker.
        /// </summary>
        private readonly Stopwatch _stopwatch;
        private readonly string _operationName;
        private readonly Action<string, long> _onComplete;
        private readonly int? _rodeoId;
        private readonly LogLevel _logLevel;
        private readonly int _slowThresholdMs;
        private bool _disposed;

        /// <summary>
        /// Creates a new operation timer that logs to standard performance log.
        /// </summary>
        public OperationTimer(string operationName, int? rodeoId = null, LogLevel logLevel = LogLevel.Info, int slowThresholdMs = 1000)
        {
            // Validation comes before the stopwatch starts, so a bad name leaves no running timer
            // and no start entry.
            if (string.IsNullOrEmpty(operationName))
                throw new ArgumentException("Operation name cannot be null or empty", nameof(operationName));

            _operationName = operationName;
            _rodeoId = rodeoId;
            _logLevel = logLevel;
            _slowThresholdMs = slowThresholdMs;
            // Started just before the start entry is written, so the time taken to log is counted
            // in the measurement.
            _stopwatch = Stopwatch.StartNew();

            // Log start in debug mode
            LoggerService.Instance.Log(LogLevel.Debug, $"PERF: {_operationName} - Started", _rodeoId);
        }

        /// <summary>
        /// Creates a new operation timer that reports its timing to a callback.
        /// </summary>
        public OperationTimer(string operationName, Action<string, long> onComplete, int? rodeoId = null, int slowThresholdMs = 1000)
        {
            if (string.IsNullOrEmpty(operationName))
                throw new ArgumentException("Operation name cannot be null or empty", nameof(operationName));
            if (onComplete == null)
                throw new ArgumentNullException(nameof(onComplete));

            _operationName = operationName;
            _onComplete = onComplete;
            _rodeoId = rodeoId;
            // The callback constructors always use Info as the base level. Only a slow result
            // raises it.
            _logLevel = LogLevel.Info;
            _slowThresholdMs = slowThresholdMs;
            _stopwatch = Stopwatch.StartNew();

            // Log start in debug mode
            LoggerService.Instance.Log(LogLevel.Debug, $"PERF: {_operationName} - Started", _rodeoId);
        }

        /// <summary>
        /// Creates a new operation timer that adds timing to a PerformanceContext.
        /// </summary>
        public OperationTimer(string operationName, PerformanceContext context, int? rodeoId = null, int slowThresholdMs = 1000)
        {
            if (string.IsNullOrEmpty(operationName))
                throw new ArgumentException("Operation name cannot be null or empty", nameof(operationName));
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            _operationName = operationName;
            // Wraps the context in a callback, so completion goes through the same path as the
            // callback constructor.
            _onComplete = (name, elapsed) => context.AddTiming(name, elapsed);
            _rodeoId = rodeoId;
            _logLevel = LogLevel.Info;
            _slowThresholdMs = slowThresholdMs;
            _stopwatch = Stopwatch.StartNew();

            // Log start in debug mode
            LoggerService.Instance.Log(LogLevel.Debug, $"PERF: {_operationName} - Started", _rodeoId);
        }

        /// <summary>
        /// Gets the elapsed milliseconds so far.
        /// </summary>
        public long ElapsedMilliseconds => _stopwatch.ElapsedMilliseconds;

        /// <summary>
        /// Manually stops the timer and logs the result. Use this if you want to log before disposal.
        /// </summary>
        public void Stop()
        {
            // A stopped timer ignores later calls, so completion is logged at most once across
            // Stop and Dispose.
            if (_disposed || !_stopwatch.IsRunning)
                return;

            _stopwatch.Stop();
            LogCompletion();
        }

        /// <summary>
        /// Manually stops the timer and logs the result with success/failure status.
        /// </summary>
        public void Stop(bool success, string additionalInfo = null)
        {
            if (_disposed || !_stopwatch.IsRunning)
                return;

            _stopwatch.Stop();
            LogCompletion(success, additionalInfo);
        }

        /// <summary>
        /// Stops the timer and logs performance metrics.
        /// </summary>
        public void Dispose()
        {
            // A second Dispose does nothing. After Stop, Dispose only sets the flag because the
            // stopwatch is no longer running.
            if (_disposed)
                return;

            if (_stopwatch.IsRunning)
            {
                _stopwatch.Stop();
                LogCompletion();
            }

            _disposed = true;
        }

        /// <summary>
        /// The callback runs before the log call. An exception thrown by the callback skips the
        /// completion entry.
        /// </summary>
        private void LogCompletion(bool? success = null, string additionalInfo = null)
        {
            long elapsedMs = _stopwatch.ElapsedMilliseconds;

            // Notify callback (e.g., PerformanceContext)
            _onComplete?.Invoke(_operationName, elapsedMs);

            // Log based on speed
            LogLevel level = _logLevel;
            // The comparison is inclusive. With the default 1000, an elapsed time of 1000ms is
            // already slow and logs as Warn.
            if (elapsedMs >= _slowThresholdMs)
            {
                level = LogLevel.Warn; // Log slow operations as warnings
            }

            string successInfo = success.HasValue ? $", Success={success.Value}" : "";
            string extra = !string.IsNullOrEmpty(additionalInfo) ? $", {additionalInfo}" : "";
            string slowMarker = elapsedMs >= _slowThresholdMs ? " [SLOW]" : "";

            // For example: "PERF: Load - Completed in 1200ms, Success=False, retry [SLOW]".
            string message = $"PERF: {_operationName} - Completed in {elapsedMs}ms{successInfo}{extra}{slowMarker}";

            // The rodeo id is passed through the overload that stores 0 as null.
            LoggerService.Instance.Log(level, message, _rodeoId);
        }
    }

    /// <summary>
    /// Extension methods for easier performance tracking
    /// </summary>
    public static class OperationTimerExtensions
    {
        /// <summary>
        /// Starts a timer for an operation and adds timing to the context.
        /// </summary>
        public static OperationTimer StartTimer(this PerformanceContext context, string operationName, int? rodeoId = null, int slowThresholdMs = 1000)
        {
            return new OperationTimer(operationName, context, rodeoId, slowThresholdMs);
        }

        /// <summary>
        /// Times an action and adds timing to the context.
        /// </summary>
        public static void TimeAction(this PerformanceContext context, string operationName, Action action, int? rodeoId = null)
        {
            Ensure.ArgumentNotNull(action, nameof(action));

            // Disposal runs even when the action throws, so the timing is still recorded. Only the
            // default 1000ms threshold is used.
            using (new OperationTimer(operationName, context, rodeoId))
            {
                action();
            }
        }

        /// <summary>
        /// Times a function and adds timing to the context.
        /// </summary>
        public static T TimeFunction<T>(this PerformanceContext context, string operationName, Func<T> func, int? rodeoId = null)
        {
            Ensure.ArgumentNotNull(func, nameof(func));

            using (new OperationTimer(operationName, context, rodeoId))
            {
                // The result is returned after disposal has logged the timing.
                return func();
            }
        }
    }
}
