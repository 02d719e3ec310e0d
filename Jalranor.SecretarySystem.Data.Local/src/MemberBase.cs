using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Jalranor.Common.Enum;
using Jalranor.Common.Helpers;
using Jalranor.Common.Util;
using Newtonsoft.Json;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    /// <summary>
    /// The person fields shared by Member (a person copied into one rodeo) and MemberMaster (the
    /// master list shared across rodeos), with the name forms the screens show.
    /// </summary>
    public class MemberBase
    {
        #region Properties
        /// <summary>
        /// Gets or sets the ZENSAVAN person id, the key used to match downloads.
        /// </summary>
        public int ZensavanPersonId { get; set; }

        public int MemberNumber { get; set; }

        public int ScoreServiceId { get; set; }

        public OrganizationIds OrganizationId { get; set; }

        public CardTypeIds CardTypeId { get; set; }

        [ForeignKey("CardTypeId")]
        public CardType CardType { get; set; }

        public CardLevelIds? CardLevelId { get; set; }

        [ForeignKey("CardLevelId")]
        public CardLevel CardLevel { get; set; }

        public CircuitIds? CircuitId { get; set; }

        [ForeignKey("CircuitId")]
        public Circuit Circuit { get; set; }

        public PaymentOptionIds? PaymentOptionId { get; set; }

        [StringLength(50)]
        public string FirstName { get; set; }

        [StringLength(50)]
        public string MiddleName { get; set; }

        [StringLength(50)]
        public string LastName { get; set; }

        [StringLength(50)]
        public string Nickname { get; set; }

        [StringLength(150)]
        public string PublishName { get; set; }

        [StringLength(10)]
        public string Suffix { get; set; }

        /// <summary>
        /// Gets or sets the first name as printed on the membership card.
        /// </summary>
        [StringLength(50)]
        public string CardFirstName { get; set; }

        /// <summary>
        /// Gets or sets the last name as printed on the membership card.
        /// </summary>
        [StringLength(50)]
        public string CardLastName { get; set; }

        [StringLength(100)]
        public string HometownCity { get; set; }

        public StateIds? HometownStateId { get; set; }

        [ForeignKey("HometownStateId")]
        public State HometownState { get; set; }

        public int? AddressId { get; set; }

        [ForeignKey("AddressId")]
        public Address Address { get; set; }

        public int? HometownAddressId { get; set; }

        [ForeignKey("HometownAddressId")]
        public Address HometownAddress { get; set; }

        public bool Active { get; set; }

        [JsonIgnore]
        public virtual ICollection<ContractPersonnelType> ContractPersonnelTypes { get; set; }

        /// <summary>
        /// Gets the last-name-first form, see <see cref="GetInvertedName"/>. Not stored.
        /// </summary>
        [NotMapped]
        public string InvertedName
        {
            get
            {
                return this.GetInvertedName();
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// The display form: "Last, Nickname", or "Last, First" when there is no nickname.
        /// </summary>
        public string GetName()
        {
            return PersonNameHelper.GetDisplayName(this.FirstName, this.LastName, this.Nickname);
        }

        /// <summary>
        /// Last-name-first: "Last, First Suffix".
        /// </summary>
        public string GetInvertedName()
        {
            return string.Format("{0}, {1} {2}", this.LastName.SafeTrim(), this.FirstName.SafeTrim(), this.Suffix.SafeTrim()).Trim();
        }

        /// <summary>
        /// Last-name-first with the nickname: "Last, First Suffix (Nick)".
        /// </summary>
        public string GetGivenName()
        {
            return PersonNameHelper.GetGivenName(this.FirstName, this.LastName, this.Nickname, this.Suffix);
        }

        /// <summary>
        /// First-name-first with the nickname: "First (Nick) Last Suffix".
        /// </summary>
        public string GetNickname()
        {
            return PersonNameHelper.GetNickName(this.FirstName, this.LastName, this.Nickname, this.Suffix);
        }

        /// <summary>
        /// The publish name, or the inverted name when no publish name is set.
        /// </summary>
        public string GetPublishName()
        {
            if (string.IsNullOrWhiteSpace(this.PublishName))
            {
                return this.GetInvertedName();
            }

            return this.PublishName.SafeTrim();
        }
        #endregion
    }
}
