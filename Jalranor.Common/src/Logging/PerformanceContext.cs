using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Jalranor.Common.Logging
{
    /// <summary>
    /// Utility class for tracking performance metrics within a request context.
    /// </summary>
    public class PerformanceContext
    {
        /// <summary>
        /// Gets or sets the dictionary of metrics collected during request processing
        /// </summary>
        public Dictionary<string, object> Metrics { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// Gets or sets the dictionary of operation timings in milliseconds
        /// </summary>
        public Dictionary<string, long> Timings { get; set; } = new Dictionary<string, long>();

        /// <summary>
        /// Gets or sets the dictionary of counter values for tracking occurrences
        /// </summary>
        public Dictionary<string, int> Counters { get; set; } = new Dictionary<string, int>();

        /// <summary>
        /// Adds a metric to track performance information
        /// </summary>
        /// <param name="key">The metric name</param>
        /// <param name="value">The metric value</param>
        public void AddMetric(string key, object value)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentException("Key cannot be null or empty", nameof(key));

            // An existing key is overwritten, so the last value recorded under a name wins.
            Metrics[key] = value;
        }

        /// <summary>
        /// Adds timing information for a specific operation
        /// </summary>
        /// <param name="operation">The operation name</param>
        /// <param name="milliseconds">The time taken in milliseconds</param>
        public void AddTiming(string operation, long milliseconds)
        {
            if (string.IsNullOrEmpty(operation))
                throw new ArgumentException("Operation name cannot be null or empty", nameof(operation));

            // A repeated operation name replaces the earlier timing; timings are not summed.
            Timings[operation] = milliseconds;
        }

        /// <summary>
        /// Increments a counter by 1
        /// </summary>
        /// <param name="key">The counter name</param>
        public void IncrementCounter(string key)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentException("Key cannot be null or empty", nameof(key));

            // A missing counter starts at 1, so the first call, and the first call after Clear,
            // both yield 1.
            Counters[key] = Counters.ContainsKey(key) ? Counters[key] + 1 : 1;
        }

        /// <summary>
        /// Increments a counter by a specific amount
        /// </summary>
        /// <param name="key">The counter name</param>
        /// <param name="amount">The amount to increment</param>
        public void IncrementCounter(string key, int amount)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentException("Key cannot be null or empty", nameof(key));

            // A missing counter starts at the given amount. A negative amount lowers the counter.
            Counters[key] = Counters.ContainsKey(key) ? Counters[key] + amount : amount;
        }

        /// <summary>
        /// Sets a counter to a specific value
        /// </summary>
        /// <param name="key">The counter name</param>
        /// <param name="value">The counter value</param>
        public void SetCounter(string key, int value)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentException("Key cannot be null or empty", nameof(key));

            Counters[key] = value;
        }

        /// <summary>
        /// Gets a metric value by key
        /// </summary>
        /// <param name="key">The metric name</param>
        /// <returns>The metric value or null if not found</returns>
        public object GetMetric(string key)
        {
            // A stored null looks the same as a missing key. A null key throws from ContainsKey
            // instead of returning null.
            return Metrics.ContainsKey(key) ? Metrics[key] : null;
        }

        /// <summary>
        /// Gets timing information for an operation
        /// </summary>
        /// <param name="operation">The operation name</param>
        /// <returns>The timing in milliseconds or 0 if not found</returns>
        public long GetTiming(string operation)
        {
            // 0 is returned both for a missing operation and for one that was recorded as 0ms.
            return Timings.ContainsKey(operation) ? Timings[operation] : 0;
        }

        /// <summary>
        /// Gets a counter value
        /// </summary>
        /// <param name="key">The counter name</param>
        /// <returns>The counter value or 0 if not found</returns>
        public int GetCounter(string key)
        {
            return Counters.ContainsKey(key) ? Counters[key] : 0;
        }

        /// <summary>
        /// Clears all collected performance data
        /// </summary>
        public void Clear()
        {
            Metrics.Clear();
            Timings.Clear();
            Counters.Clear();
        }

        /// <summary>
        /// Generates a summary report of all performance data
        /// </summary>
        /// <returns>A string containing formatted performance data</returns>
        public string GetSummary()
        {
            // Sections always appear in the order timings, counters, metrics. " | " is placed only
            // between sections that have data. Example: timing Load=12 and counter Hits=3 give
            // "Timings: Load=12ms | Counters: Hits=3".
            var summary = new StringBuilder();

            if (Timings.Any())
            {
                summary.Append("Timings: ");
                summary.Append(string.Join(", ", Timings.Select(kvp => $"{kvp.Key}={kvp.Value}ms")));
            }

            if (Counters.Any())
            {
                if (summary.Length > 0) summary.Append(" | ");
                summary.Append("Counters: ");
                summary.Append(string.Join(", ", Counters.Select(kvp => $"{kvp.Key}={kvp.Value}")));
            }

            if (Metrics.Any())
            {
                if (summary.Length > 0) summary.Append(" | ");
                summary.Append("Metrics: ");
                summary.Append(string.Join(", ", Metrics.Select(kvp => $"{kvp.Key}={FormatValue(kvp.Value)}")));
            }

            // An empty context yields this placeholder, never an empty string.
            return summary.Length > 0 ? summary.ToString() : "No data collected";
        }

        /// <summary>
        /// Generates a summary with specific formatting
        /// </summary>
        /// <param name="prefix">Optional prefix for the summary</param>
        /// <returns>Formatted performance summary</returns>
        public string GetSummary(string prefix)
        {
            var summary = GetSummary();
            // The prefix is also put in front of the "No data collected" placeholder.
            return string.IsNullOrEmpty(prefix) ? summary : $"{prefix} | {summary}";
        }

        /// <summary>
        /// Formats a value for display in the summary
        /// </summary>
        private string FormatValue(object value)
        {
            if (value == null) return "null";
            // Strings are enumerable as chars, so they are excluded here to print whole. Only the
            // first 5 items are shown, with no marker for the rest: a 7-item list prints
            // "[1,2,3,4,5]".
            if (value is System.Collections.IEnumerable enumerable && !(value is string))
            {
                var items = enumerable.Cast<object>().Take(5).Select(x => x?.ToString() ?? "null");
                var joined = string.Join(",", items);
                return $"[{joined}]";
            }
            return value.ToString();
        }

        /// <summary>
        /// Merges another performance context into this one
        /// </summary>
        /// <param name="other">The context to merge</param>
        /// <param name="prefix">Optional prefix for merged keys</param>
        public void Merge(PerformanceContext other, string prefix = null)
        {
            if (other == null) return;

            // With prefix "DB", key "Total" becomes "DB.Total". A null or empty prefix keeps the
            // keys unchanged.
            var keyPrefix = string.IsNullOrEmpty(prefix) ? "" : prefix + ".";

            foreach (var timing in other.Timings)
            {
                // Timings and metrics from the other context overwrite matching keys here; only
                // counters are added together.
                Timings[keyPrefix + timing.Key] = timing.Value;
            }

            foreach (var counter in other.Counters)
            {
                var key = keyPrefix + counter.Key;
                // Counters are summed, so an existing 2 merged with 3 gives 5.
                Counters[key] = Counters.ContainsKey(key) ? Counters[key] + counter.Value : counter.Value;
            }

            foreach (var metric in other.Metrics)
            {
                Metrics[keyPrefix + metric.Key] = metric.Value;
            }
        }
    }
}
