using Jalranor.Common.Logging.Models;
using System;

namespace Jalranor.Common.Logging.Contracts
{
    /// <summary>
    /// Contract for every log write; each level offers overloads that add a task type, a rodeo id,
    /// view and control details, or an exception.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// The user's user name.
        /// </summary>
        string UserName { get; set; }

        /// <summary>
        /// Writes an audit message to the log.
        /// </summary>
        /// <param name="textChanged">The name of the TextBox which has been updated.</param>
        /// <param name="viewName">The name of the View containing the TextBox.</param>
        /// <param name="controlName">The name of the TextBox.</param>
        /// <param name="o">The object with the property to be updated.</param>
        /// <param name="textBoxText">The current text in the TextBox.</param>
        void Audit(LogTaskType taskType, string textChanged, string viewName, string controlName, object o, string textBoxText);

        /// <summary>
        /// Writes a debug message to the log.
        /// </summary>
        /// <param name="message">The error or informational message that the developer wants logged.</param>
        /// <param name="obj">Not Used.</param>
        void Debug(string message, object obj = null);
        /// <summary>
        /// Tags the entry with a task type so it can be grouped with others of the same task.
        /// </summary>
        void Debug(LogTaskType taskType, string message, object obj = null);
        /// <summary>
        /// Records the view, control, edited item and its new text alongside the message, matching
        /// the fields Audit takes.
        /// </summary>
        void Debug(LogTaskType taskType, string message, string view, string control, object item, string changedText);
        /// <summary>
        /// The rodeo id ties the entry to one rodeo; overloads without it leave the entry untied.
        /// </summary>
        void Debug(string message, int rodeoId, object obj = null);
        void Debug(LogTaskType taskType, string message, int rodeoId, object obj = null);
        void Debug(LogTaskType taskType, string message, string view, string control, object item, string changedText, int rodeoId);

        /// <summary>
        /// Writes an info message to the log.
        /// </summary>
        /// <param name="message">The error or informational message that the developer wants logged.</param>
        /// <param name="obj">Not Used.</param>
        void Info(string message, object obj = null);
        void Info(LogTaskType taskType, string message, object obj = null);
        void Info(LogTaskType taskType, string message, string view, string control, object item, string changedText);
        void Info(string message, int rodeoId, object obj = null);
        void Info(LogTaskType taskType, string message, int rodeoId, object obj = null);
        void Info(LogTaskType taskType, string message, string view, string control, object item, string changedText, int rodeoId);

        /// <summary>
        /// Writes a warning message to the log.
        /// </summary>
        /// <param name="message">The error or informational message that the developer wants logged.</param>
        /// <param name="obj">Not Used.</param>
        void Warn(string message, object obj = null);
        /// <summary>
        /// Warn accepts an exception so a recovered failure can keep its details without being
        /// logged as an error.
        /// </summary>
        void Warn(Exception exc, string message, object obj = null);
        void Warn(LogTaskType taskType, string message, object obj = null);
        void Warn(LogTaskType taskType, string message, string view, string control, object item, string changedText);
        void Warn(string message, int rodeoId, object obj = null);
        void Warn(Exception exc, string message, int rodeoId, object obj = null);
        void Warn(LogTaskType taskType, string message, int rodeoId, object obj = null);
        void Warn(LogTaskType taskType, string message, string view, string control, object item, string changedText, int rodeoId);

        /// <summary>
        /// Writes an error message to the log.
        /// </summary>
        /// <param name="message">The error or informational message that the developer wants logged.</param>
        /// <param name="obj">Not Used.</param>
        void Error(string message, object obj = null);
        /// <summary>
        /// With no message, the exception itself is the only text available for the entry.
        /// </summary>
        void Error(Exception exception, object obj = null);
        void Error(Exception exception, string message, object obj = null);
        void Error(LogTaskType taskType, string message, object obj = null);
        /// <summary>
        /// The task type comes before the exception, the reverse of the order in the overloads that
        /// take no task type.
        /// </summary>
        void Error(LogTaskType taskType, Exception ex, string message, object obj = null);
        void Error(LogTaskType taskType, string message, string view, string control, object item, string changedText);
        void Error(string message, int rodeoId, object obj = null);
        /// <summary>
        /// As with the other rodeo overloads, the id sits after the message or exception and before
        /// the optional object.
        /// </summary>
        void Error(Exception exception, int rodeoId, object obj = null);
        void Error(Exception exception, string message, int rodeoId, object obj = null);
        void Error(LogTaskType taskType, string message, int rodeoId, object obj = null);
        void Error(LogTaskType taskType, Exception ex, string message, int rodeoId, object obj = null);
        /// <summary>
        /// This overload carries every field: task type, message, view, control, item, changed text
        /// and rodeo.
        /// </summary>
        void Error(LogTaskType taskType, string message, string view, string control, object item, string changedText, int rodeoId);

        /// <summary>
        /// Writes an fatal message to the log.
        /// </summary>
        void Fatal(Exception exception, object obj = null);

        /// <summary>
        /// Writes an entry that is already built, for callers that fill in the fields themselves.
        /// </summary>
        void Log(ApplicationLogItem item);
    }
}
