/*
 * Lookup entity keyed by an AnimalTypeIds enum value, with a short description.
 */
using Jalranor.Common.Enum;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    public class AnimalType
    {
        /// <summary>
        /// No Identity option is set, so the key is the enum value assigned in code; Description
        /// holds at most 20 characters.
        /// </summary>
        [Key()]
        [Display(Name = "ID")]
        public AnimalTypeIds AnimalTypeId { get; set; }

        [StringLength(20)]
        public String Description { get; set; }
    }
}
