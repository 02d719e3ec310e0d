/*
 * Describes a team, optionally tied to a rodeo, with its number, name, type, initial points,
 * uniform and logo. It can also point to a parent team and a substitution team in the same table.
 * Members and ChildTeams are held only in memory, so the data layer never fills them and they stay
 * null until other code sets them.
 */
using Jalranor.Common.Enum;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    public class Team
    {
        #region Constructors
        public Team()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Assigned by the database on insert.
        /// </summary>
        [Key()]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Display(Name = "ID")]
        public int TeamId { get; set; }

        /// <summary>
        /// Nullable, so a team can exist without a rodeo.
        /// </summary>
        public int? RodeoId { get; set; }
        [ForeignKey("RodeoId")]
        public Rodeo Rodeo { get; set; }

        public int Number { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public TeamTypeIds TeamTypeId { get; set; }

        [ForeignKey("TeamTypeId")]
        public virtual TeamType TeamType { get; set; }

        /// <summary>
        /// Both self-references are nullable and each names its own navigation; the substitution
        /// link is kept separate from the parent link.
        /// </summary>
        [ForeignKey("ParentTeam")]
        public int? ParentTeamId { get; set; }
        public virtual Team ParentTeam { get; set; }

        [ForeignKey("SubstitutionTeam")]
        public int? SubstitutionTeamId { get; set; }
        public virtual Team SubstitutionTeam { get; set; }

        public decimal InitialPoints { get; set; }

        [StringLength(150)]
        public string Uniform { get; set; }

        [StringLength(256)]
        public string LogoURL { get; set; }
        /// <summary>
        /// Not mapped, so neither list is saved or loaded; the constructor leaves both null.
        /// </summary>
        [NotMapped]
        public List<TeamMember> Members { get; set; }
        [NotMapped]
        public List<Team> ChildTeams { get; set; }
        /// <summary>
        /// Declared here as a nullable int rather than inherited from ZensavanEntityBase, whose
        /// ZensavanId is not nullable.
        /// </summary>
        public int? ZensavanId { get; set; }
        #endregion
    }
}
