using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Jalranor.Common.Enum
{
    public enum TurnoutCodeIds
    {
        /// <summary>
        /// The descriptions are the short codes shown to users.
        /// </summary>
        Unknown = 0,
        [Description("DO")]
        [Display(Name = "DO")]
        DrawOut = 1,
        [Description("DR")]
        [Display(Name="DR")]
        DoctorRelease = 2,
        [Description("NNTO")]
        [Display(Name="NNTO")]
        NonNotifiedAtRodeo = 3,
        [Description("NTO")]
        [Display(Name="NTO")]
        NotifiedAtProcom = 4,
        [Description("VI")]
        [Display(Name="VI")]
        VisibleInjury = 5,
        /// <summary>
        /// GBRelease shows as "VR", not GB; look it up by member, not by label.
        /// </summary>
        [Description("VR")]
        [Display(Name="VR")]
        GBRelease = 6,

        /// <summary>
        /// Disqualified.
        /// </summary>
        [Description("Disqualified")]
        Disqualified = 7,

        /// <summary>
        /// No Corral.
        /// </summary>
        [Description("No Corral")]
        NoCorral = 8,

        /// <summary>
        /// No Correspondence Course.
        /// </summary>
        [Description("No Correspondence Course")]
        NoCorrespondenceCourse = 9,

        /// <summary>
        /// Not Confirmed.
        /// </summary>
        [Description("Not Confirmed")]
        NotConfirmed = 10,

        /// <summary>
        /// Suspended.
        /// </summary>
        [Description("Suspended")]
        Suspended = 11,

        /// <summary>
        /// The bus rider's code (shown only for the bus event).
        /// </summary>
        CBS = 12,

        /// <summary>
        /// NoTurnOut.
        /// </summary>
        NoTurnOut = 13,

        /// <summary>
        /// TurnedOut.
        /// </summary>
        TurnedOut = 14,

        /// <summary>
        /// Exempt.
        /// </summary>
        Exempt = 15,
        Cancelled = 16,
        Hold = 17,
        NotSung = 18
    }
}
