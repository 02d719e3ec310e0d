/*
 * Links a competition flow header to the flows that feed into it and the flows it leads to.
 */
using System.Collections.Generic;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Client.ViewModels {
	public class CompetitionFlowHierarchyModel {
		public List<CompetitionFlowHierarchyModel> ComesFrom { get; set; }
		public List<CompetitionFlowHierarchyModel> GoesTo { get; set; }
		public CompetitionFlowHeaderModel Root { get; set; }
	}
}
