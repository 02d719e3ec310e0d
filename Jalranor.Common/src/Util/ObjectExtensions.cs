using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace Jalranor.Common.Util
{

    public static class ObjectExtensions
	{

		/// <summary>
		/// Create a new TResult object and copy in the input
		/// </summary>
		/// <typeparam name="TSource"></typeparam>
		/// <typeparam name="TResult"></typeparam>
		/// <param name="input"></param>
		/// <returns></returns>
		public static TResult Copy<TSource, TResult>(this TSource input, bool skipKeys = true) where TResult : new()
		{
			// Always passes a fresh output, so the null-output branch below only matters for
			// direct callers of the other overload.
			return Copy<TSource, TResult>(input, new TResult(), skipKeys);
		}

		/// <summary>
		/// Set the values of the output from the incoming object
		/// </summary>
		/// <typeparam name="TSource"></typeparam>
		/// <typeparam name="TResult"></typeparam>
		/// <param name="input"></param>
		/// <param name="output"></param>
		/// <returns></returns>
		public static TResult Copy<TSource, TResult>(this TSource input, TResult output, bool skipKeys = true) where TResult : new()
		{
			//return default if input is null
			if (input == null)
			{
				// A null input returns default even when an output was supplied, so the supplied
				// object is not returned.
				return default(TResult);
			}

			//return new item if output is null
			if (output == null)
			{
				output = new TResult();
			}

            //get reference to the input properties
            var sourceProperties = input.GetType().GetProperties()
                            .Where(p => p.CanRead);

			//get the writable output properties that also exist on the input
			foreach (PropertyInfo dest in (from p in output.GetType().GetProperties() where sourceProperties.Select(s => s.Name).Contains(p.Name) && p.CanWrite select p))
			{
				//get input property
				PropertyInfo source = sourceProperties.FirstOrDefault(p => p.Name == dest.Name && p.PropertyType == dest.PropertyType);
				// Only a property with the same name and type takes this path. A name match with a
				// different type goes to the conversion branch below.
				if (source != null)
				{
					//if skip key then see if the attribute exists on the destination
					if (skipKeys && IsKey(dest))
					{
						// Keys are only checked on the destination's attribute, so with skipKeys
						// off a key value is overwritten too.
						continue;
					}

					//set the input vs. output
					object sourceValue = source.GetValue(input);
					object destvalue = dest.GetValue(output);

					//grab the value from the input
					try
					{
						// A null source value always overwrites the destination. An equal value
						// skips the setter.
						if (sourceValue == null || !sourceValue.Equals(destvalue))
						{
							// A failing setter is logged and the remaining properties are still
							// copied.
							dest.SetValue(output, sourceValue);
						}

					}
					catch (Exception ex) { LoggerService.Instance.Log(LogLevel.Error, ex, "Error in Copy"); }
				}
				else
				{
                    //don't have an input reference, we might be dealing with an enum, first see if property is 
                    //same name, but different type
                    //if skip key then see if the attribute exists on the destination
                    if (skipKeys && IsKey(dest))
					{
						continue;
					}


                    // Matching by name alone finds a property here, because the loop only visits
                    // destination names that exist on the input.
                    source = sourceProperties.FirstOrDefault(p => p.Name == dest.Name);
                    //check if the source is nullable
                    if (IsNullableVersionOfType(source.PropertyType, dest.PropertyType))
                    {
                        //then get the value off the nullable item
                        var value = source.GetValue(input);
                        var destValue = dest.GetValue(output);
                        //if we don't match and it is not null then set it
                        if (value != null)
                        {
                            if (value != destValue)
                            {
                                dest.SetValue(output, value);
                            }
                        }
                    }
                    //destination is nullable check it
                    else if (IsNullableVersionOfType(dest.PropertyType, source.PropertyType))
                    {
                        //then get the value off the nullable item
                        var value = source.GetValue(input);
                        var destValue = dest.GetValue(output);
                        //if we don't match then set it
                        if (value != destValue)
                        {
                            dest.SetValue(output, value);
                        }
                    }
                    else if (source != null)
					{
						//see if the input is an enum and the output is an int, or vice versa
						if (source.PropertyType.IsEnum || source.PropertyType.IsNullableEnum() ||
                            dest.PropertyType.IsEnum || dest.PropertyType.IsNullableEnum())
						{
                            bool isInputNullableEnum = source.PropertyType.IsNullableEnum();
                            bool isOutputNullableEnum = dest.PropertyType.IsNullableEnum();

                            // Enum to enum maps by member name, not by number. Example: source
                            // member Red sets the destination member named Red. If no such member
                            // exists the destination falls back to the member with value 0 when
                            // one is defined, otherwise it is left unchanged. A null source
                            // becomes an empty name and takes the fallback.
                            if((source.PropertyType.IsEnum || isInputNullableEnum) && (dest.PropertyType.IsEnum || isOutputNullableEnum))
                            {
                                //compare based on string value
                                string inputValueString = source.GetValue(input)?.ToString() ?? string.Empty;
                                string dbValueString = dest.GetValue(output)?.ToString() ?? string.Empty;

                                //if we are not a nullable enum then store to the type
                                if (dest.PropertyType.IsEnum)
                                {
                                    if (System.Enum.IsDefined(dest.PropertyType, inputValueString))
                                    {
                                        dest.SetValue(output, System.Enum.Parse(dest.PropertyType, inputValueString, true));
                                    }
                                    //then set to the default value
                                    else if (System.Enum.IsDefined(dest.PropertyType, 0))
                                    {
                                        dest.SetValue(output, System.Enum.ToObject(dest.PropertyType, 0));
                                    }
                                }
                                else
                                {
                                    // For a nullable enum destination, an unknown or empty name
                                    // sets null instead of member 0.
                                    Type underlyingType = Nullable.GetUnderlyingType(dest.PropertyType);
                                    if (underlyingType != null && System.Enum.IsDefined(underlyingType, inputValueString))
                                    {
                                        dest.SetValue(output, System.Enum.Parse(underlyingType, inputValueString, true));
                                    }
                                    //then set to the default value
                                    else
                                    {
                                        dest.SetValue(output, null);
                                    }
                                }
                            }
                            else if (source.PropertyType.IsEnum || isInputNullableEnum)
                            {
                                //then determine which take data type
                                //if dest is a compatible numeric format, copy int value
                                if (IsNumeric(dest.PropertyType))
                                {
                                    int? actualValue = null;

                                    try
                                    {
                                        if (source.PropertyType.IsEnum)
                                        {
                                            actualValue = (int)source.GetValue(input);
                                        }
                                        else
                                        {
                                            actualValue = (int?)source.GetValue(input);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        ex.Message.ToString();
                                    }

                                    if (actualValue != null)
                                    {
                                        dest.SetValue(output, actualValue.Value);
                                    }

                                }
                            }
                            else
                            {
                                //grab the value from the input
                                object input_object = source.GetValue(input);

                                try
                                {
                                    if (dest.PropertyType.IsEnum)
                                    {
                                        if (input_object != null && System.Enum.IsDefined(dest.PropertyType, input_object))
                                        {
                                            dest.SetValue(output, System.Enum.ToObject(dest.PropertyType, input_object));
                                        }
                                        //then set to the default value
                                        else if (System.Enum.IsDefined(dest.PropertyType, 0))
                                        {
                                            dest.SetValue(output, System.Enum.ToObject(dest.PropertyType, 0));
                                        }
                                    }
                                    else
                                    {
                                        // For a nullable enum destination, a null or undefined
                                        // number sets null.
                                        Type nullableType = Nullable.GetUnderlyingType(dest.PropertyType);
                                        if (nullableType != null && input_object != null && System.Enum.IsDefined(nullableType, input_object))
                                        {
                                            dest.SetValue(output, System.Enum.ToObject(nullableType, input_object));
                                        }
                                        else
                                        {
                                            dest.SetValue(output, null);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ex.Message.ToString();
                                }
                            }
                        }
					}
				}
			}
			return output;
		}


        /// <summary>
        /// Extension to determine if type is a nullable enum
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public static bool IsNullableEnum(this Type t)
        {
            // True only for Nullable<TEnum>. A plain enum returns false.
            Type u = Nullable.GetUnderlyingType(t);
            return (u != null && u.IsEnum);
        }

            /// <summary>
            /// Extension to determine if type is a nullable version of the type we are comparing it to
            /// </summary>
            /// <param name="t"></param>
            /// <param name="compareType"></param>
            /// <returns></returns>
        public static bool IsNullableVersionOfType(this Type t, Type compareType)
        {
            // The argument order matters: (int?, int) is true and (int, int?) is false.
            Type u = Nullable.GetUnderlyingType(t);
            return (u != null && u == compareType);
        }

        
        /// <summary>
        /// Extension to determine if type compatable with numerics
        /// </summary>
        /// <param name="dataType"></param>
        /// <returns></returns>
        public static bool IsNumeric(this Type dataType)
        {
            if (dataType == null)
            {
                return false;
            }

            // The list has no decimal, byte, long-sized unsigned beyond ulong, or char, so those
            // destinations are not treated as numeric.
            return (dataType == typeof(int) ||
                    dataType == typeof(double) ||
                    dataType == typeof(Int64) ||
                    dataType == typeof(Int16) ||
                    dataType == typeof(float) ||
                    dataType == typeof(short) ||
                    dataType == typeof(Int32) ||
                    dataType == typeof(Int64) ||
                    dataType == typeof(UInt32) ||
                    dataType == typeof(UInt16) ||
                    dataType == typeof(uint) ||
                    dataType == typeof(ulong) ||
                    dataType == typeof(sbyte) ||
                    dataType == typeof(float));
        }


        private static bool IsKey(PropertyInfo dest)
		{
			// Matches the DataAnnotations KeyAttribute on the property.
			Attribute isKey = dest.GetCustomAttribute(typeof(KeyAttribute));
			if (isKey is KeyAttribute)
			{
				return true;
			}
			return false;
		}

        /// <summary>
        /// Get the value of the key attribute
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static int GetKey(this object input)
        {
            // Takes the first [Key] property in reflection order and returns 0 when there is none.
            // The key must be a non-null int, otherwise unboxing throws.
            var keyInfo = input.GetType().GetProperties().FirstOrDefault(IsKey);
            if (keyInfo != null) 
            { 
                return (int)keyInfo.GetValue(input);
            }
            return 0;
        }


        /// <summary>
        /// Get the ordinal item from the collection
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="input"></param>
        /// <param name="ordinal"></param>
        /// <returns></returns>
        public static T GetOrdinalItem<T>(this IList<T> input, int ordinal)
        {
            if (input == null || !input.Any())
            {
                return default(T);
            }

            // Wraps the ordinal around the count. Example: with count 3, ordinal 7 gives index 1.
            // The ordinal must be non-negative, since -1 % 3 is -1 and the indexer rejects it.
            return input[ordinal % input.Count];
        }
    }

}
