/*
 * Generic key/value option for a report parameter, with a selected flag and the value's runtime
 * type taken from T.
 */
using System;

namespace Jalranor.SecretarySystem.Services.Reporting
{
    public class ParameterValue<T>
    {
        public string Key { get; set; }
        public T Value { get; set; }
        public bool Selected { get; set; }
        public Type ElementType => typeof(T);
    }
}
