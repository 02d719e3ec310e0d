/*
 * Lets a logger hold a swappable formatter that turns log items into text.
 */
namespace Jalranor.Common.Logging.Contracts
{
    public interface IFormattableLogger : ILogger
    {
        ILogItemFormatter Formatter { get; set; }
    }

    public interface ILogItemFormatter
    {
        string FormatItem(Models.ApplicationLogItem item);
    }
}
