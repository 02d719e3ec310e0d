/*
 * Converts a competition flow hierarchy into tree nodes, each holding a list of headers as its
 * root. The converting constructor copies both directions recursively. The parameterless
 * constructor starts every list empty. The getters flatten the roots' event ids and bracket
 * numbers.
 */
using System.Collections.Generic;
using System.Linq;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Client.ViewModels {
	public class FlowTreeHierarchyModel {
		public FlowTreeHierarchyModel(CompetitionFlowHierarchyModel competitionFlowHierarchyModel) {
			// A null or empty source list leaves GoesTo or ComesFrom null, unlike the
			// parameterless constructor.
			if (competitionFlowHierarchyModel.GoesTo != null && competitionFlowHierarchyModel.GoesTo.Any()) {
				GoesTo = competitionFlowHierarchyModel.GoesTo.Select(g => new FlowTreeHierarchyModel(g)).ToList();
			}
			if (competitionFlowHierarchyModel.ComesFrom != null && competitionFlowHierarchyModel.ComesFrom.Any()) {
				ComesFrom = competitionFlowHierarchyModel.ComesFrom.Select(g => new FlowTreeHierarchyModel(g)).ToList();
			}
			Root = new List<CompetitionFlowHeaderModel> { competitionFlowHierarchyModel.Root };
			// The source Root is dereferenced here, so it must be non-null.
			CompetitionFlowId = competitionFlowHierarchyModel.Root.CompetitionFlowId;
		}
		public FlowTreeHierarchyModel() {
			Root = new List<CompetitionFlowHeaderModel>();
			GoesTo = new List<FlowTreeHierarchyModel>();
			ComesFrom = new List<FlowTreeHierarchyModel>();
		}

		public List<FlowTreeHierarchyModel> ComesFrom { get; set; }
		public List<FlowTreeHierarchyModel> GoesTo { get; set; }
		public List<CompetitionFlowHeaderModel> Root { get; set; }

		public List<int> CompetitionEventIds {
			get {
				if (Root == null || !Root.Any()) {
					return new List<int>();
				}
				return Root.SelectMany(r => r.CompetitionEventIds ?? new List<int>()).ToList();
			}
		}

		public int CompetitionFlowId { get; set; }

		public List<int> Brackets {
			get {
				// Returns null when no root has a bracket; otherwise one entry per root, 0 where
				// missing, e.g. brackets 3 and none give [3, 0].
				if (!Root.Any(r => r.BracketNumber.HasValue)) {
					return null;
				}
				return Root.Select(r => r.BracketNumber ?? 0).ToList();
			}
		}
	}
}
