/*
 * Reflection-based enum helpers for the Description attribute text in both directions, name
 * parsing that reports whether a name is undefined, and listing every value except one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Jalranor.Common.Util
{
    using Enum = System.Enum;

    public static class EnumerateUtil
    {
        /// <summary>
        /// Reads the DescriptionAttribute on the field named by value.ToString(). If the field has
        /// none, the enum name is returned.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            var attribute = (DescriptionAttribute[])value.GetType().GetField(value.ToString())
                .GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attribute.Length == 0)
            {
                return value.ToString();
            }

            return attribute[0].Description;
        }

        /// <summary>
        /// The name must match a defined member exactly and case-sensitively. Otherwise notDefined
        /// is set and default(T) is returned.
        /// </summary>
        public static T StringToEnum<T>(string name, out bool notDefined)
        {
            if (Enum.IsDefined(typeof(T), name))
            {
                notDefined = false;
                return (T)Enum.Parse(typeof(T), name);
            }

            notDefined = true;
            return default(T);
        }

        /// <summary>
        /// Enum.Parse throws on an unknown name, so this method has no fallback.
        /// </summary>
        public static T GetEnumValue<T>(Type type, string value)
        {
            return (T)Enum.Parse(type, value);
        }

        /// <summary>
        /// Comparison is by value, so an alias member sharing input's value is left out as well.
        /// </summary>
        public static List<T> GetAllBut<T>(this T input)
        {
            return Enum.GetValues(typeof(T)).OfType<T>().Where(v => !v.Equals(input)).ToList();
        }

        /// <summary>
        /// Returns the first public field whose Description equals the text exactly and
        /// case-sensitively, and throws ArgumentException when none matches.
        /// </summary>
        public static T GetEnumFromDescription<T>(string description)
        {
            var type = typeof(T);
            foreach (var field in type.GetFields())
            {
                if (Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) is DescriptionAttribute attribute
                    && attribute.Description == description)
                {
                    return (T)field.GetValue(null);
                }
            }

            throw new ArgumentException("Not found.", nameof(description));
        }
    }
}
