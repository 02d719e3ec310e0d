/*
 * Holds one competitor's row of results: name, event entries, score, average score and place,
 * team, position, place, payoff figures and two flags. It has no behavior, so whoever fills it
 * must compute derived values such as AvgScore, which is kept as display text.
 */
#region


using Caliburn.Micro;
using GongSolutions.Wpf.DragDrop;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Client.Helpers;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using System.Collections.Generic;
using System.Linq;
using ToastNotifications.Messages;
using Enumerable = System.Linq.Enumerable;

#endregion

namespace Jalranor.SecretarySystem.Client.ViewModels
{
	public class CompetitionFlowCompetitorModel
	{
		public string Name { get; set; }
		public List<EventEntry> EventEntries { get; set; }
		/// <summary>
		/// Nullable so that "no score yet" stays distinct from a real score of zero; Place, Payoff
		/// and TotalPayoff follow the same rule.
		/// </summary>
		public decimal? Score { get; set; }
		public string AvgScore { get; set; }
		public int AvgPlace { get; set; }
		public int TeamId { get; set; }
		public int Position { get; set; }
		public int? Place { get; set; }
		public decimal? Payoff { get; set; }
		public decimal? TotalPayoff { get; set; }
		public bool HasRideResult { get; set; }
		public bool IsBackToBack { get; set; }
	}
}
