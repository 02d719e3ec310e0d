/*
 * Lookup of tours keyed by TourIds, with a numeric code, a name of up to 40 characters, a
 * description of up to 100, start and end dates and a series flag.
 */
using Jalranor.Common.Enum;
using System;
using System.ComponentModel.DataAnnotations;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    public class Tour
    {
        [Key()]
        public TourIds TourId { get; set; }

        public int TourCode { get; set; }

        [StringLength(40)]
        public string Name { get; set; }

        [StringLength(100)]
        public string Description { get; set; }

        /// <summary>
        /// Neither date is nullable, and nothing here checks that the end falls after the start.
        /// </summary>
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        public bool IsSeries { get; set; }
    }
}
