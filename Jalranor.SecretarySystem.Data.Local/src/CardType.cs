/*
 * Lookup of card types keyed by CardTypeIds, each optionally tied to an Organization and carrying
 * a one-character LegacyPrefix.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    public class CardType
    {
        [Key()]
        [Display(Name = "ID")]
        public CardTypeIds CardTypeId { get; set; }

        [StringLength(100)]
        public String Description { get; set; }

        /// <summary>
        /// Nullable, so a card type may have no organization; the attribute below binds this id to
        /// the Organization navigation.
        /// </summary>
        public OrganizationIds? OrganizationId { get; set; }

        [ForeignKey("OrganizationId")]
        public Organization Organization { get; set; }

        /// <summary>
        /// Limited to a single character.
        /// </summary>
        [StringLength(1)]
        public String LegacyPrefix { get; set; }
    }
}
