using System;
using System.IO;
using System.Reflection;

namespace Jalranor.SecretarySystem.Client.Helpers
{
    /// <summary>
    /// The version and build date of the running program, shown by the splash and About screens
    /// and sent with the log.
    /// </summary>
    public static class ApplicationBuildExtensions
    {
        /// <summary>
        /// The version of the client assembly.
        /// </summary>
        public static Version ApplicationVersion()
        {
            return ClientAssembly.GetName().Version ?? new Version(0, 0);
        }

        /// <summary>
        /// The date and time the client assembly was built: the time its file was written.
        /// </summary>
        public static DateTime ApplicationCompileDate()
        {
            var location = ClientAssembly.Location;
            return string.IsNullOrEmpty(location) ? DateTime.MinValue : File.GetLastWriteTime(location);
        }

        private static Assembly ClientAssembly => typeof(ApplicationBuildExtensions).Assembly;
    }
}
