/*
 * Synchronises each rule set's per-event go position defaults with a download, as one step of a
 * rodeo save. Downloaded defaults refer to rule sets by the download's ids, so each one is mapped
 * to a local rule set: first to the downloaded rule set with that id, then to the local rule set
 * with the same type and version. Local defaults whose rule set is in the download but whose key
 * is not are removed, and unmatched downloaded defaults are added. Matched defaults get their
 * placement fields refreshed, and the counts go into the download summary. A preview writes
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Jalranor.Common.Async;
using Jalranor.Common.Data.Entity;
using Jalranor.Common.Util;

using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services.Factories.Save
{
	public class RuleSetGoPositionDefaultSaveItem : SaveItemBase, ISaveItem
	{
		public RuleSetGoPositionDefaultSaveItem( ISecretarySystemUnitOfWork unitOfWork )
			: base( unitOfWork )
		{

		}

		public string Description
		{
			get
			{
				return "Save RuleSet GoPositionDefaults";
			}
		}

		public int Order
		{
			get
			{
				// A value of 30 is higher than the rule-set step's 2. This step depends on local
				// rule sets already existing so that downloaded defaults can be mapped to them.
				return 30;
			}
		}

		public async Task<ServiceResponse> Save( RodeoSaveOperationArgs saveOperationArgs, CancellationToken token )
		{
			try
			{
				// If cancellation is requested or there are no downloaded defaults, nothing is
				// removed, even when local defaults exist.
				if( token.IsCancellationRequested == false &&
				    saveOperationArgs.DownloadedRodeoData.RuleSetGoPositionDefaults != null &&
				    saveOperationArgs.DownloadedRodeoData.RuleSetGoPositionDefaults.Count > 0 )
				{
					var findLocalRuleSetGoPositionDefaults = UnitOfWork
					  .RuleSetGoPositionDefaults
					  .AsNoTrackingIf( saveOperationArgs.PreviewOnly ).ToList();

					var addRecords = new List<RuleSetGoPositionDefault>();
					var removeRecords = new List<RuleSetGoPositionDefault>();

					// Local rule sets are read from the store here. Rule sets that the rule-set
					// step only queued in a preview are absent, so defaults under them are neither
					// added nor counted.
					var findLocalRuleSets = UnitOfWork.RuleSets.AsNoTrackingIf( saveOperationArgs.PreviewOnly ).ToList();
					var findExistingRecordIDs = new List<int>();
					var actualUpdatedRecordIDs = new List<int>();

					//Remove records in local that do not exist in download.
					foreach( var currentRecord in findLocalRuleSetGoPositionDefaults )
					{
						// Removal maps in the other direction: local id to type and version, then
						// to the downloaded rule set. A local default whose rule set has no
						// downloaded counterpart is kept.
						var findRuleSet = findLocalRuleSets.FirstOrDefault( x => x.RuleSetId == currentRecord.RuleSetId );
						var findDownloadedRuleSet = findRuleSet != null ? saveOperationArgs.DownloadedRodeoData.RuleSets.FirstOrDefault( x => x.RuleSetType == findRuleSet.RuleSetType && x.Version == findRuleSet.Version ) : null;

						// The key is rule set, event, competition type, go type, go sequence
						// number and position. Placement type and value are not part of it.
						if( findDownloadedRuleSet != null &&
						    saveOperationArgs.DownloadedRodeoData.RuleSetGoPositionDefaults.Any( x =>
						                                                                         x.RuleSetId == findDownloadedRuleSet.RuleSetId &&
						                                                                         x.EventId == currentRecord.EventId &&
						                                                                         x.CompetitionType == currentRecord.CompetitionType &&
						                                                                         x.GoType == currentRecord.GoType &&
						                                                                         x.GoSequenceNumber == currentRecord.GoSequenceNumber &&
						                                                                         x.Position == currentRecord.Position ) == false )
						{
							removeRecords.Add( currentRecord );
						}
					}

					//Add records in download that do not exist in local
					foreach( var newRecord in saveOperationArgs.DownloadedRodeoData.RuleSetGoPositionDefaults )
					{
						// Example: a default with RuleSetId 12 finds downloaded rule set 12 with
						// type 3 and version 2. That leads to the local rule set with type 3,
						// version 2 and id 4, so the new row is stored under 4.
						var findDownloadedRuleSet = saveOperationArgs.DownloadedRodeoData.RuleSets.FirstOrDefault( x => x.RuleSetId == newRecord.RuleSetId );
						var findRuleSet = findDownloadedRuleSet != null ? findLocalRuleSets.FirstOrDefault( x => x.RuleSetType == findDownloadedRuleSet.RuleSetType && x.Version == findDownloadedRuleSet.Version ) : null;

						// A default with no matching local rule set is skipped. Otherwise, the
						// same key as in the removal loop decides whether the row already exists.
						if( findLocalRuleSetGoPositionDefaults.Any( x =>
						                                            ( findRuleSet != null ) &&
						                                            x.RuleSetId == findRuleSet.RuleSetId &&
						                                            x.EventId == newRecord.EventId &&
						                                            x.CompetitionType == newRecord.CompetitionType &&
						                                            x.GoType == newRecord.GoType &&
						                                            x.GoSequenceNumber == newRecord.GoSequenceNumber &&
						                                            x.Position == newRecord.Position ) == false && findRuleSet != null )
						{
							// An id of 0 leaves the key for the store to assign.
							addRecords.Add( new RuleSetGoPositionDefault
							                {
								                RuleSetGoPositionDefaultId = 0,
								                RuleSetId = findRuleSet.RuleSetId,
								                EventId = newRecord.EventId,
								                CompetitionType = newRecord.CompetitionType,
								                GoSequenceNumber = newRecord.GoSequenceNumber,
								                GoType = newRecord.GoType,
								                Position = newRecord.Position,
								                PositionPlaceTypeId = newRecord.PositionPlaceTypeId,
								                PositionPlaceValue = newRecord.PositionPlaceValue
							                } );
						}
					}

					//Update Record
					foreach( var newRecord in saveOperationArgs.DownloadedRodeoData.RuleSetGoPositionDefaults )
					{
						var findDownloadedRuleSet = saveOperationArgs.DownloadedRodeoData.RuleSets.FirstOrDefault( x => x.RuleSetId == newRecord.RuleSetId );
						var findRuleSet = findDownloadedRuleSet != null ? findLocalRuleSets.FirstOrDefault( x => x.RuleSetType == findDownloadedRuleSet.RuleSetType && x.Version == findDownloadedRuleSet.Version ) : null;

						// Only rows loaded from the store are searched, so rows queued in
						// addRecords are never also counted as updated.
						var findRecord = findLocalRuleSetGoPositionDefaults.FirstOrDefault( x =>
						                                                                    findRuleSet != null &&
						                                                                    x.RuleSetId == findRuleSet.RuleSetId &&
						                                                                    x.EventId == newRecord.EventId &&
						                                                                    x.CompetitionType == newRecord.CompetitionType &&
						                                                                    x.GoType == newRecord.GoType &&
						                                                                    x.GoSequenceNumber == newRecord.GoSequenceNumber &&
						                                                                    x.Position == newRecord.Position );

						if( findRecord != null )
						{
							// Only the two placement fields can change on a matched row, because
							// every other compared field is part of the key.
							if( findRecord.PositionPlaceTypeId != newRecord.PositionPlaceTypeId ||
							    findRecord.PositionPlaceValue != newRecord.PositionPlaceValue )
							{
								findRecord.PositionPlaceTypeId = newRecord.PositionPlaceTypeId;
								findRecord.PositionPlaceValue = newRecord.PositionPlaceValue;

								actualUpdatedRecordIDs.Add( findRecord.RuleSetGoPositionDefaultId );
							}
						}

						// Each matched id is kept once whether or not it changed; the Unchanged
						// count later subtracts the updated ones.
						if( findRecord != null &&
						    findRecord.RuleSetGoPositionDefaultId > 0 &&
						    findExistingRecordIDs.Contains( findRecord.RuleSetGoPositionDefaultId ) == false )
						{
							findExistingRecordIDs.Add( findRecord.RuleSetGoPositionDefaultId );
						}
					}

					if( saveOperationArgs.PreviewOnly == false )
					{
						if( addRecords.Count > 0 )
						{
							UnitOfWork.RuleSetGoPositionDefaults.AddRange( addRecords );
						}

						if( removeRecords.Count > 0 )
						{
							// Removals, additions and the update-loop edits are all written by the
							// single SaveChangesAsync call below.
							UnitOfWork.RuleSetGoPositionDefaults.RemoveRange( removeRecords );
						}

						await UnitOfWork.SaveChangesAsync();
					}

					saveOperationArgs.PartialDownloadInfo.DownloadSummary.RuleSetGoPositionDefaults.PreviewOnly = saveOperationArgs.PreviewOnly;
					saveOperationArgs.PartialDownloadInfo.DownloadSummary.RuleSetGoPositionDefaults.New = addRecords.Count;
					saveOperationArgs.PartialDownloadInfo.DownloadSummary.RuleSetGoPositionDefaults.Updated = actualUpdatedRecordIDs.Count;
					// In a preview, New, Updated and Deleted still report what would have been
					// added, changed and removed.
					saveOperationArgs.PartialDownloadInfo.DownloadSummary.RuleSetGoPositionDefaults.Deleted = removeRecords.Count;
					// Example: matched ids 8, 9 and 10, with 9 updated, give Unchanged 2.
					saveOperationArgs.PartialDownloadInfo.DownloadSummary.RuleSetGoPositionDefaults.Unchanged = findExistingRecordIDs.Count( x => actualUpdatedRecordIDs.Contains( x ) == false );
				}
			}
			catch( Exception ex )
			{
				// Errors are recorded through CreateError against the existing rodeo, and Response
				// is returned instead of rethrowing.
				CreateError( ex, saveOperationArgs.ExistingRodeo.RodeoId, "Error in Save Go Position Defaults:" );
			}

			return Response;
		}
	}
}
