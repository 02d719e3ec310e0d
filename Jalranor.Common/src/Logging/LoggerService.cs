/*
 * Serves one shared LoggerBase instance that hands each log item to an injected IDataLoggerService
 * on a thread-pool task. Until DataLoggerService is set, items are null-checked and then
 * discarded.
 */
using Jalranor.Common.Logging.Contracts;
using Jalranor.Common.Logging.Models;

namespace Jalranor.Common.Logging
{
    using System;
    using System.Threading.Tasks;

    public class LoggerService : LoggerBase
	{
        // The only Instance of this class
        private static readonly LoggerService instance = new LoggerService();

        private LoggerService()
        {

        }

        public static LoggerService Instance
        {
            get { return instance; }
        }

        public IDataLoggerService DataLoggerService { get; set; }

	    public override void Log(ApplicationLogItem item)
	    {
	        Ensure.ArgumentNotNull(item, "item");

	        if (DataLoggerService == null)
	        {
                return;
	        }
            // Log returns before the write finishes, and the returned Task is not kept, so callers
            // cannot wait on or observe the write.
            Task.Run(async () =>
            {
                await DataLoggerService.LogItem(item);
            });
	    }
	}
}
