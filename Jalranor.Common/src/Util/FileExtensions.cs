/*
 * Reads a file's version resource and turns it into a Version, after logging the path at Info
 * level through the shared LoggerService instance.
 */
using System.Diagnostics;

namespace Jalranor.Common.Util
{
    using System;

    using Jalranor.Common.Logging;
    using Jalranor.Common.Logging.Models;

    public static class FileExtensions
    {
        public static Version GetFileVersion(this string file)
        {
            LoggerService.Instance.Log(LogLevel.Info, "File: " + file);
            var version = FileVersionInfo.GetVersionInfo(file).FileVersion;

            // fix any missing values
            if (string.IsNullOrWhiteSpace(version))
            {
                version = "0.0.0.0";
            }

            var spaceDashIndex = version.IndexOf(" ", StringComparison.Ordinal);
            if (spaceDashIndex != -1)
            {
                version = version.Substring(0, spaceDashIndex);
            }

            return new Version(version);
        }
    }
}
