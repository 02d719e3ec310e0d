/*
 * Stores image bytes, optionally tagged with a report id and a rodeo id.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    public class ReportImage
    {
        [Key()]
        [Display(Name = "ID")]
        public int ReportImageId { get; set; }

        /// <summary>
        /// Neither id has a foreign key attribute or navigation, so both are plain nullable
        /// numbers.
        /// </summary>
        public int? ReportId { get; set; }

        public int? RodeoId { get; set; }

        public Byte[] Image { get; set; }
    }
}
