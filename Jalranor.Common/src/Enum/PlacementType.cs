/*
 * Names how a placement is set; Unknown is zero and the default, and Place alone has no
 * Description attribute.
 */
using System.ComponentModel;

namespace Jalranor.Common.Enum
{
    /// <summary>
    /// How a placement is determined
    /// </summary>
    public enum PlacementType
    {
        Unknown = 0,
        Place = 1,
        [Description("Based on Go Timed")] BasedOnGoTimed = 2,
        [Description("Based on Go Riding")] BasedOnGoRiding = 3,
        [Description("Previous Position")] PreviousPosition = 4
    }
}
