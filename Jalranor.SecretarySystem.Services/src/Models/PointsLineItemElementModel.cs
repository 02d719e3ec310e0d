/*
 * Wraps an element of any type with independent boolean flags, all false until set, and holds no
 * logic.
 */
namespace Jalranor.SecretarySystem.Services.Models
{
    public class PointsLineItemElementModel<T>
    {
        public T Element { get; set; }

        /// <summary>
        /// Nothing here keeps this and the next turnout flag exclusive.
        /// </summary>
        public bool HasTurnoutAffectsPayout { get; set; }

        public bool HasTurnoutNotAffectsPayout { get; set; }

        public bool HasReride { get; set; }

        public bool HasInjury { get; set; }

        public bool Competed { get; set; }

        public bool HasDQRideCode { get; set; }
    }
}
