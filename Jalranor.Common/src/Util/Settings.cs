using System;
using System.Configuration;
using System.Linq;


namespace Jalranor.Common.Util
{
    /// <summary>
    /// Helper class for settings within the application
    /// </summary>
    public static class Settings
    {

        private static string _scoreServiceRootUrl;
        private static string _mediaServiceRootUrl;

        /// <summary>
        /// Score Service url, caches the setting after pulling from the config
        /// </summary>
        public static string ScoreServiceUrl
        {
            get
            {
                // The value is cached only once it is non-blank, so a blank setting is re-read on
                // every access. The key must exist: a missing key yields null and EndsWith throws.
                if (string.IsNullOrWhiteSpace(_scoreServiceRootUrl))
                {
                    _scoreServiceRootUrl = GetSetting("ScoreServiceUrl");
                    // The trailing slash lets relative paths be appended directly. Example: a
                    // value ending in api becomes api/, and appending scores gives api/scores.
                    if(_scoreServiceRootUrl.EndsWith("/") == false)
                    {
                        _scoreServiceRootUrl += "/";
                    }
                }

                return _scoreServiceRootUrl;
            }
        }

        /// <summary>
        /// Media Service url, caches the setting after pulling from the config
        /// </summary>
        public static string MediaServiceUrl
        {
            get
            {
                // Same caching and trailing-slash rules as ScoreServiceUrl.
                if (string.IsNullOrWhiteSpace(_mediaServiceRootUrl))
                {
                    _mediaServiceRootUrl = GetSetting("MediaServiceUrl");
                    if (_mediaServiceRootUrl.EndsWith("/") == false)
                    {
                        _mediaServiceRootUrl += "/";
                    }
                }

                return _mediaServiceRootUrl;
            }
        }

        /// <summary>
        /// Full URL for the log api
        /// </summary>
        public static string LogApi
        {
            get
            {
                // This setting is not cached and is read from config on every access, with no
                // slash added.
                return GetSetting("LogApi");
            }
        }

        /// <summary>
        /// Should we enable query logging
        /// </summary>
        public static bool EnableQueryLogging
        {
            get
            {
                bool configValue;
                // A missing or unparsable value leaves false. The parse ignores case, so True and
                // true both enable logging.
                Boolean.TryParse(ConfigurationManager.AppSettings["EnableQueryLogging"], out configValue);
                return configValue;
            }
        }

        /// <summary>
        /// Get the setting from the AppSettings
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private static string GetSetting(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }

    }
}
