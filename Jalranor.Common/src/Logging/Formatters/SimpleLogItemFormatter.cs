/*
 * Renders an ApplicationLogItem as a text block framed by lines of asterisks. The constructor is
 * private, so callers share one instance.
 */
using System;
using System.Text;
using Jalranor.Common.Logging.Contracts;
using Jalranor.Common.Logging.Models;

namespace Jalranor.Common.Logging.Formatters
{
    public class SimpleLogItemFormatter : ILogItemFormatter
    {
        public static SimpleLogItemFormatter Instance => instance;

        private static readonly SimpleLogItemFormatter instance = new SimpleLogItemFormatter();

        private SimpleLogItemFormatter() { }
        public string FormatItem(ApplicationLogItem item)
        {
            var sb = new StringBuilder();
            sb.AppendLine();
            // The frame is at least 20 asterisks and widens to fit the title: an 8-character title
            // gives 20, and a 30-character one gives 30.
            var length = Math.Max((item.Title ?? "").Length, 20);
            sb.AppendLine("".PadRight(length, '*'));
            if (!string.IsNullOrEmpty(item.Title))
                sb.AppendLine(item.Title);
            // "G" is the current culture's general date and long time pattern.
            sb.AppendLine(item.Timestamp.ToString("G"));
            sb.AppendLine($"Log Level: {item.LogLevel}\n");
            sb.AppendLine(item.Message);
            if (item.Exception != null)
            {
                // The exception's ToString output, stack trace included, follows a "--" separator.
                sb.AppendLine("\n--\n");
                sb.AppendLine(item.Exception.ToString());
            }

            sb.AppendLine("".PadRight(length, '*'));
            sb.AppendLine("");
            return sb.ToString();
        }
    }
}
