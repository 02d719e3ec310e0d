/*
 * Six log severities, numbered implicitly from Audit 0 to Fatal 5.
 */
namespace Jalranor.Common.Logging.Models
{
    public enum LogLevel
    {
        Audit,
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }
}
