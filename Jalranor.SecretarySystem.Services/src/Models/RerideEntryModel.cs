/*
 * Groups a reride entry's id and number with its competition, its events and the stock assigned to
 * it.
 */
using System.Collections.Generic;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services.Models
{
	public class RerideEntryModel
	{
		public int RerideEntryId { get; set; }
		public Competition Competition { get; set; }
		public List<Event> Events { get; set; }
		public int RerideNumber { get; set; }
		public StockModel Stock { get; set; }
	}
}
