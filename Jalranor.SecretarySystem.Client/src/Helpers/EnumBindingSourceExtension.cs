/*
 * A XAML markup extension that supplies the values of an enum type as a list to bind to. Setting
 * EnumType rejects any type that is neither an enum nor a nullable enum. ProvideValue needs the
 * type to be set first. For a nullable enum it returns an array one slot longer than the list of
 * values.
 */
using System;
using System.Windows.Markup;

namespace Jalranor.Common.Enum
{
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
                // Setting the same type again does nothing, and null clears the type without the
                // enum check.
                if (value != _enumType)
                {
                    if (null != value)
                    {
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

            // A non-nullable enum type gets its values as GetValues returns them.
            if (actualEnumType == _enumType)
                return enumValues;

            // For example, a nullable enum with three members gives four elements: index 0 keeps
            // the zero value of the enum type, and the members fill indexes 1 to 3.
            var tempArray = Array.CreateInstance(actualEnumType, enumValues.Length + 1);

            enumValues.CopyTo(tempArray, 1);
            return tempArray;
        }
    }
}
