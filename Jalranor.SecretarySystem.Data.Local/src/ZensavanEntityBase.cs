namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    /// <summary>
    /// Exposes an Zensavan Id removing the need to attach this property to all inherited tables.
    /// Implemented in the following tables:
    /// CompetitionEventFlowOverride,
    /// RulesetPayoffOverride
    /// TeamMember,
    /// </summary>
    public class ZensavanEntityBase
    {
        /// <summary>
        /// The original Zensavan Id of the record.
        /// </summary>
        public int ZensavanId { get; set; }
    }
}
