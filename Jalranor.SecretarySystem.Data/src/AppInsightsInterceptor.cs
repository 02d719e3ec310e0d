/*
 * Times each SQL command that Entity Framework runs and reports the slow ones to the data logger
 * as SQL dependencies. Each Executing hook starts a stopwatch and stores it under a new Guid,
 * which it also puts in the interception context's UserState. The matching Executed hook reads
 * that Guid back, removes the entry and stops the stopwatch. Commands under one second are
 * dropped. The rest are logged with their command type, text, UTC start time, duration and whether
 * an exception was recorded.
 */
using System;
using System.Collections.Concurrent;
using System.Data.Common;
using System.Data.Entity.Infrastructure.Interception;
using System.Diagnostics;
using Jalranor.Common.Logging;

public class AppInsightsInterceptor : IDbCommandInterceptor
{
    /// <summary>
    /// One interceptor instance sees commands that may run on several threads at once, which is why
    /// this dictionary is concurrent. An entry lives only from a command's Executing hook to its
    /// Executed hook.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, InsightsOperation> _pendingOperations = new ConcurrentDictionary<Guid, InsightsOperation>();

    private void StartTimingOperation<T>(DbCommand command, DbCommandInterceptionContext<T> interceptionContext)
    {
        var operationId = Guid.NewGuid();
        var stopwatch = Stopwatch.StartNew();

        // The Executed hook casts this UserState back to a Guid to find the entry added below.
        interceptionContext.UserState = operationId;
        _pendingOperations.TryAdd(
            operationId,
            new InsightsOperation(command, stopwatch));
    }

    private void StopTimingOperation<T>(DbCommand command, DbCommandInterceptionContext<T> interceptionContext)
    {
        var operationId = (Guid)interceptionContext.UserState;
        InsightsOperation operation;

        // The entry is removed whether or not it gets logged, so finished commands do not pile up.
        // For example, a 0.4 s query is removed and then skipped, while a 1.2 s query goes on to
        // be logged.
        if (_pendingOperations.TryRemove(operationId, out operation))
        {
            operation.Stopwatch.Stop();
            // Only track the operation time if it took at least 1 second
            if (operation.Stopwatch.Elapsed.TotalSeconds < 1)
                return;
            var dataLoggerService = LoggerService.Instance?.DataLoggerService;
            // When the logger instance or its data logger is null, the timing is discarded without
            // logging.
            if (dataLoggerService == null)
                return;
            dataLoggerService.LogDependency(
                command.CommandType.ToString(),
                "SQL",
                command.CommandText,
                new DateTimeOffset(operation.StartTime),
                operation.Stopwatch.Elapsed,
                interceptionContext.Exception == null);
        }
    }

    public void NonQueryExecuted(DbCommand command, DbCommandInterceptionContext<int> interceptionContext)
    {
        StopTimingOperation(command, interceptionContext);
    }

    public void NonQueryExecuting(DbCommand command, DbCommandInterceptionContext<int> interceptionContext)
    {
        StartTimingOperation(command, interceptionContext);
    }

    public void ReaderExecuted(
        DbCommand command,
        DbCommandInterceptionContext<DbDataReader> interceptionContext)
    {
        StopTimingOperation(command, interceptionContext);
    }

    public void ReaderExecuting(
        DbCommand command,
        DbCommandInterceptionContext<DbDataReader> interceptionContext)
    {
        StartTimingOperation(command, interceptionContext);
    }

    public void ScalarExecuted(DbCommand command, DbCommandInterceptionContext<object> interceptionContext)
    {
        StopTimingOperation(command, interceptionContext);
    }

    public void ScalarExecuting(DbCommand command, DbCommandInterceptionContext<object> interceptionContext)
    {
        StartTimingOperation(command, interceptionContext);
    }
}

internal class InsightsOperation
{
    public InsightsOperation(DbCommand command, Stopwatch stopwatch)
    {
        Command = command;
        Stopwatch = stopwatch;
    }

    public DbCommand Command { get; }

    public Stopwatch Stopwatch { get; }

    /// <summary>
    /// Read from the UTC clock when the object is built, just after the stopwatch starts. This is
    /// the start time passed to the logger.
    /// </summary>
    public DateTime StartTime { get; } = DateTime.UtcNow;
}
