/*
 * Guard helpers that throw an ArgumentNullException or ArgumentException when a caller's
 * precondition fails, passing the given name as the exception's argument.
 */
using System;

namespace Jalranor.Common
{
    public static class Ensure
    {
        /// <summary>
        /// The class constraint limits this check to reference types.
        /// </summary>
        public static void ArgumentNotNull<T>(T argument, string argumentName) where T : class
        {
            if (argument == null)
            {
                throw new ArgumentNullException(argumentName);
            }
        }

        /// <summary>
        /// Equality uses first.Equals, so a null first value throws NullReferenceException before
        /// any comparison happens.
        /// </summary>
        public static void AreEqual<T>(T first, T second, string paramName)
        {
            if (!first.Equals(second))
            {
                throw new ArgumentException(paramName);
            }
        }

        public static void IsTrue(bool condition, string paramName)
        {
            if (!condition)
            {
                throw new ArgumentException(paramName);
            }
        }
    }
}
