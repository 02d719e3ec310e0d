using System;
using System.Diagnostics;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;

namespace Jalranor.SecretarySystem.Client.Helpers
{
    /// <summary>
    /// Times an operation in named steps and logs one line when it completes: the total time,
    /// whether it succeeded, each step's time and the metadata added on the way. Slow operations
    /// are logged as warnings, like OperationTimer does.
    /// </summary>
    public class PerformanceLogger : IDisposable
    {
        private const int SlowThresholdMs = 1000;

        private readonly string _operationName;
        private readonly int? _rodeoId;
        private readonly Stopwatch _stopwatch;
        private readonly PerformanceContext _context = new PerformanceContext();
        private Stopwatch _stepStopwatch;
        private string _stepName;
        private bool _completed;

        public PerformanceLogger(string operationName, int? rodeoId = null)
        {
            _operationName = operationName;
            _rodeoId = rodeoId;
            _stopwatch = Stopwatch.StartNew();
            LoggerService.Instance.Log(LogLevel.Debug, $"PERF: {_operationName} - Started", _rodeoId);
        }

        /// <summary>
        /// Adds a value to the completion line; a key added again keeps the last value.
        /// </summary>
        public void AddMetadata(string key, object value)
        {
            _context.AddMetric(key, value);
        }

        /// <summary>
        /// Starts timing a step; a step still running is stopped first.
        /// </summary>
        public void StartStep(string stepName)
        {
            StopCurrentStep();
            _stepName = stepName;
            _stepStopwatch = Stopwatch.StartNew();
        }

        /// <summary>
        /// Stops the running step and records its time; does nothing when no step runs.
        /// </summary>
        public void StopCurrentStep()
        {
            if (_stepStopwatch == null)
            {
                return;
            }

            _stepStopwatch.Stop();
            _context.AddTiming(_stepName, _stepStopwatch.ElapsedMilliseconds);
            _stepStopwatch = null;
            _stepName = null;
        }

        /// <summary>
        /// Records a step the caller timed itself.
        /// </summary>
        public void RecordStep(string stepName, long elapsedMilliseconds)
        {
            _context.AddTiming(stepName, elapsedMilliseconds);
        }

        /// <summary>
        /// Logs a message about the operation at once.
        /// </summary>
        public void LogMessage(string message, LogLevel level)
        {
            LoggerService.Instance.Log(level, $"PERF: {_operationName} - {message}", _rodeoId);
        }

        /// <summary>
        /// Ends the operation and logs its completion line; later calls log nothing.
        /// </summary>
        public void Complete(bool success)
        {
            Finish(success, null, null);
        }

        /// <summary>
        /// Ends the operation and logs its failure as an error, with the exception.
        /// </summary>
        public void CompleteWithError(Exception exception, string message)
        {
            Finish(false, exception, message);
        }

        /// <summary>
        /// Ends an operation that was not completed, logging its completion line without a result.
        /// </summary>
        public void Dispose()
        {
            Finish(null, null, null);
        }

        private void Finish(bool? success, Exception exception, string message)
        {
            if (_completed)
            {
                return;
            }
            _completed = true;

            StopCurrentStep();
            _stopwatch.Stop();
            var elapsedMs = _stopwatch.ElapsedMilliseconds;

            var successInfo = success.HasValue ? $", Success={success.Value}" : "";
            var extra = string.IsNullOrEmpty(message) ? "" : $", {message}";
            var slowMarker = elapsedMs >= SlowThresholdMs ? " [SLOW]" : "";
            var text = $"PERF: {_operationName} - Completed in {elapsedMs}ms{successInfo}{extra}{slowMarker} | {_context.GetSummary()}";

            if (exception != null)
            {
                LoggerService.Instance.Log(LogLevel.Error, exception, text, null, _rodeoId);
            }
            else
            {
                LoggerService.Instance.Log(elapsedMs >= SlowThresholdMs ? LogLevel.Warn : LogLevel.Info, text, _rodeoId);
            }
        }
    }
}
