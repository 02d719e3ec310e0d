/*
 * Formats a contractor for display and accepts either a service-layer ContractorModel or a local
 * Contractor entity. The contractor of record is marked with a leading asterisk, and ConvertBack
 * builds a new Contractor entity from the typed name.
 */
using System;
using System.Windows.Data;//<--Requires reference to  PresentationFramework (System.Windows.Data)
using System.Globalization;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Client.Converters
{
    public class ContractorNamePrimaryConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var valueAsContractorModel = value as ContractorModel;
            // ContractorModel is tried first and the entity is the fallback; any other value,
            // including null, becomes an empty string.
            if (valueAsContractorModel == null)
            {
                var valueAsContractorModelEntity = value as Contractor;
                if (valueAsContractorModelEntity == null) return "";
                // Entity names are trimmed and a null name shows as empty.
                return string.Format("{0}", (valueAsContractorModelEntity.Name ?? "").Trim());
            }
            // A contractor of record shows as "* " followed by its name; the model's name is shown
            // untrimmed.
            return string.Format("{0}{1}", valueAsContractorModel.IsContractorOfRecord ? "* " : "", valueAsContractorModel.Name );
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ContractorId is always 0 here, and Name is null when the value is not a string.
            return new Contractor
            {
                Name = value as string,
                ContractorId = 0
            };
        }


    }
}
