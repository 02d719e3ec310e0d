/*
 * Follows the InnerException chain to its deepest exception.
 */
using System;

namespace Jalranor.Common.Util
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// If A wraps B and B wraps C, the method returns C. An exception with no inner exception
        /// is returned as it is.
        /// </summary>
        public static Exception GetInnermostException(this Exception ex)
        {
            if (ex.InnerException != null)
            {
                return GetInnermostException(ex.InnerException);
            }

            return ex;
        }
    }
}
