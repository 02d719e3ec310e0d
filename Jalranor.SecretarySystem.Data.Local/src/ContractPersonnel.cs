namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    using Jalranor.Common.Enum;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Represents a ContractPersonnel data object.
    /// </summary>
    public class ContractPersonnel
    {
        /// <summary>
        /// Gets or sets the primary key property.
        /// </summary>
        [Key]
        [Display(Name = "ID")]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ContractPersonnelId { get; set; }

        /// <summary>
        /// Gets or sets the RodeoId.
        /// </summary>
        public int RodeoId { get; set; }

        /// <summary>
        /// Gets or sets the Rodeo.
        /// </summary>
        [ForeignKey("RodeoId")]
        public Rodeo Rodeo { get; set; }

        /// <summary>
        /// Gets or sets the ContractPersonnelTypeId.
        /// </summary>
        public ContractPersonnelTypeIds ContractPersonnelTypeId { get; set; }

        /// <summary>
        /// Gets or sets the ContractPersonnelType.
        /// </summary>
        [ForeignKey("ContractPersonnelTypeId")]
        public ContractPersonnelType ContractPersonnelType { get; set; }

        /// <summary>
        /// Gets or sets the MemberId.
        /// </summary>
        public int? MemberId { get; set; }

        /// <summary>
        /// Gets or sets the Member.
        /// </summary>
        [ForeignKey("MemberId")]
        public Member Member { get; set; }

        /// <summary>
        /// Gets or sets the SequenceNumber.
        /// </summary>
        public int SequenceNumber { get; set; }

        /// <summary>
        /// Gets the name of the personnel
        /// </summary>
        [NotMapped]
        public string Name
        {
            get
            {
                // Member is optional because MemberId is nullable, so an unassigned slot shows an
                // empty name instead of failing.
                if (this.Member == null)
                {
                    return "";
                }

                return this.Member.GetName();
            }
        }

        /// <summary>
        /// Gets the Member Number
        /// </summary>
        [NotMapped]
        public int MemberNumber
        {
            get
            {
                if (this.Member == null)
                {
                    // 0 stands for "no member assigned" here, the same as when Member was simply
                    // not loaded.
                    return 0;
                }

                return this.Member.MemberNumber;
            }
        }

        /// <summary>
        /// Gets the specific Role
        /// </summary>
        [NotMapped]
        public string Role
        {
            get
            {
                // Empty string when the personnel type is not loaded, so UI bindings never receive
                // null.
                return this.ContractPersonnelType?.Description ?? "";
            }
        }
    }
}
