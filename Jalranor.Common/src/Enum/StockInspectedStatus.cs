/*
 * Whether stock has been inspected; the default zero value is NotInspected.
 */
using System.ComponentModel.DataAnnotations;

namespace Jalranor.Common.Enum
{
    public enum StockInspectedStatus
    {
        [Display(Name = "Not Inspected")] NotInspected = 0,

        [Display(Name = "Inspected")] Inspected = 1
    }
}
