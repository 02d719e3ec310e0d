/*
 * Holds one payment made by a person at a rodeo, plus ZensavanId from ZensavanModelBase.
 */
using Jalranor.Common.Enum;
using System;

namespace Jalranor.Common.Models
{
	public class PaymentModel : ZensavanModelBase
	{
		public int PaymentId { get; set; }
		public int RodeoId { get; set; }
		public int PersonId { get; set; }
		public PaymentType PaymentType { get; set; }
		public PaymentMethodType PaymentMethod { get; set; }
		public decimal Amount { get; set; }
		public decimal CashBack { get; set; }
		public string Comment { get; set; }
		public decimal CashOnly { get; set; }
		/// <summary>
		/// Both links are nullable ints, so a payment can stand with neither, either or both set.
		/// </summary>
		public int? AssociatedPaymentId { get; set; }
		public int? AssociatedFeeId { get; set; }
		public DateTime? PaymentDate { get; set; }
	}
}
