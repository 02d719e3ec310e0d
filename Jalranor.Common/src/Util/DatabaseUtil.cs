/*
 * Helpers for ADO.NET data access. Typed column reads from an IDataRecord, with database nulls
 * turned into default values and errors wrapped with the column name. Comma-style list building
 * for text such as SQL IN clauses. Column lookup on an IDataReader.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Jalranor.Common.Util
{
    public static class DatabaseUtil
    {
        /// <summary>
        /// Gives a seven-digit fractional-second pattern for formatting timestamps as SQL Server
        /// text.
        /// </summary>
        public static string SQL_Server_Date_Format = "yyyy-MM-dd HH:mm:ss.fffffff";

        /// <summary>
        /// A null reader or a DBNull or null value gives default(DataType). Otherwise the value is
        /// cast directly, which for a boxed value type needs the exact stored type, so a smallint
        /// read as int fails. Any failure, including a missing column, is rethrown as
        /// ApplicationException naming the column.
        /// </summary>
        public static DataType GetValueFromReader<DataType>(this IDataRecord reader, string key)
        {
            try
            {
                if (reader != null)
                {
                    var value = reader[key];
                    if (value != null && value != DBNull.Value)
                    {
                        return (DataType)value;
                    }
                }

                return default(DataType);
            }
            catch (Exception ex)
            {
                throw new ApplicationException($"Error getting value from column '{key}'. Message: {ex.Message}");
            }
        }

        /// <summary>
        /// The column has to hold a short. Any nonzero value gives true, and database null gives
        /// false.
        /// </summary>
        public static bool GetBoolFromReader(IDataRecord reader, string key)
        {
            var value = GetValueFromReader<short>(reader, key);
            return value != 0;
        }

        /// <summary>
        /// Integers are written without quotes, so [1, 2, 3] with ',' gives "1, 2, 3".
        /// </summary>
        public static string GetDelimitedList(IEnumerable<int> integers, char delimiter)
        {
            const string FormatString = "{0}";
            return GetDelimitedList(integers.Select(integer => integer.ToString()), FormatString, delimiter);
        }

        /// <summary>
        /// Defaults to quoting each item, so ["a", "b"] with ',' gives "'a', 'b'".
        /// </summary>
        public static string GetDelimitedList(IEnumerable<string> strings, char delimiter)
        {
            return GetDelimitedList(strings, delimiter, true);
        }

        public static string GetDelimitedList(IEnumerable<string> strings, char delimiter, bool includeTicks)
        {
            var formatString = includeTicks ? "'{0}'" : "{0}";
            return GetDelimitedList(strings, formatString, delimiter);
        }

        /// <summary>
        /// Each item is put into formatString, and items are joined by the delimiter plus a space.
        /// An empty sequence gives an empty string. The items are inserted as they are, with
        /// nothing escaped.
        /// </summary>
        public static string GetDelimitedList(IEnumerable<string> strings, string formatString, char delimiter)
        {
            var enumerable = strings.Select(s => string.Format(formatString, s));
            return string.Join(string.Format("{0} ", delimiter), enumerable.ToArray());
        }

        /// <summary>
        /// Yields names lazily in ordinal order, so the reader has to stay open while the result is
        /// enumerated.
        /// </summary>
        public static IEnumerable<string> GetColumnNames(this IDataReader reader)
        {
            for (var i = 0; i < reader.FieldCount; i++)
            {
                yield return reader.GetName(i);
            }
        }

        /// <summary>
        /// Returns true on the first match. An exact ordinal match always counts, and a
        /// case-insensitive match counts only when ignoreCaseDifferences is set.
        /// </summary>
        public static bool ColumnExists(this IDataReader reader, string columnName, bool ignoreCaseDifferences)
        {
            for (var i = 0; i < reader.FieldCount; i++)
            {
                // SQL Server ignores case in column names.
                if (ignoreCaseDifferences && reader.GetName(i).Equals(columnName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }

                if (reader.GetName(i) == columnName)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
