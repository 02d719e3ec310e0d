using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Markup;

namespace Jalranor.Common.Enum
{
    public static class DescriptionHelper
    {
        public static TAttribute GetEnumAttribute<TAttribute>(this System.Enum enumVal) where TAttribute : Attribute
        {
            var type = enumVal.GetType();
            // enumVal must be a single defined member. A combined flags value or an undefined
            // number finds no member, so indexing memInfo[0] throws.
            var memInfo = type.GetMember(enumVal.ToString());
            var attributes = memInfo[0].GetCustomAttributes(typeof(TAttribute), false);
            return attributes.OfType<TAttribute>().FirstOrDefault();
        }

        public static string GetEnumDescription(this System.Enum enumValue)
        {
            var attrib = GetEnumAttribute<DescriptionAttribute>(enumValue);
            // Falls back to the member name when there is no Description attribute.
            return attrib?.Description ?? enumValue.ToString();
        }
    }

    // To support the UI for choosing Dates/DayOfWeek Masks for Rules.
    public class EnumBindingSourceExtension : MarkupExtension
    {
        private Type _enumType;

        public EnumBindingSourceExtension()
        {

        }

        public EnumBindingSourceExtension(Type enumType)
        {
            EnumType = enumType;
        }

        public Type EnumType
        {
            get => _enumType;
            set
            {
                // Setting the same type is a no-op. Null is accepted here but rejected later by
                // ProvideValue.
                if (value != _enumType)
                {
                    if (null != value)
                    {
                        // Nullable enum types are allowed and are validated against their
                        // underlying enum.
                        var enumType = Nullable.GetUnderlyingType(value) ?? value;

                        if (!enumType.IsEnum)
                            throw new ArgumentException("Type must be for an Enum.");
                    }

                    _enumType = value;
                }
            }
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (null == _enumType)
                throw new InvalidOperationException("The EnumType must be specified.");

            var actualEnumType = Nullable.GetUnderlyingType(_enumType) ?? _enumType;
            var enumValues = System.Enum.GetValues(actualEnumType);

            if (actualEnumType == _enumType)
                return enumValues;

            // For a nullable enum the array has one extra leading slot. That slot holds the enum's
            // zero value, not null. An enum with 3 members gives length 4, with the members at
            // indices 1–3.
            var tempArray = Array.CreateInstance(actualEnumType, enumValues.Length + 1);

            enumValues.CopyTo(tempArray, 1);
            return tempArray;
        }
    }

    public class EnumDescriptionTypeConverter : EnumConverter
    {
        public EnumDescriptionTypeConverter(Type type) : base(type) { }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Without a non-empty Description the result is an empty string, not the member name.
            // A combined flags value also finds no field and yields an empty string.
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
                            // Prefixes the member name, e.g. member Mon described as "Monday"
                            // gives "Mon-Monday".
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
