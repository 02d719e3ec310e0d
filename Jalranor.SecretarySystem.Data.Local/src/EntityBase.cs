using System;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    /// <summary>
    /// Base of the money tables (Fee, Payment): the original Zensavan id of the record and when
    /// and by whom it was created and last changed.
    /// </summary>
    public class EntityBase
    {
        /// <summary>
        /// The original Zensavan Id of the record.
        /// </summary>
        public int ZensavanId { get; set; }

        /// <summary>
        /// Gets or sets when the record was created.
        /// </summary>
        public DateTime? CreatedTime { get; set; }

        /// <summary>
        /// Gets or sets when the record was last changed.
        /// </summary>
        public DateTime LastModifiedTime { get; set; }

        /// <summary>
        /// Gets or sets who created the record.
        /// </summary>
        public string CreatedBy { get; set; }
    }
}
