/*
 * Codes for the outcome of a ride, numbered without gaps from zero to thirty-four. None carries a
 * Description or Display attribute, so text built with ToString is the bare member name, such as
 * "NotReadyWhenCalled".
 */
namespace Jalranor.Common.Enum
{
    public enum RideCodeIds
    {
        Unknown = 0,
        Competed = 1,
        Injured = 2,
        Disqualified = 3,
        NotReadyWhenCalled = 4,
        Turnout = 5,
        UNUSED = 6,
        MissedOut = 7,
        TouchedWithFreeHand = 8,
        BuckedOff = 9,
        LostStirrup = 10,
        LostOrChangedHandOnRein = 11,
        BellRequired = 12,
        DoubleGrabbed = 13,
        HangingUp = 14,
        /// <summary>
        /// Reride is 15 here, a separate value from the reasons kept in RerideCodeIds.
        /// </summary>
        Reride = 15,
        Z = 16,
        LodgedSpursInRope = 17,
        FingerTuck = 18,
        Other = 19,
        NoScoreNoMoney = 20,
        NoScoreNoTimeMoneyCounts = 21,
        ElectedToNotShow = 22,
        Scratched = 23,
        NotRideNR = 24,
        NoDecision = 25,
        BareHand = 26,
        RerideOption = 27,
        RerideDeclined = 28,
        FF = 29,
        CR = 30,
        Atg = 31,
        RollingStock = 32,
        RollingStockReride = 33,
        VillainousWreck = 34
    }
}
