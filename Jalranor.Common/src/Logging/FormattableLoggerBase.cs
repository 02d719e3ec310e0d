/*
 * Gives derived loggers a replaceable formatter that turns each ApplicationLogItem into text
 * through FormatItem. The parameterless constructor uses the shared
 * SimpleLogItemFormatter.Instance. Both the constructor and the setter pass the value through
 * Ensure.ArgumentNotNull.
 */
namespace Jalranor.Common.Logging {
    using Contracts;
    using Formatters;
    using Models;

    public abstract class FormattableLoggerBase : LoggerBase, IFormattableLogger {
        private ILogItemFormatter formatter;

        public ILogItemFormatter Formatter {
            get { return formatter; }
            set
            {
                Ensure.ArgumentNotNull(value, "value");
                formatter = value;
            }
        }

        protected FormattableLoggerBase() : this(SimpleLogItemFormatter.Instance) { }

        protected FormattableLoggerBase(ILogItemFormatter formatter)
        {
            Ensure.ArgumentNotNull(formatter, "formatter");
            Formatter = formatter;
        }

        /// <summary>
        /// Reads the Formatter property on every call, so a formatter swapped in after construction
        /// applies from the next item on.
        /// </summary>
        protected string FormatItem(ApplicationLogItem item)
        {
            return Formatter.FormatItem(item);
        }
    }
}
