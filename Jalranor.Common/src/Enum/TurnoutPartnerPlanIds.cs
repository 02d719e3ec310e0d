namespace Jalranor.Common.Enum
{
    /// <summary>
    /// What happens to a partner when a team member turns out
    /// </summary>
    public enum TurnoutPartnerPlanIds
    {
        /// <summary>
        /// No member is zero, so an unset plan is not a valid plan.
        /// </summary>
        DrawingOutPartner = 1,
        ReplacingMember = 2,
        TeamStatusUndecided = 3,
        TurnoutOutPartner = 4,
        DoctorReleasingPartner = 5
    }
}
