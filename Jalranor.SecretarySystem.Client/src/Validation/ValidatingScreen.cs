using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using Jalranor.SecretarySystem.Client.ViewModels;

namespace Jalranor.SecretarySystem.Client.Validation
{
    /// <summary>
    /// A screen whose properties are checked by their validation attributes ([Required] and the
    /// like). Bindings read each property's error through IDataErrorInfo, and the screen reads
    /// HasErrors and Error before it saves.
    /// </summary>
    public abstract class ValidatingScreen<T> : ViewModelBase, IDataErrorInfo
    {
        /// <summary>
        /// The properties of T that carry validation attributes.
        /// </summary>
        private static readonly PropertyInfo[] ValidatedProperties = typeof(T)
            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.GetIndexParameters().Length == 0 && p.GetCustomAttributes<ValidationAttribute>(true).Any())
            .ToArray();

        /// <summary>
        /// True when any validated property has an error.
        /// </summary>
        public bool HasErrors
        {
            get { return ValidatedProperties.Any(p => GetErrors(p).Any()); }
        }

        /// <summary>
        /// Every error of the screen, one per line; empty when there is none.
        /// </summary>
        public string Error
        {
            get { return string.Join("\r\n", ValidatedProperties.SelectMany(GetErrors)); }
        }

        /// <summary>
        /// The errors of the named property, one per line; empty when it has none.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                var property = ValidatedProperties.FirstOrDefault(p => p.Name == columnName);
                return property == null ? string.Empty : string.Join("\r\n", GetErrors(property));
            }
        }

        private IEnumerable<string> GetErrors(PropertyInfo property)
        {
            var results = new List<ValidationResult>();
            var context = new ValidationContext(this) { MemberName = property.Name };
            Validator.TryValidateProperty(property.GetValue(this), context, results);
            return results.Select(r => r.ErrorMessage);
        }
    }
}
