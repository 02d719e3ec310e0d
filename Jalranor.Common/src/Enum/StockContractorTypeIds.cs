/*
 * A stock contractor's role at a rodeo. The short member names differ from the shown text: Primary
 * displays as "Contractor of Record", Co as "Co-Contractor" and Sub as "Sub Contractor".
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Jalranor.Common.Enum
{
    /// <summary>
    /// The role of a stock contractor at a rodeo
    /// </summary>
    public enum StockContractorTypeIds
    {
        [Display(Name = "Unknown")]
        [Description("Unknown")]
        Unknown = 0,

        [Display(Name = "Contractor of Record")]
        [Description("Contractor of Record")]
        Primary = 1,

        [Display(Name = "Co-Contractor")]
        [Description("Co-Contractor")]
        Co = 2,

        [Display(Name = "Sub Contractor")]
        [Description("Sub Contractor")]
        Sub = 3
    }
}
