/*
 * Checks the login request key helpers and the task-typed overloads of LoggerBase. The key tests
 * encrypt a username and password into one value and split it back. The logger tests use two small
 * subclasses: one keeps the last item passed to Log, and one also reports Debug as disabled.
 * Together they show which overloads reach Log.
 */
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Util;
using Xunit;

namespace Jalranor.SecretarySystem.Tests
{
    /// <summary>
    /// The login request key: the client encrypts "username\npassword" and the server splits it back.
    /// </summary>
    public class SecurityUtilTests
    {
        [Fact]
        public void EncryptUsername_RoundTripsThroughDecryptUsername()
        {
            var requestKey = SecurityUtil.EncryptUsername("secretary", "p@ss\nword");

            Assert.NotEqual("secretary\np@ss\nword", requestKey);
            // The password itself contains a newline, yet decryption yields exactly two parts, the
            // username and the whole password. Only the first separator splits: secretary,
            // newline, p@ss, newline, word becomes secretary and p@ss\nword.
            Assert.Equal(new[] { "secretary", "p@ss\nword" }, SecurityUtil.DecryptUsername(requestKey, true));
        }

        [Fact]
        public void DecryptUsername_WithoutSeparator_GivesNull()
        {
            Assert.Null(SecurityUtil.DecryptUsername(SecurityUtil.EncryptString("nopassword"), true));
            // The flag is true for the value made by EncryptString and false for the plain text in
            // the second call. A trailing separator with nothing after it must also give null.
            Assert.Null(SecurityUtil.DecryptUsername("secretary\n", false));
        }

        [Fact]
        public void LoggerBase_WarnWithTaskType_RecordsAWarning()
        {
            var logger = new LastItemLogger();

            logger.Warn(LogTaskType.Unknown, "warning");

            Assert.Equal(LogLevel.Warn, logger.Item.LogLevel);
        }

        [Fact]
        public void LoggerBase_DebugWithTaskType_IsNotWrittenWhileDebugIsDisabled()
        {
            var logger = new NoDebugLogger();

            logger.Debug(LogTaskType.Unknown, "debug");
            // Both Debug overloads, with and without the extra argument, must stay short of Log
            // while IsLogLevelEnabled reports Debug as off.
            logger.Debug(LogTaskType.Unknown, "debug", 1);

            Assert.Null(logger.Item);
        }

        private class LastItemLogger : LoggerBase
        {
            public ApplicationLogItem Item { get; private set; }

            /// <summary>
            /// Keeps only the latest item, so Item stays null until some overload actually writes.
            /// </summary>
            public override void Log(ApplicationLogItem item) => Item = item;
        }

        private class NoDebugLogger : LastItemLogger
        {
            /// <summary>
            /// Every level except Debug stays enabled, so only the Debug overloads are filtered.
            /// </summary>
            protected override bool IsLogLevelEnabled(LogLevel level) => level != LogLevel.Debug;
        }
    }
}
