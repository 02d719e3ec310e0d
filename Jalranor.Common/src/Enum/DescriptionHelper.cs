/*
 * Reads DescriptionAttribute text from enum members. The extension methods look the attribute up
 * by member name and fall back to the name. The type converters return the description, or
 * "name-description", and give an empty string when there is none.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Jalranor.Common.Enum
{
    public static class DescriptionHelper
    {
        /// <summary>
        /// The value must be a single named member, because its ToString name is what GetMember
        /// looks up. Only the first match's own attributes are read, and the first TAttribute
        /// found, or null, is returned.
        /// </summary>
        public static TAttribute GetEnumAttribute<TAttribute>(this System.Enum enumVal) where TAttribute : Attribute
        {
            var type = enumVal.GetType();
            var memInfo = type.GetMember(enumVal.ToString());
            var attributes = memInfo[0].GetCustomAttributes(typeof(TAttribute), false);
            return attributes.OfType<TAttribute>().FirstOrDefault();
        }

        public static string GetEnumDescription(this System.Enum enumValue)
        {
            var attrib = GetEnumAttribute<DescriptionAttribute>(enumValue);
            // Falls back to the member name only when the attribute or its Description is null; an
            // empty Description is returned as it is. For example, QB with
            // [Description("Quarterback")] gives "Quarterback", and without it gives "QB".
            return attrib?.Description ?? enumValue.ToString();
        }
    }

    public class EnumDescriptionTypeConverter : EnumConverter
    {
        public EnumDescriptionTypeConverter(Type type) : base(type) { }

        /// <summary>
        /// There is no fallback to the name here. A null value, a value with no matching field, or
        /// a missing or empty description all give an empty string. Other target types go to
        /// EnumConverter.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                if (value != null)
                {
                    var fi = value.GetType().GetField(value.ToString());
                    if (fi != null)
                    {
                        var attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
                        if (attributes.Length > 0 && !string.IsNullOrEmpty(attributes[0].Description))
                        {
                            return attributes[0].Description;
                        }
                    }
                }

                return string.Empty;
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    // Suitable for Dates and DayOfWeek Masks
    public class EnumCombineDescriptionTypeConverter : EnumConverter
    {
        public EnumCombineDescriptionTypeConverter(Type type) : base(type) { }

        /// <summary>
        /// The member name is put in front: Monday described as "Mon" becomes "Monday-Mon".
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                if (value != null)
                {
                    var fi = value.GetType().GetField(value.ToString());
                    if (fi != null)
                    {
                        var attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
                        if (attributes.Length > 0 && !string.IsNullOrEmpty(attributes[0].Description))
                        {
                            return value + "-" + attributes[0].Description;
                        }
                    }
                }

                return string.Empty;
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
