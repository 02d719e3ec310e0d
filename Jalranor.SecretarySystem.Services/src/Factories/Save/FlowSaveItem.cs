/*
 * Synchronises one rodeo's competition flows, and the competition event flows under them, from
 * downloaded rodeo data into the local database, then records New/Updated/Deleted/Unchanged counts
 * in the download summary. The work runs in two passes. The first pass matches downloaded flows to
 * local flows by FlowNumber, then adds, updates or deletes local flows and saves. The second pass
 * reloads the local flows so that newly saved ones have ids. It then links each downloaded event
 * flow to a local competition event through a chain of natural-key lookups, and adds, updates or
 * deletes local event flows the same way. Failures at any link are logged as warnings, and only
 * exceptions abort the whole save.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalranor.Common.Data.Contracts;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Logging.Services;
using Jalranor.Common.Logging.Services.Contracts;
using Jalranor.Common.Util;
using Jalranor.ScoreService.Entity;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services.Factories.Save
{
  public class FlowSaveItem : SaveItemBase, ISaveItem
  {
    public FlowSaveItem(ISecretarySystemUnitOfWork unitOfWork)
      : base(unitOfWork)
    {
    }

    public string Description
    {
      get
      {
        return "Flow";
      }
    }

    public int Order
    {
      get
      {
        return 14;
      }
    }

    /// <summary>
    /// The preview flag is handed to AsNoTrackingIf on every query and also gates each write, so a
    /// preview run computes the same summary counts without adding, removing or saving anything.
    /// The cancellation token is not consulted.
    /// </summary>
    public async Task<ServiceResponse> Save(RodeoSaveOperationArgs saveOperationArgs, CancellationToken token)
    {
      try
      {
        // These are the local flows of this rodeo only, and flows from other rodeos are never
        // matched or deleted. Changed properties on these loaded entities are never re-added; they
        // reach the database only through SaveChangesAsync on the unit of work that loaded them.
        List<CompetitionFlow> els = UnitOfWork.CompetitionFlows.Where(x => x.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId).AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();
        List<CompetitionFlow> addCompEventFlows = new List<CompetitionFlow>();
        // This holds the ids of local flows matched by a downloaded flow, which keeps them from
        // deletion. The next list holds the subset whose fields actually changed, stored once per
        // id.
        List<int> findExistingCompetitionEventFlowIds = new List<int>();
        List<int> actualUpdatedCompetitionEventFlowIds = new List<int>();
          
        // When the download has no flows this block is skipped, the matched list stays empty, and
        // every local flow of the rodeo lands in the remove list below.
        if (saveOperationArgs.DownloadedRodeoData.CompetitionFlows != null && saveOperationArgs.DownloadedRodeoData.CompetitionFlows.Count > 0)
        {
          foreach (Jalranor.ScoreService.Entity.CompetitionFlow competitionEventFlow in saveOperationArgs.DownloadedRodeoData.CompetitionFlows)
          {
            //find existing 
            CompetitionFlow findCompetitionEventFlow = els.FirstOrDefault(x => x.FlowNumber == competitionEventFlow.FlowNumber) ?? new CompetitionFlow();
            // A fresh CompetitionFlow created by the fallback above has default field values, so
            // it normally fails this comparison and gets every field copied. A matched flow is
            // only touched when at least one of these fields differs from the downloaded one.
            if (findCompetitionEventFlow.RodeoId != saveOperationArgs.ExistingRodeo.RodeoId ||
            findCompetitionEventFlow.FlowNumber != competitionEventFlow.FlowNumber ||
            findCompetitionEventFlow.BackToBack != competitionEventFlow.BackToBack ||
            findCompetitionEventFlow.FillOrder != competitionEventFlow.FillOrder ||
            findCompetitionEventFlow.AdvancementType != competitionEventFlow.AdvancementType ||
            findCompetitionEventFlow.AdvanceTopN != competitionEventFlow.AdvanceTopN ||
            findCompetitionEventFlow.AdvanceValue != competitionEventFlow.AdvanceValue ||
            findCompetitionEventFlow.PlacementType != competitionEventFlow.PlacementType)
            {
              findCompetitionEventFlow.RodeoId = saveOperationArgs.ExistingRodeo.RodeoId;
              findCompetitionEventFlow.FlowNumber = competitionEventFlow.FlowNumber;
              findCompetitionEventFlow.BackToBack = competitionEventFlow.BackToBack;
              findCompetitionEventFlow.FillOrder = competitionEventFlow.FillOrder;
              findCompetitionEventFlow.AdvancementType = competitionEventFlow.AdvancementType;
              findCompetitionEventFlow.AdvanceTopN = competitionEventFlow.AdvanceTopN;
              findCompetitionEventFlow.AdvanceValue = competitionEventFlow.AdvanceValue;
              findCompetitionEventFlow.PlacementType = competitionEventFlow.PlacementType;
              // An id of 0 means the row is not yet in the database, so it is reported as new
              // rather than updated. Contains keeps one id from being counted twice when two
              // downloaded flows share its FlowNumber.
              if (findCompetitionEventFlow.CompetitionFlowId > 0 &&
                !actualUpdatedCompetitionEventFlowIds.Contains(findCompetitionEventFlow.CompetitionFlowId))
              {
                actualUpdatedCompetitionEventFlowIds.Add(findCompetitionEventFlow.CompetitionFlowId);
              }
            }

            //add new
            if (findCompetitionEventFlow.CompetitionFlowId == 0)
            {
              addCompEventFlows.Add(findCompetitionEventFlow);
            }
            else
            {
              findExistingCompetitionEventFlowIds.Add(findCompetitionEventFlow.CompetitionFlowId);
            }
          }
        }

        // A local flow survives only if some downloaded flow matched it by FlowNumber. For
        // example, local flows 1, 2 and 3 against downloaded flows 1 and 3 leave flow 2 in this
        // list.
        List<CompetitionFlow> removeCompEventFlows = els.Where(x => !findExistingCompetitionEventFlowIds
          .Contains(x.CompetitionFlowId)).ToList();

        if (!saveOperationArgs.PreviewOnly)
        {
          if (addCompEventFlows.Count > 0)
          {
            UnitOfWork.CompetitionFlows.AddRange(addCompEventFlows);
          }

          if (removeCompEventFlows.Count > 0)
          {
            UnitOfWork.CompetitionFlows.RemoveRange(removeCompEventFlows);
          }

          // This first save has to happen before the event-flow pass, because it gives newly added
          // flows their database ids, and the reload below needs those ids.
          await UnitOfWork.SaveChangesAsync();
        }

        saveOperationArgs.PartialDownloadInfo.DownloadSummary.CompetitionFlows.PreviewOnly = saveOperationArgs.PreviewOnly;
        saveOperationArgs.PartialDownloadInfo.DownloadSummary.CompetitionFlows.New = addCompEventFlows.Count;
        saveOperationArgs.PartialDownloadInfo.DownloadSummary.CompetitionFlows.Updated = actualUpdatedCompetitionEventFlowIds.Count;
        saveOperationArgs.PartialDownloadInfo.DownloadSummary.CompetitionFlows.Deleted = removeCompEventFlows.Count;
        // Unchanged is matched minus updated. For example, matched ids {5, 7, 9} with updated {7}
        // give 2.
        saveOperationArgs.PartialDownloadInfo.DownloadSummary.CompetitionFlows.Unchanged = findExistingCompetitionEventFlowIds.Count(x => !actualUpdatedCompetitionEventFlowIds.Contains(x));

        //****** Competition Event Flows ******************************

        //get competition events and link by event id
        List<Competition> comps = UnitOfWork.Competitions.Where(x => x.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId).AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();
        List<int> existingCompetitionIds = comps.Select(x => x.CompetitionId).ToList();
        List<CompetitionEvent> compEvents = UnitOfWork.CompetitionEvents.Where(x => existingCompetitionIds.Contains(x.CompetitionId)).AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();
        // The flows are reloaded rather than reused so that the rows added by the save above are
        // included. In preview nothing was saved, so newly downloaded flows are still absent and
        // their event flows are skipped at the null check below.
        els = UnitOfWork.CompetitionFlows.Where(x => x.RodeoId == saveOperationArgs.ExistingRodeo.RodeoId).AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();
        List<int> existingCompetitionEventFlowIds = els.Select(y => y.CompetitionFlowId).ToList();
        // Only event flows belonging to this rodeo's flows are loaded. That bounds both matching
        // and deletion to this rodeo.
        List<CompetitionEventFlow> compEventFlows = UnitOfWork.CompetitionEventFlows.Where(x => existingCompetitionEventFlowIds.Contains(x.CompetitionFlowId)).AsNoTrackingIf(saveOperationArgs.PreviewOnly).ToList();

        //process adds and updates
        List<CompetitionEventFlow> addCompEventFlowComps = new List<CompetitionEventFlow>();
        List<int> findExistingCompEventFlowCompIds = new List<int>();
        List<int> actualUpdatedCompEventFlowItems = new List<int>();

        // Iteration runs over the downloaded flows, so their list must be non-null as well as the
        // event-flow list. If either check fails, every loaded local event flow ends up in the
        // remove list.
        if (saveOperationArgs.DownloadedRodeoData.CompetitionEventFlows != null &&
          saveOperationArgs.DownloadedRodeoData.CompetitionEventFlows.Count > 0 &&
          saveOperationArgs.DownloadedRodeoData.CompetitionFlows != null)
        {
          foreach (Jalranor.ScoreService.Entity.CompetitionFlow nextEventFlow in saveOperationArgs.DownloadedRodeoData.CompetitionFlows)
          {
            //find corelated competition event
            CompetitionFlow findCompetitionEventFlow = els.FirstOrDefault(x => x.FlowNumber == nextEventFlow.FlowNumber);
            if (findCompetitionEventFlow != null)
            {
              // The downloaded CompetitionFlowId belongs to the download's own numbering. It is
              // used only to group the downloaded event flows under their downloaded flow, never
              // to look up local rows.
              List<Jalranor.ScoreService.Entity.CompetitionEventFlow> downloadedCompetitionEventFlows = saveOperationArgs.DownloadedRodeoData.CompetitionEventFlows.Where(x => x.CompetitionFlowId == nextEventFlow.CompetitionFlowId).ToList();
              if (downloadedCompetitionEventFlows.Count > 0)
              {
                foreach (Jalranor.ScoreService.Entity.CompetitionEventFlow nextCompEventFlowCompEvent in downloadedCompetitionEventFlows)
                {
                  Jalranor.ScoreService.Entity.CompetitionEvent findDownloadedCompetitionEvent = saveOperationArgs.DownloadedRodeoData.CompetitionEvents.FirstOrDefault(x => x.CompetitionEventId == nextCompEventFlowCompEvent.CompetitionEventId);
                  if (findDownloadedCompetitionEvent != null)
                  {
                    Jalranor.ScoreService.Entity.Competition findDownloadedCompetition = saveOperationArgs.DownloadedRodeoData.Competitions.FirstOrDefault(x => x.CompetitionId == findDownloadedCompetitionEvent.CompetitionId);
                    if (findDownloadedCompetition != null)
                    {
                      // Downloaded and local ids differ, so the local competition is found by
                      // CompetitionType plus SequenceNumber. The local competition event is then
                      // found by competition, EventId, GoNumber and SectionNumber.
                      Competition findCompetition = comps.FirstOrDefault(x => x.CompetitionType == findDownloadedCompetition.CompetitionType && x.SequenceNumber == findDownloadedCompetition.SequenceNumber);
                      if (findCompetition != null)
                      {
                        CompetitionEvent findCompetitionEvent = compEvents.FirstOrDefault(x => x.CompetitionId == findCompetition.CompetitionId && x.EventId == findDownloadedCompetitionEvent.EventId && x.GoNumber == findDownloadedCompetitionEvent.GoNumber && x.SectionNumber == findDownloadedCompetitionEvent.SectionNumber);
                        if (findCompetitionEvent != null)
                        {
                          // The key of an event flow is the local flow, the local competition
                          // event and ChildType. Two downloaded rows that differ only in ChildType
                          // therefore map to separate local rows.
                          CompetitionEventFlow findCompEventFlowCompEvent = compEventFlows.FirstOrDefault(x => x.CompetitionFlowId == findCompetitionEventFlow.CompetitionFlowId &&
                            x.CompetitionEventId == findCompetitionEvent.CompetitionEventId &&
                            x.ChildType == nextCompEventFlowCompEvent.ChildType) ?? new CompetitionEventFlow();

                          // Entries is the only non-key field, so an existing row counts as
                          // updated only when its Entries value changes.
                          if (findCompEventFlowCompEvent.CompetitionFlowId != findCompetitionEventFlow.CompetitionFlowId ||
                            findCompEventFlowCompEvent.CompetitionEventId != findCompetitionEvent.CompetitionEventId ||
                            findCompEventFlowCompEvent.ChildType != nextCompEventFlowCompEvent.ChildType ||
                            findCompEventFlowCompEvent.Entries != nextCompEventFlowCompEvent.Entries)
                          {
                            findCompEventFlowCompEvent.CompetitionFlowId = findCompetitionEventFlow.CompetitionFlowId;
                            findCompEventFlowCompEvent.CompetitionEventId = findCompetitionEvent.CompetitionEventId;
                            findCompEventFlowCompEvent.ChildType = nextCompEventFlowCompEvent.ChildType;
                            findCompEventFlowCompEvent.Entries = nextCompEventFlowCompEvent.Entries;

                            // As with flows, an id of 0 marks a row to be added, so it is excluded
                            // from the updated count.
                            if (findCompEventFlowCompEvent.CompetitionEventFlowId > 0 &&
                              !actualUpdatedCompEventFlowItems.Contains(findCompEventFlowCompEvent.CompetitionEventFlowId))
                            {
                              actualUpdatedCompEventFlowItems.Add(findCompEventFlowCompEvent.CompetitionEventFlowId);
                            }
                          }

                          //add new
                          if (findCompEventFlowCompEvent.CompetitionEventFlowId == 0)
                          {
                            addCompEventFlowComps.Add(findCompEventFlowCompEvent);
                          }
                          else
                          {
                            findExistingCompEventFlowCompIds.Add(findCompEventFlowCompEvent.CompetitionEventFlowId);
                          }
                        }
                        else
                        {
                          // Each missing link in the chain logs a FlowSync warning into Response
                          // and moves on to the next downloaded event flow. The save as a whole
                          // still completes.
                          this.Response = this.AddWarningToResponseAndLog(this.Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID, TaskType.FlowSync, LogLevel.Warn,
                            string.Format("CompetitionEvent ID {0} for {1} {2} in Competition Event Flow ID {3} not found in local database to add to flow records",
                            findDownloadedCompetitionEvent.CompetitionEventId, findCompetition.CompetitionType.ToString(),
                            findCompetition.SequenceNumber.ToString(), nextCompEventFlowCompEvent.CompetitionFlowId));
                        }
                      }
                      else
                      {
                        this.Response = this.AddWarningToResponseAndLog(this.Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID, TaskType.FlowSync, LogLevel.Warn, string.Format("Competition ID {0} for {1} {2} not found in local database to add to Event Entry record", findDownloadedCompetition.CompetitionId, findDownloadedCompetition.CompetitionType.GetDescription(), findDownloadedCompetition.SequenceNumber.ToString()));
                      }
                    }
                    else
                    {
                      Response = AddWarningToResponseAndLog(Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID, TaskType.FlowSync, LogLevel.Warn,
                        string.Format("Competition ID {0} in Competition Event Flow ID {1} not found in download data to add to flow records",
                        findDownloadedCompetitionEvent.CompetitionId, nextCompEventFlowCompEvent.CompetitionFlowId));
                    }
                  }
                  else
                  {
                    Response = AddWarningToResponseAndLog(Response, null, saveOperationArgs.DownloadedRodeoData.ZENSAVANRodeoID, TaskType.FlowSync, LogLevel.Warn,
                      string.Format("CompetitionEvent ID {0} in Competition Event Flow ID {1} not found in download data to add to flow records",
                      nextCompEventFlowCompEvent.CompetitionEventId, nextCompEventFlowCompEvent.CompetitionFlowId));
                  }
                }
              }
            }
          }
        }

        // Any loaded local event flow not matched above is removed. That includes those under
        // flows skipped because they had no local match.
        List<CompetitionEventFlow> removeCompEventFlowComps = compEventFlows.Where(x => !findExistingCompEventFlowCompIds
          .Contains(x.CompetitionEventFlowId)).ToList();

        //commit changes
        if (!saveOperationArgs.PreviewOnly)
        {
          if (addCompEventFlowComps.Count > 0)
          {
            UnitOfWork.CompetitionEventFlows.AddRange(addCompEventFlowComps);
          }

          if (removeCompEventFlowComps.Count > 0)
          {
            UnitOfWork.CompetitionEventFlows.RemoveRange(removeCompEventFlowComps);
          }

          // This second save commits only event-flow changes. The flow changes from the first save
          // stay committed even if this pass throws.
          await UnitOfWork.SaveChangesAsync();
        }

        saveOperationArgs.PartialDownloadInfo.DownloadSummary.CompetitionEventFlows.PreviewOnly = saveOperationArgs.PreviewOnly;
        saveOperationArgs.PartialDownloadInfo.DownloadSummary.CompetitionEventFlows.New = addCompEventFlowComps.Count;
        saveOperationArgs.PartialDownloadInfo.DownloadSummary.CompetitionEventFlows.Updated = actualUpdatedCompEventFlowItems.Count;
        saveOperationArgs.PartialDownloadInfo.DownloadSummary.CompetitionEventFlows.Deleted = removeCompEventFlowComps.Count;
        saveOperationArgs.PartialDownloadInfo.DownloadSummary.CompetitionEventFlows.Unchanged = findExistingCompEventFlowCompIds.Count(x => !actualUpdatedCompEventFlowItems.Contains(x));
      }
      catch (Exception ex)
      {
        // Exceptions are handed to CreateError instead of being rethrown. The method still returns
        // Response, and any summary counts not yet written keep their prior values.
        CreateError(ex, saveOperationArgs.ExistingRodeo.RodeoId, "Error in Save Flow:");
      }

      return this.Response;
    }
  }
}
