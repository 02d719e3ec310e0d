/*
 * Holds the view, control, item and modified text for one ApplicationLog entry.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    public class ApplicationLogDetail
    {
        /// <summary>
        /// Key and foreign key share this property, so a detail's key equals its log's key and each
        /// log has at most one detail row.
        /// </summary>
        [Key()]
        [ForeignKey("ApplicationLog")]
        public int ApplicationLogId { get; set; }

        public string View { get; set; }
        public string Control { get; set; }
        public string Item { get; set; }

        public string ModifiedText { get; set; }

        #region Navigation Properties

        public virtual ApplicationLog ApplicationLog { get; set; }
        #endregion
    }
}
