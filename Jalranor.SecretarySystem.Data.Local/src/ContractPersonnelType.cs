namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using Jalranor.Common.Enum;

    /// <summary>
    /// Contract personnel type.
    /// </summary>
    public class ContractPersonnelType
    {
        /// <summary>
        /// Gets or Sets ID.
        /// </summary>
        [Key]
        [Display(Name = "ID")]
        public ContractPersonnelTypeIds ContractPersonnelTypeId { get; set; }

        /// <summary>
        /// Gets or Sets Code.
        /// </summary>
        [StringLength(20)]
        public string Code { get; set; }

        /// <summary>
        /// Gets or Sets Description.
        /// </summary>
        [StringLength(100)]
        public string Description { get; set; }

        /// <summary>
        /// Gets or Sets Sequence.
        /// </summary>
        public int Sequence { get; set; }

        /// <summary>
        /// Gets or sets Members.
        /// </summary>
        [JsonIgnore]
        public virtual ICollection<Member> Members { get; set; }

        /// <summary>
        /// Gets or sets MemberMasters.
        /// </summary>
        [JsonIgnore]
        public virtual ICollection<MemberMaster> MemberMasters { get; set; }
    }
}
