using System.ComponentModel;

namespace Jalranor.Common.Enum
{
    /// <summary>
    /// Event codes for the ZENSAVAN data. Values are stored, so keep existing numbers; Unknown at zero
    /// is the default and the "Please Select" prompt.
    /// </summary>
    public enum ZensavanEventIds
    {
        [Description("Please Select")] Unknown = 0,
        [Description("Bareback Riding")] BB = 1,
        [Description("Saddle Bronc Riding")] SB = 2,
        [Description("Bull Riding")] BR = 3,
        [Description("Steer Roping")] SR = 4,
        [Description("Tie - down Roping")] TD = 5,
        [Description("Team Roping")] TR = 6,
        [Description("Steer Wrestling")] SW = 7,
        [Description("Barrel Racing")] GB = 8,
        [Description("Xtreme Bulls")] XB = 9,
        [Description("Team Roping (Headers)")] TRHD = 10,
        [Description("Team Roping (Heelers)")] TRHL = 11,
        [Description("All-Around")] AA = 12,
        [Description("Breakaway Roping")] LB = 13,
        [Description("Market Beef")] MarketBeef = 14
    }
}
