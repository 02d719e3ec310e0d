/*
 * Reads a named report parameter as the caller's type. A null report or a missing name throws
 * InvalidOperationException; for a missing name the exception also carries the report name and key
 * in Data.
 */
using System;
using System.Linq;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services.Extensions
{
    public static class ReportExtensions
    {
        public static T GetParameterValue<T>(this Report report, string key)
        {
            if (report == null)
            {
                throw new InvalidOperationException("Report can not be null");
            }

            var parameter = report.Parameters.SingleOrDefault(p => p.Name == key);

            if (parameter == null)
            {
                throw new InvalidOperationException("Unable to find expected report parameter")
                {
                    Data = { { "Report", report.Name }, { "Key", key } }
                };
            }

            // A null value gives default(T). Otherwise the value is unboxed to T, which throws
            // InvalidCastException if the stored type differs from T.
            return parameter.Value != null ? (T)(object)parameter.Value : default(T);
        }
    }
}
