/*
 * Stores one row per item a user added to a rodeo: the rodeo link, the username as plain text, and
 * an item id paired with an AddedItemTypes value.
 */
using Jalranor.Common.Enum;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    public class AddedItemsByUser
    {
        #region Constructors
        public AddedItemsByUser()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// The database assigns this key on insert, so a new row keeps 0 here until it is saved.
        /// </summary>
        [Key()]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Display(Name = "ID")]
        public int AddedItemsByUserId { get; set; }

        public int RodeoId { get; set; }

        [ForeignKey("RodeoId")]
        public Rodeo Rodeo { get; set; }

        public string Username { get; set; }

        /// <summary>
        /// No foreign key attribute sits on this id, so nothing in this class ties it to a table;
        /// AddedItemType is stored beside it.
        /// </summary>
        public int ItemId { get; set; }

        public AddedItemTypes AddedItemType { get; set; }
        #endregion
    }
}
