#region

using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

#endregion

namespace Jalranor.Common.Enum
{
    /// <summary>
    /// The Type of override. This is whether dollar amounts override or percentage amounts
    /// </summary>
    public enum OverridePayoutType
    {
        /// <summary>
        /// Override with a dollar amount
        /// </summary>
        [Display(Name = "Dollars")]
        [Description("Dollars")]
        Dollars = 0,

        /// <summary>
        /// Override with a percentage amount
        /// </summary>
        [Display(Name = "Percentage")]
        [Description("Percentage")]
        Percentage
    }
}
