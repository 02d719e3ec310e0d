/*
 * Manages rodeo records for the secretary application. It reads and writes local rows through the
 * inherited UnitOfWork, fetches rodeo lists and timestamps from web services over HttpClient, and
 * removes a rodeo together with its dependent rows. Local rows carry both a local RodeoId and a
 * ZensavanRodeoId from the web, and methods differ in which one they match on. Delete clears child
 * tables in staged saves, and each stage runs only while the shared response still reports
 * success. Contract personnel sit in numbered slots per rodeo and role, and removing a member
 * leaves a blank slot whose number a later addition takes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading;
using System.Threading.Tasks;
using System.Configuration;
using Jalranor.Common.Data.Contracts;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;

namespace Jalranor.SecretarySystem.Services
{
    /// <summary>
    /// Apart from the two injected services, methods read UnitOfWork, ApplicationState, Settings
    /// and app settings rather than fields of this class.
    /// </summary>
    public class RodeoService : ServiceBase, IRodeoService
    {
        /// <summary>
        /// Only SetSecretaryOfRecord and PostStockContractorIds use the download client, and only
        /// IsRodeoComplete uses the competition event service, to mark empty events complete.
        /// </summary>
        public RodeoService(IDownloadApiClient downloadApiClient, ICompetitionEventService compEvtSvc)
        {
            CompetitionEventService = compEvtSvc;
            DownloadApiClient = downloadApiClient;
        }

        private IDownloadApiClient DownloadApiClient { get; set; }
        private ICompetitionEventService CompetitionEventService { get; }

        /// <summary>
        /// Retrieves a list of all rodeos from local database
        /// </summary>
        /// <returns>Returns a list of Rodeo objects ordered by city</returns>
        public ICollection<Rodeo> GetAll()
        {
            // Sorting happens in the query, so the list comes back ordered by RodeoCity. The
            // secretary flag is then set in memory on each row and is not saved here. Unlike
            // GetDownloadList, there is no check that the secretary number is above zero.
            var rodeos = UnitOfWork.Rodeos.OrderBy(r => r.RodeoCity).ToList();
            foreach (var r in rodeos)
            {
                r.UserIsSecretaryOfRecord = r.SecretaryMemberNumber == ApplicationState.MemberNumber;
            }
            return rodeos;
        }

        public Task<Rodeo> Get(int id)
        {
            // Matches on the local RodeoId and loads the circuit, type and season in the same
            // query. The task yields null when no row has that id.
            return UnitOfWork.Rodeos
                .Include(t => t.Circuit)
                .Include(o => o.RodeoType)
                .Include(rs => rs.RodeoSeason)
                .FirstOrDefaultAsync(r => r.RodeoId == id);
        }

        /// <summary>
        /// Sets the existsLocally bit to true in the local database for the given rodeo
        /// </summary>
        /// <param name="rodeoId">the (ZENSAVAN)rodeo id to be marked downloaded</param>
        public async Task<ServiceResponse> MarkRodeoDownloaded(int rodeoId)
        {
            // Nothing below sets Success to false. An exception from the query or the save is
            // thrown to the caller rather than reported in the response.
            ServiceResponse response = new ServiceResponse { Success = true, Message = string.Empty };
            var uow = UnitOfWork;

            // When no local rodeo has this Zensavan id, nothing changes and the response still reports
            // success.
            var rodeo = await uow.Rodeos.FirstOrDefaultAsync(r => r.ZensavanRodeoId == rodeoId);
            if (rodeo != null)
            {
                // Only the flag changes. The match above is on the web id, so a local RodeoId
                // passed by mistake matches only if the two numbers happen to coincide.
                rodeo.ExistsLocally = true;
            }

            // The save runs even when no row matched, and then it has nothing to write.
            await uow.SaveChangesAsync();
            return response;
        }

        /// <summary>
        /// Deletes the Rodeo and all associated information from the local database
        /// </summary>
        /// <param name="existingRodeo">The Rodeo to be deleted</param>
        public async Task<ServiceResponse> Delete(Rodeo existingRodeo)
        {
            // The response starts as success, and each stage below checks it. The first failure
            // stops every later stage, and its message is the one returned.
            var response = new ServiceResponse { Success = true, Message = string.Empty };
            // A null rodeo, or a RodeoId of zero or less, skips all work and goes to the failure
            // branch at the end.
            if (existingRodeo != null && existingRodeo.RodeoId > 0)
            {
                // Phase one only queues removals of child rows keyed by RodeoId across many
                // tables. Nothing is written until the SaveChangesAsync after the contractor
                // block.
                var uow = UnitOfWork;
                var fees = uow.Fees.Where(x => x.RodeoId == existingRodeo.RodeoId).ToList();
                if (fees.Count > 0)
                {
                    uow.Fees.RemoveRange(fees);
                }
                var payments = uow.Payments.Where(x => x.RodeoId == existingRodeo.RodeoId).ToList();
                if (payments.Count > 0)
                {
                    uow.Payments.RemoveRange(payments);
                }
                var eventFeeConfigurations = uow.EventFeeConfigurations.Where(x => x.RodeoId == existingRodeo.RodeoId).ToList();
                if (eventFeeConfigurations.Count > 0)
                {
                    uow.EventFeeConfigurations.RemoveRange(eventFeeConfigurations);
                }
                var eventMoneyConfiguration = uow.EventMoneyConfigurations.Where(x => x.RodeoId == existingRodeo.RodeoId).ToList();
                if (eventMoneyConfiguration.Count > 0)
                {
                    uow.EventMoneyConfigurations.RemoveRange(eventMoneyConfiguration);
                }
                var entries = uow.EventEntries.Where(x => x.RodeoId == existingRodeo.RodeoId).ToList();
                if (entries.Count > 0)
                {
                    uow.EventEntries.RemoveRange(entries);
                }
                var rides = uow.Rides.Where(x => x.RodeoId == existingRodeo.RodeoId).ToList();
                if (rides.Count > 0)
                {
                    uow.Rides.RemoveRange(rides);
                }
                var reriderequests = uow.RerideEntries.Where(x => x.RodeoId == existingRodeo.RodeoId).ToList();
                if (reriderequests.Count > 0)
                {
                    uow.RerideEntries.RemoveRange(reriderequests);
                }
                var exhibitreglist = uow.ExhibitEntries.Where(x => x.RodeoId == existingRodeo.RodeoId).ToList();
                if (exhibitreglist != null && exhibitreglist.Count > 0)
                {
                    uow.ExhibitEntries.RemoveRange(exhibitreglist);
                }
                // Reride histories are found through their event entry, not by a RodeoId of their
                // own. The entries removed above are only queued and still exist in the database,
                // so this join still matches.
                var rideHistories = uow.RerideHistories.Where(x => x.EventEntry.RodeoId == existingRodeo.RodeoId).ToList();
                if (rideHistories.Count > 0)
                {
                    uow.RerideHistories.RemoveRange(rideHistories);
                }
                var tradeHistories = uow.TradeHistories.Where(x => x.RodeoId == existingRodeo.RodeoId).ToList();
                if (tradeHistories != null && tradeHistories.Count > 0)
                {
                    uow.TradeHistories.RemoveRange(tradeHistories);
                }
                var replacmentHistory = uow.ReplacementHistories.Where(x => x.RodeoId == existingRodeo.RodeoId).ToList();
                if (replacmentHistory != null && replacmentHistory.Count > 0)
                {
                    uow.ReplacementHistories.RemoveRange(replacmentHistory);
                }
                var contestantEvents = uow.ContestantEvents.Where(x => x.RodeoId == existingRodeo.RodeoId).ToList();
                if (contestantEvents != null && contestantEvents.Count > 0)
                {
                    uow.ContestantEvents.RemoveRange(contestantEvents);
                }
                var rodeoPayoffMasters = uow.RodeoTypePayoffMasters.Where(x => x.RodeoId == existingRodeo.RodeoId).ToList();
                if (rodeoPayoffMasters != null && rodeoPayoffMasters.Count > 0)
                {
                    uow.RodeoTypePayoffMasters.RemoveRange(rodeoPayoffMasters);
                }
                var rsPayoffMaster = uow.RuleSetPayoffMastersOverride.Where(x => x.RodeoId == existingRodeo.RodeoId).ToList();
                if (rsPayoffMaster != null && rsPayoffMaster.Count > 0)
                {
                    uow.RuleSetPayoffMastersOverride.RemoveRange(rsPayoffMaster);
                }
                var rsPayoffdecline = uow.RulesetPayoffOverrides.Where(x => x.RodeoId == existingRodeo.RodeoId).ToList();
                if (rsPayoffdecline != null && rsPayoffdecline.Count > 0)
                {
                    uow.RulesetPayoffOverrides.RemoveRange(rsPayoffdecline);
                }
                var rsPayoffPercent = uow.RuleSetPayoffPercentagesOverride.Where(x => x.RodeoId == existingRodeo.RodeoId).ToList();
                if (rsPayoffPercent != null && rsPayoffPercent.Count > 0)
                {
                    uow.RuleSetPayoffPercentagesOverride.RemoveRange(rsPayoffPercent);
                }
                var rsPayoffPlaces = uow.RuleSetPayoffPlacesOverride.Where(x => x.RodeoId == existingRodeo.RodeoId).ToList();
                if (rsPayoffPlaces != null && rsPayoffPlaces.Count > 0)
                {
                    uow.RuleSetPayoffPlacesOverride.RemoveRange(rsPayoffPlaces);
                }
                // Competition flows are loaded now but removed only after the first save. Their
                // child CompetitionEventFlows, found by flow id below, are therefore written away
                // before the flows themselves.
                var competitionEventFlows = uow.CompetitionFlows
                    .Where(x => x.RodeoId == existingRodeo.RodeoId).ToList();
                var ids = competitionEventFlows?.Select(x => { return x.CompetitionFlowId; }).ToList();
                if (ids != null && ids.Count > 0)
                {
                    // Child flow rows are selected by the parent flow ids, not by RodeoId. For
                    // example, flows 5 and 9 select every event flow with CompetitionFlowId 5 or
                    // 9.
                    var compEvtFlows = uow.CompetitionEventFlows.Where(x => ids.Contains(x.CompetitionFlowId)).ToList();
                    if (compEvtFlows != null && compEvtFlows.Count > 0)
                    {
                        uow.CompetitionEventFlows.RemoveRange(compEvtFlows);
                    }
                }
                var eventConfiguration = uow.EventConfigurations.Where(x => x.RodeoId == existingRodeo.RodeoId).ToList();
                if (eventConfiguration != null && eventConfiguration.Count > 0)
                {
                    uow.EventConfigurations.RemoveRange(eventConfiguration);
                }
                var contractPersonnels = uow.ContractPersonnel.Where(x => x.RodeoId == existingRodeo.RodeoId).ToList();
                if (contractPersonnels != null && contractPersonnels.Count > 0)
                {
                    uow.ContractPersonnel.RemoveRange(contractPersonnels);
                }
                var turnoutTrade = uow.TurnoutTradeProcessLogs.Where(x => x.RodeoId == existingRodeo.RodeoId).ToList();
                if (turnoutTrade.Count > 0)
                {
                    uow.TurnoutTradeProcessLogs.RemoveRange(turnoutTrade);
                }
                var rStock = uow.RodeoStock.Where(x => x.RodeoId == existingRodeo.RodeoId).ToList();
                if (rStock != null && rStock.Count > 0)
                {
                    uow.RodeoStock.RemoveRange(rStock);
                }
                var rStockContractors = uow.RodeoStockContractors.Where(x => x.RodeoId == existingRodeo.RodeoId).ToList();
                if (rStockContractors != null && rStockContractors.Count > 0)
                {
                    // Contractor event configurations hang off RodeoStockContractorId rather than
                    // RodeoId. They are found by the ids of this rodeo's contractors and removed
                    // in the same batch as those contractors.
                    List<int> rsc = rStockContractors.Select(t => t.RodeoStockContractorId).ToList();
                    List<RodeoStockContractorEventConfiguration> rsceList = uow.RodeoStockContractorEventConfiguration
                        .Where(y => rsc.Contains(y.RodeoStockContractorId)).ToList();
                    uow.RodeoStockContractorEventConfiguration.RemoveRange(rsceList);
                    uow.RodeoStockContractors.RemoveRange(rStockContractors);
                }

                // This first save commits every removal queued in phase one at once. This method
                // opens no transaction around this save and the later ones, so if a later stage
                // fails, the rows written away here stay deleted.
                try
                {
                    await uow.SaveChangesAsync();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    response.Success = false;
                    // When the exception has an inner exception that itself has an inner
                    // exception, the innermost message gets a stage-specific prefix. Otherwise
                    // only the top message is used, with no prefix. The same pattern repeats in
                    // every stage below.
                    if (ex.InnerException != null && ex.InnerException.InnerException != null)
                    {
                        response.Message = "Delete Rodeo failed: " + ex.InnerException.InnerException.Message;
                    }
                    else
                    {
                        response.Message = ex.Message;
                    }
                }

                if (response.Success)
                {
                    // The parent flows are removed in their own save, once their
                    // CompetitionEventFlows are already gone.
                    if (competitionEventFlows != null && competitionEventFlows.Count > 0)
                    {
                        uow.CompetitionFlows.RemoveRange(competitionEventFlows);
                    }
                    try
                    {
                        await uow.SaveChangesAsync();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        response.Success = false;
                        if (ex.InnerException != null && ex.InnerException.InnerException != null)
                        {
                            response.Message = "Delete Rodeo Flows failed: " + ex.InnerException.InnerException.Message;
                        }
                        else
                        {
                            response.Message = ex.Message;
                        }
                    }
                }

                if (response.Success)
                {
                    // Competition events are removed only after the flows from the two stages
                    // above have been saved away.
                    var competitionEvents = uow.CompetitionEvents
                        .Where(x => x.RodeoId == existingRodeo.RodeoId).ToList();
                    if (competitionEvents != null && competitionEvents.Count > 0)
                    {
                        uow.CompetitionEvents.RemoveRange(competitionEvents);
                    }
                    try
                    {
                        await uow.SaveChangesAsync();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        response.Success = false;
                        if (ex.InnerException != null && ex.InnerException.InnerException != null)
                        {
                            response.Message = "Delete Rodeo CompetitionEvent failed: " + ex.InnerException.InnerException.Message;
                        }
                        else
                        {
                            response.Message = ex.Message;
                        }
                    }
                }

                if (response.Success)
                {
                    // Competitions are only queued here. If there are team members, the team
                    // member save writes them; otherwise the standings stage's save does.
                    var competitions = uow.Competitions
                        .Where(x => x.RodeoId == existingRodeo.RodeoId).ToList();
                    if (competitions != null && competitions.Count > 0)
                    {
                        uow.Competitions.RemoveRange(competitions);
                    }

                    List<Team> existingTeams = uow.Teams.Where(x => x.RodeoId == existingRodeo.RodeoId).ToList();
                    if (existingTeams.Count > 0)
                    {
                        // ids is reused here to hold team ids, replacing the flow ids it held
                        // earlier.
                        ids = existingTeams.Select(x => { return x.TeamId; }).ToList();

                        List<TeamMember> existingTeamMembers = uow.TeamMembers.Where(x => ids.Contains(x.TeamId)).ToList();
                        if (existingTeamMembers.Count > 0)
                        {
                            uow.TeamMembers.RemoveRange(existingTeamMembers);
                            // This save writes the team member removals together with the queued
                            // competitions. The teams themselves are queued only after it.
                            try
                            {
                                await uow.SaveChangesAsync();
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                                response.Success = false;
                                if (ex.InnerException != null && ex.InnerException.InnerException != null)
                                {
                                    response.Message = "Delete Team Members failed: " + ex.InnerException.InnerException.Message;
                                }
                                else
                                {
                                    response.Message = ex.Message;
                                }
                            }
                        }
                        // Teams are queued even if the team member save failed. In that case
                        // Success is false and no later save in this method runs.
                        uow.Teams.RemoveRange(existingTeams);
                    }
                }

                if (response.Success)
                {
                    // The save in this stage also writes the competition and team removals queued
                    // in the previous stage.
                    var standings = uow.Standings
                        .Where(s => s.RodeoId == existingRodeo.RodeoId).ToList();
                    if (standings != null && standings.Count > 0)
                    {
                        uow.Standings.RemoveRange(standings);
                    }
                    try
                    {
                        await uow.SaveChangesAsync();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        response.Success = false;
                        if (ex.InnerException != null && ex.InnerException.InnerException != null)
                        {
                            response.Message = "Delete Rodeo Standings failed: " + ex.InnerException.InnerException.Message;
                        }
                        else
                        {
                            response.Message = ex.Message;
                        }
                    }
                }

                if (response.Success)
                {
                    var addedWinnings = uow.AddedWinnings
                        .Where(s => s.RodeoId == existingRodeo.RodeoId).ToList();
                    if (addedWinnings != null && addedWinnings.Count > 0)
                    {
                        uow.AddedWinnings.RemoveRange(addedWinnings);
                    }
                    try
                    {
                        await uow.SaveChangesAsync();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        response.Success = false;
                        if (ex.InnerException != null && ex.InnerException.InnerException != null)
                        {
                            response.Message = "Delete Rodeo AddedWinnings failed: " + ex.InnerException.InnerException.Message;
                        }
                        else
                        {
                            response.Message = ex.Message;
                        }
                    }
                }

                if (response.Success)
                {
                    var members = uow.Members
                        .Where(m => m.RodeoId == existingRodeo.RodeoId).ToList();
                    if (members != null && members.Count > 0)
                    {
                        uow.Members.RemoveRange(members);
                    }
                    try
                    {
                        await uow.SaveChangesAsync();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        response.Success = false;
                        if (ex.InnerException != null && ex.InnerException.InnerException != null)
                        {
                            response.Message = "Delete Rodeo Members failed: " + ex.InnerException.InnerException.Message;
                        }
                        else
                        {
                            response.Message = ex.Message;
                        }
                    }
                }

                if (response.Success)
                {
                    var logs = uow.ApplicationLog
                        .Where(a => a.RodeoId == existingRodeo.RodeoId).ToList();
                    // Log ids are collected first so that log details can be matched by
                    // ApplicationLogId and removed in the same save as their logs.
                    var appLogIds = logs.Select(s => { return s.ApplicationLogId; }).ToList();
                    if (logs.Count > 0)
                    {
                        var logDetails = uow.ApplicationLogDetails
                            .Where(a => appLogIds.Contains(a.ApplicationLogId)).ToList();
                        if (logDetails.Count > 0)
                        {
                            uow.ApplicationLogDetails.RemoveRange(logDetails);
                        }
                        uow.ApplicationLog.RemoveRange(logs);
                    }
                    try
                    {
                        await uow.SaveChangesAsync();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        response.Success = false;
                        if (ex.InnerException != null && ex.InnerException.InnerException != null)
                        {
                            response.Message = "Delete Application Logs failed: " + ex.InnerException.InnerException.Message;
                        }
                        else
                        {
                            response.Message = ex.Message;
                        }
                    }
                }

                // The main phone is read by the id on the passed rodeo object while the rodeo row
                // still exists. It is removed only after the rodeo row has been saved away.
                Phone mainPhone = null;
                if (response.Success)
                {
                    if (existingRodeo.MainPhoneId > 0)
                    {
                        mainPhone = uow.Phones.FirstOrDefault(x => x.PhoneId == existingRodeo.MainPhoneId);
                    }
                }

                if (response.Success)
                {
                    // The rodeo row is re-read by its id instead of removing the passed object.
                    // When no row is found, this stage does nothing and Success stays true.
                    var rodeo = uow.Rodeos.FirstOrDefault(r => r.RodeoId == existingRodeo.RodeoId);
                    if (rodeo != null)
                    {
                        try
                        {
                            uow.Rodeos.Remove(rodeo);
                            await uow.SaveChangesAsync();
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                            response.Success = false;
                            if (ex.InnerException != null && ex.InnerException.InnerException != null)
                            {
                                response.Message = "Delete Rodeo failed: " + ex.InnerException.InnerException.Message;
                            }
                            else
                            {
                                response.Message = ex.Message;
                            }
                        }
                    }
                }

                if (response.Success)
                {
                    try
                    {
                        if (mainPhone != null)
                        {
                            uow.Phones.Remove(mainPhone);
                        }
                        // The save runs even when the rodeo had no main phone, and then it writes
                        // nothing.
                        await uow.SaveChangesAsync();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        response.Success = false;
                        if (ex.InnerException != null && ex.InnerException.InnerException != null)
                        {
                            response.Message = "Delete Rodeo Phone failed: " + ex.InnerException.InnerException.Message;
                        }
                        else
                        {
                            response.Message = ex.Message;
                        }
                    }
                }

                if (response.Success)
                {
                    try
                    {
                        // Replacement contestants are removed last, after the rodeo row. The query
                        // goes to RemoveRange without a ToList, so it runs when RemoveRange
                        // enumerates it.
                        var reps = uow.ReplacementContestants.Where(r => r.RodeoId == existingRodeo.RodeoId);
                        uow.ReplacementContestants.RemoveRange(reps);
                        await uow.SaveChangesAsync();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        response.Success = false;
                        if (ex.InnerException != null && ex.InnerException.InnerException != null)
                        {
                            response.Message = "Delete Rodeo Address & Phone failed: " + ex.InnerException.InnerException.Message;
                        }
                        else
                        {
                            response.Message = ex.Message;
                        }
                    }
                }
            }
            else
            {
                response.Success = false;
                response.Message = "Could not delete Rodeo, was null or ID not populated";
            }
            return response;
        }

        public async Task<ServiceResponse> Delete(int localRodeoId)
        {
            ServiceResponse response = new ServiceResponse() { Success = true, Message = String.Empty };
            // Looks up the row by local RodeoId and hands it to the overload above. That
            // overload's response replaces the initial one.
            var rodeo = UnitOfWork.Rodeos.FirstOrDefault(x => x.RodeoId == localRodeoId);
            if (rodeo != null && rodeo.RodeoId == localRodeoId)
            {
                response = await Delete(rodeo);
            }
            else
            {
                response.Success = false;
                response.Message = $"Could not locate Rodeo with ID {localRodeoId}";
            }
            return response;
        }

        /// <summary>
        /// Call the Media Service, Format Controller Index
        /// </summary>
        /// <returns></returns>
        public async Task<ServiceResponse> CallAPFormat(int rodeoId)
        {
            // Logs the call, then issues one GET. The result carries the rodeo id whether or not
            // the call succeeds.
            LoggerService.Instance.Info(LogTaskType.Rodeos, "Calling Media Service for AP Format.");

            var serviceResponse = new ServiceResponse<int>() { Success = true, Message = String.Empty, Result = rodeoId };

            using (HttpClient client = new HttpClient())
            {
                try
                {
                    // BaseAddress comes from Settings, but the request URL below is built from app
                    // settings. When that string is an absolute URI, HttpClient ignores
                    // BaseAddress.
                    client.BaseAddress = new Uri(Settings.MediaServiceUrl);
                    // The MediaAppKey app setting is sent as the Token header.
                    client.DefaultRequestHeaders.Add("Token", ConfigurationManager.AppSettings["MediaAppKey"]);

                    string apiUrl = ConfigurationManager.AppSettings["MediaServiceUrl"];
                    apiUrl += ConfigurationManager.AppSettings["APFormatUrl"];
                    // The URL joins the MediaServiceUrl setting, the APFormatUrl setting, the
                    // rodeo id and a fixed false segment. Settings A and B with rodeoId 42 give
                    // AB/42/false.
                    apiUrl = apiUrl + "/" + rodeoId + "/" + "false";
                    HttpResponseMessage response = await client.GetAsync(apiUrl);
                    if (!response.IsSuccessStatusCode)
                    {
                        serviceResponse.Success = false;
                        // A non-success status stores the response body as the message. The status
                        // code itself is not recorded.
                        serviceResponse.Message = await response.Content.ReadAsStringAsync();
                    }
                }
                catch (Exception ex)
                {
                    serviceResponse.Success = false;
                    // The message stacks the top exception message, then the trimmed inner
                    // message, then the trimmed innermost message. Each goes on a new line and is
                    // added only when it is not empty.
                    serviceResponse.Message = ex.Message.ToString();
                    if (ex.InnerException != null && !String.IsNullOrEmpty(ex.InnerException.Message))
                    {
                        serviceResponse.Message += Environment.NewLine + StringUtil.SafeTrim(ex.InnerException.Message);
                    }
                    if (ex.InnerException != null && ex.InnerException.InnerException != null
                        && !String.IsNullOrEmpty(ex.InnerException.InnerException.Message))
                    {
                        serviceResponse.Message += Environment.NewLine + StringUtil.SafeTrim(ex.InnerException.InnerException.Message);
                    }
                    LoggerService.Instance.Error(ex, "AP Format call exception");
                }
            }

            return serviceResponse;
        }

        /// <summary>
        /// Retrieves the rodeo list from the API and returns a collection of rodeo objects, compares those
        /// with what exists locally and sets existsLocally flag on the model to true | false.
        /// </summary>
        /// <param name="loggedInMemberNumber">the logged in members number, used to determine if the
        ///  user is the secretary of record.</param>
        /// <returns>Returns the rodeo list with the rodeo objects.</returns>
        public async Task<ServiceResponse<ICollection<Rodeo>>> GetDownloadList(int loggedInMemberNumber, bool baseDownload, int rodeoSeasonId, CancellationToken token)
        {
            // The steps are: check cancellation, GET the list, copy each web model to a local
            // Rodeo, check cancellation again, flag each item against local rows, then sort.
            // Result starts as an empty list, so a failed call still returns a non-null Result.
            LoggerService.Instance.Info(LogTaskType.Rodeos, "Downloading Rodeo List");

            var serviceResponse = new ServiceResponse<ICollection<Rodeo>>() {
                Success = true, Message = string.Empty, Result = new List<Rodeo>()
            };

            // baseDownload picks which app setting supplies the list URL, and it labels log lines
            // Download or Restore.
            string downloadType = baseDownload ? "Download" : "Restore";

            using (HttpClient client = new HttpClient())
            {
                try
                {
                    // A token cancelled before the call goes straight to the
                    // OperationCanceledException handler, so no request is sent.
                    if (token.IsCancellationRequested)
                    {
                        throw new OperationCanceledException();
                    }

                    client.BaseAddress = new Uri(Settings.ScoreServiceUrl);
                    // With no current user, the Token header is sent as an empty string rather
                    // than left out.
                    client.DefaultRequestHeaders.Add("Token", ApplicationState.CurrentUser == null ? "" : ApplicationState.CurrentUser.AccessToken);

                    string apiUrl = baseDownload ? ConfigurationManager.AppSettings["RodeoDownloadListUrl"]
                                         : ConfigurationManager.AppSettings["RodeoRestoreListUrl"];
                    
                    // The setting must contain the literal {rodeoSeasonId}; season 7 turns
                    // list/{rodeoSeasonId} into list/7. A relative result is resolved against the
                    // score service BaseAddress.
                    apiUrl = apiUrl.Replace("{rodeoSeasonId}", rodeoSeasonId.ToString());

                    HttpResponseMessage response = await client.GetAsync(apiUrl, token);
                    if (response.IsSuccessStatusCode)
                    {
                        serviceResponse.Result = new List<Rodeo>();
                        // A null or empty body leaves Result as an empty list and still counts as
                        // success.
                        var rodeos = await response.Content.ReadAsAsync<List<RodeoModel>>(token);
                        if (rodeos != null && rodeos.Any())
                        {
                            serviceResponse.Result = new List<Rodeo>();

                            foreach (var rodeo in rodeos)
                            {
                                // Each web model is copied into a local entity. The web id is
                                // moved into ZensavanRodeoId, so the local RodeoId is not the web id.
                                var newRodeo = rodeo.Copy<RodeoModel, Rodeo>(true);
                                newRodeo.ZensavanRodeoId = rodeo.ZensavanId;
                                // First throws when no local state has the model's RodeoStateId.
                                // That exception falls to the general handler and fails the whole
                                // list, not just this rodeo.
                                newRodeo.RodeoState = UnitOfWork.States.AsNoTracking().First(s => s.StateId == newRodeo.RodeoStateId);

                                serviceResponse.Result.Add(newRodeo);
                            }
                        }

                        serviceResponse.Success = true;
                        serviceResponse.Message = response.ReasonPhrase;

                        if (token.IsCancellationRequested)
                        {
                            throw new OperationCanceledException();
                        }

                        if (serviceResponse.Success && serviceResponse.Result != null && serviceResponse.Result.Count > 0)
                        {
                            // One query fetches every local rodeo whose Zensavan id is in the list, and
                            // then each item is matched in memory.
                            var rodeoListSSIDs = serviceResponse.Result.Select(x => x.ZensavanRodeoId).ToList();
                            var localRodeos = UnitOfWork.Rodeos.Where(x => rodeoListSSIDs.Contains(x.ZensavanRodeoId)).ToList();

                            // ForEach runs over a copied list, but the items are the same Rodeo
                            // objects, so the flags set here stay on the objects in Result.
                            serviceResponse.Result.ToList().ForEach(x =>
                            {
                                // The test for a number above zero keeps a rodeo with no secretary
                                // (number 0) from matching a logged-in member number of 0.
                                x.UserIsSecretaryOfRecord = x.SecretaryMemberNumber == loggedInMemberNumber && x.SecretaryMemberNumber > 0;
                                // ExistsLocally shows whether a local rodeo with the same Zensavan id
                                // is present, not the value sent by the web service.
                                x.ExistsLocally = localRodeos.FirstOrDefault(y => y.ZensavanRodeoId == x.ZensavanRodeoId) != null;
                            });

                            // The sort is by city, then RodeoStateId, then StartDate. Two rodeos
                            // in one city with state ids 3 and 5 list the state 3 one first, and
                            // within one state the earlier start comes first.
                            serviceResponse.Result = serviceResponse.Result.ToList().OrderBy(x => x.RodeoCity).ThenBy(x => x.RodeoStateId).ThenBy(x => x.StartDate).ToList();
                        }

                        LoggerService.Instance.Info(string.Format("{0} Successfully pulled {1} rodeo records", downloadType, serviceResponse.Result.Count));
                    }
                    else
                    {
                        serviceResponse.Success = false;
                        serviceResponse.Message = await response.Content.ReadAsStringAsync();
                        LoggerService.Instance.Error(string.Format("{0} List Retrieval Error", downloadType), serviceResponse.Message);
                    }
                }
                catch (OperationCanceledException)
                {
                    serviceResponse.Success = false;
                    // Cancelled is set along with Success false, so callers can tell a cancel from
                    // an error. An HttpClient timeout raises TaskCanceledException, which derives
                    // from OperationCanceledException, so it also lands here.
                    serviceResponse.Cancelled = true;
                    serviceResponse.Message = "User cancelled rodeo update.";
                    LoggerService.Instance.Info(string.Format("{0} List Retrieval Cancelled by user", downloadType));
                }
                catch (Exception ex)
                {
                    serviceResponse.Success = false;
                    // The message stacks exception messages the same way as in CallAPFormat.
                    serviceResponse.Message = ex.Message.ToString();
                    if (ex.InnerException != null && !String.IsNullOrEmpty(ex.InnerException.Message))
                    {
                        serviceResponse.Message += Environment.NewLine + StringUtil.SafeTrim(ex.InnerException.Message);
                    }
                    if (ex.InnerException != null && ex.InnerException.InnerException != null
                        && !String.IsNullOrEmpty(ex.InnerException.InnerException.Message))
                    {
                        serviceResponse.Message += Environment.NewLine + StringUtil.SafeTrim(ex.InnerException.InnerException.Message);
                    }
                    LoggerService.Instance.Error(ex, string.Format("{0} List Retrieval Error", downloadType));
                }
            }

            return serviceResponse;
        }

        public async Task<ServiceResponse<RodeoModel>> GetArchiveUploadTimes(int rodeoId)
        {
            var serviceResponse = new ServiceResponse<RodeoModel>() { Success = true, Message = string.Empty, Result = new RodeoModel() };

            // Ids of zero or less are rejected before any HTTP call, and Result stays an empty
            // RodeoModel.
            if (rodeoId <= 0)
            {
                serviceResponse.Success = false;
                serviceResponse.Message = "Invalid rodeo id";
                return serviceResponse;
            }

            using (HttpClient client = new HttpClient())
            {
                try
                {
                    client.BaseAddress = new Uri(Settings.ScoreServiceUrl);
                    client.DefaultRequestHeaders.Add("Token", ApplicationState.CurrentUser == null ? "" : ApplicationState.CurrentUser.AccessToken);

                    string apiUrl = ConfigurationManager.AppSettings["ArchiveUpdateTimes"];
                    // The setting must contain the literal {rodeoId}, which is replaced by the id.
                    // This call uses no cancellation token.
                    apiUrl = apiUrl.Replace("{rodeoId}", rodeoId.ToString());

                    HttpResponseMessage response = await client.GetAsync(apiUrl);
                    if (response.IsSuccessStatusCode)
                    {
                        // On success, Result is cleared first, so a body that reads as null gives
                        // Success true with a null Result. On a non-success status, Result keeps
                        // the empty RodeoModel.
                        serviceResponse.Result = null;
                        var rodeo = await response.Content.ReadAsAsync<RodeoModel>();
                        if (rodeo != null)
                        {
                            serviceResponse.Result = rodeo;
                        }
                        serviceResponse.Success = true;
                        serviceResponse.Message = response.ReasonPhrase;

                        LoggerService.Instance.Info("Error geting archive and upload timestamps.");
                    }
                    else
                    {
                        serviceResponse.Success = false;
                        serviceResponse.Message = await response.Content.ReadAsStringAsync();
                        LoggerService.Instance.Error("Error geting archive and upload timestamps.", serviceResponse.Message);
                    }
                }
                catch (Exception ex)
                {
                    serviceResponse.Success = false;
                    serviceResponse.Message = ex.Message.ToString();
                    if (ex.InnerException != null && !String.IsNullOrEmpty(ex.InnerException.Message))
                    {
                        serviceResponse.Message += Environment.NewLine + StringUtil.SafeTrim(ex.InnerException.Message);
                    }
                    if (ex.InnerException != null && ex.InnerException.InnerException != null
                        && !String.IsNullOrEmpty(ex.InnerException.InnerException.Message))
                    {
                        serviceResponse.Message += Environment.NewLine + StringUtil.SafeTrim(ex.InnerException.InnerException.Message);
                    }
                    LoggerService.Instance.Error(ex, "Error geting archive and upload timestamps.");
                }
            }

            return serviceResponse;
        }

        public Task<List<Rodeo>> GetOldDownloadLocalRodeos(int rodeoNumber, DateTime rodeoStartDate)
        {
            // Matches the same rodeo Number with a start in an earlier calendar year than the
            // given date. A row from the same year, even months earlier, is not returned.
            return UnitOfWork.Rodeos.Where(x => x.Number == rodeoNumber && x.StartDate.Year < rodeoStartDate.Year).ToListAsync();
        }

        public bool GetDownloadTypeEnabled(DownloadType downloadType, Rodeo rodeoInfo)
        {
            // Full and OCE are always enabled, and WorldFinals depends on the local rodeo type.
            // Any other value falls through and returns false.
            bool retval = false;

            switch (downloadType)
            {
                case DownloadType.Full:
                case DownloadType.OCE:
                    retval = true;
                    break;
                case DownloadType.WorldFinals:
                    if (rodeoInfo == null)
                    {
                        return false;
                    }

                    // The type comes from the local row with the same Zensavan id, not from the
                    // passed object. With no such row, FirstOrDefault yields the default
                    // RodeoTypeId, and that default is what IsWorldStandingsFinals receives.
                    var rtid = UnitOfWork.Rodeos.AsNoTracking().Where(r => r.ZensavanRodeoId == rodeoInfo.ZensavanRodeoId).Select(r => r.RodeoTypeId).FirstOrDefault();
                    retval = rtid.IsWorldStandingsFinals();
                    break;
            }

            return retval;
        }

        /// <summary>
        /// Check to see if the given rodeo exists locally (in the rodeo table) by the Zensavan (Web) id
        /// </summary>
        /// <param name="zensavanRodeoId">Zensavan (Web) id of the rodeo</param>
        /// <returns>true/false</returns>
        public async Task<bool> RodeoExistsLocally(int zensavanRodeoId)
        {
            // Counts rows with the web id. Any count above zero, including duplicate rows, returns
            // true.
            return await UnitOfWork.Rodeos.Where(x => x.ZensavanRodeoId == zensavanRodeoId).CountAsync() > 0;
        }

        /// <summary>
        /// Update the given rodeo's settings
        /// </summary>
        /// <param name="item">the rodeo</param>
        public async Task<ServiceResponse> UpdateRodeo(Rodeo item)
        {
            ServiceResponse retval = new ServiceResponse();
            // A null item is logged and reported as a failure without touching the database.
            if (item == null)
            {
                retval.Message = "Rodeo not found.";
                retval.Success = false;

                LoggerService.Instance.Error("Unable to update.  Rodeo not found.");
            }
            else
            {
                var uow = UnitOfWork;
                // The row is found by local RodeoId. When none is found, the save still runs with
                // nothing to write, and the response reports Rodeo successfully updated.
                var rodeo = await uow.Rodeos.FirstOrDefaultAsync(r => r.RodeoId == item.RodeoId);
                if (rodeo != null)
                {
                    // Every editable field is copied from item onto the tracked entity, including
                    // ZensavanRodeoId and ExistsLocally. A partly filled item overwrites the stored
                    // values.
                    rodeo.RodeoStateId = item.RodeoStateId;
                    rodeo.RodeoCity = item.RodeoCity;
                    rodeo.ArchivedDate = item.ArchivedDate;
                    rodeo.CircuitId = item.CircuitId;
                    rodeo.EndDate = item.EndDate;
                    rodeo.ExistsLocally = item.ExistsLocally;
                    rodeo.MainPhoneId = item.MainPhoneId;
                    rodeo.Name = item.Name;
                    rodeo.Number = item.Number;
                    rodeo.OrganizationId = item.OrganizationId;
                    rodeo.ZensavanRodeoId = item.ZensavanRodeoId;
                    rodeo.PerformancePreference = item.PerformancePreference;
                    rodeo.RodeoComplete = item.RodeoComplete;
                    rodeo.RodeoSeasonId = item.RodeoSeasonId;
                    rodeo.RodeoTypeId = item.RodeoTypeId;
                    rodeo.SecretaryMemberNumber = item.SecretaryMemberNumber;
                    rodeo.SecretaryName = item.SecretaryName;
                    rodeo.StartDate = item.StartDate;
                    rodeo.UploadedDate = item.UploadedDate;
                    // The in-memory secretary flag is copied too, though GetAll recomputes it each
                    // time it reads.
                    rodeo.UserIsSecretaryOfRecord = item.UserIsSecretaryOfRecord;

                    rodeo.UseTagNumber = item.UseTagNumber;
                    rodeo.UseWorldStandings = item.UseWorldStandings;
                    rodeo.CalcWhatIfMoney = item.CalcWhatIfMoney;
                }

                try
                {
                    // A save failure is logged with the rodeo id and returned as a failure
                    // carrying the exception message; it is not thrown.
                    await uow.SaveChangesAsync();

                    retval.Message = "Rodeo successfully updated.";
                    retval.Success = true;
                    retval.Cancelled = false;
                }
                catch (Exception ex)
                {
                    retval.Message = "Exception " + ex.Message;
                    retval.Success = false;
                    LoggerService.Instance.Error(ex, "Error Updating Rodeo: " + ex.Message, item.RodeoId);
                }
            }

            return retval;
        }

        /// <summary>
        /// Retrieves a list of all the rodeo types
        /// </summary>
        /// <returns></returns>
        public List<RodeoType> GetAllRodeoTypes()
        {
            // Returns every rodeo type in the order the database gives, with no sorting.
            return UnitOfWork.RodeoTypes.ToList();
        }

        /// <summary>
        /// Retrieves the list of contractor personnel for the given rodeo.
        /// </summary>
        /// <param name="rodeoId">the rodeo</param>
        /// <returns>list of personnel</returns>
        public async Task<ServiceResponse<ICollection<ContractPersonnel>>> GetPersonnelForRodeo(int rodeoId)
        {
            var response = new ServiceResponse<ICollection<ContractPersonnel>>()
            {
                Success = true,
                Message = string.Empty,
                Result = null
            };

            // Exceptions go to HandleException and are then rethrown, so callers get the exception
            // rather than a failed response. After a successful query, Result holds a list, empty
            // when the rodeo has no personnel.
            try
            {
                // Member and ContractPersonnelType are loaded in the same query.
                var personnelList = await UnitOfWork.ContractPersonnel
                    .Include(x => x.Member)
                    .Include(x => x.ContractPersonnelType)
                    .Where(x => x.RodeoId == rodeoId).ToListAsync();

                ICollection<ContractPersonnel> personnel = OrderPersonnelList(personnelList);

                response.Result = personnel;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }

            return response;
        }

        /// <summary>
        /// Helper method to sort list for consistency in output.  Groups by type then sequence number.
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        private ICollection<ContractPersonnel> OrderPersonnelList(List<ContractPersonnel> list)
        {
            // A null or empty list is returned unchanged. Otherwise it is sorted by type id and
            // then sequence: (type 2, seq 1), (1, 2), (1, 1) become (1, 1), (1, 2), (2, 1).
            if (list != null && list.Count > 0)
            {
                list = list.OrderBy(x => x.ContractPersonnelTypeId).ThenBy(x => x.SequenceNumber).ToList();
            }
            return list;
        }

        /// <summary>
        /// Update the given member as a member of contractor personnel for the given rodeo.
        /// </summary>
        /// <param name="personnel">personnel model to update, includes ids of rodeo and member</param>
        /// <param name="onload">true when the personnel list is being built on load</param>
        /// <returns>updated contractor personnel id</returns>
        public async Task<ServiceResponse<int>> UpdatePersonnel(ContractPersonnel personnel, bool onload = false)
        {
            var response = new ServiceResponse<int>()
            {
                Success = true,
                Message = string.Empty,
                Result = 0
            };

            // A null personnel throws on the first check and reaches the handler, which rethrows
            // after HandleException. The three id checks return a failure response instead.
            try
            {
                if (personnel.RodeoId <= 0)
                {
                    response.Success = false;
                    response.Message = "Rodeo Id is not populated, cannot add Contract Personnel to Rodeo.";
                    return response;
                }

                if (personnel.MemberId <= 0)
                {
                    response.Success = false;
                    response.Message = "Member Id is not populated, cannot add Contract Personnel to Rodeo.";
                    return response;
                }

                if (personnel.ContractPersonnelTypeId <= 0)
                {
                    response.Success = false;
                    response.Message = "Personnel Type Id is not populated, cannot add Contract Personnel to Rodeo.";
                    return response;
                }

                // BackupRider is stored as BackupJudge. The remap comes before the duplicate check
                // and sequence lookup, so both use the stored type.
                if (personnel.ContractPersonnelTypeId == ContractPersonnelTypeIds.BackupRider)
                {
                    personnel.ContractPersonnelTypeId = ContractPersonnelTypeIds.BackupJudge;
                }

                // A new record (id 0), or one with no sequence, goes through the duplicate check
                // and gets a sequence. An existing record with both set skips both and is saved as
                // it is.
                if (personnel.ContractPersonnelId <= 0 || personnel.SequenceNumber <= 0)
                {
                    // A row matching member, type and rodeo counts as a duplicate and stops the
                    // update. The type here is already remapped.
                    var existing = await FindPersonnel(personnel);
                    if (existing != null)
                    {
                        response.Success = false;
                        response.Message = "Contract Personnel already exists for this Member, Type, and Rodeo.";
                        return response;
                    }

                    // The sequence is computed for the stored type.
                    personnel.SequenceNumber = await GetNextPersonnelSequence(personnel.RodeoId, personnel.ContractPersonnelTypeId, onload);
                }

                var uow = UnitOfWork;

                // AddOrUpdate without an identifier expression matches on the entity key, so id 0
                // is inserted and an existing id is updated.
                uow.ContractPersonnel.AddOrUpdate(personnel);
                await uow.SaveChangesAsync();

                response.Result = personnel.ContractPersonnelId;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }

            return response;
        }

        /// <summary>
        /// Find a member in the contractor personnel list for the given rodeo
        /// </summary>
        /// <param name="personnel">the personnel</param>
        /// <returns>contract personnel model</returns>
        public Task<ContractPersonnel> FindPersonnel(ContractPersonnel personnel)
        {
            // Each id on the probe must be above zero for any row to match, so a probe with
            // MemberId 0 returns null even when rows exist. The type ids are compared as int
            // inside the query.
            return UnitOfWork.ContractPersonnel.FirstOrDefaultAsync(x =>
                personnel.MemberId > 0 && x.MemberId == personnel.MemberId
                && personnel.ContractPersonnelTypeId > 0 && (int)x.ContractPersonnelTypeId == (int)personnel.ContractPersonnelTypeId
                && personnel.RodeoId > 0 && x.RodeoId == personnel.RodeoId
            );
        }

        /// <summary>
        /// Retrive the next available number for the sequence number for the given personnel
        /// </summary>
        /// <param name="rodeoId">the rodeo</param>
        /// <param name="type">the role type</param>
        /// <param name="onload">true when the personnel list is being built on load</param>
        /// <returns>int number of the next sequence number</returns>
        private async Task<int> GetNextPersonnelSequence(int rodeoId, ContractPersonnelTypeIds type, bool onload)
        {
            // On load, the next sequence is the count for that rodeo and type plus one: two
            // existing judges give 3. Otherwise CountPersonnel already returns the slot number to
            // use, so nothing is added.
            if (onload)
            {
                return await CountPersonnel(rodeoId, type, onload) + 1;
            }
            return await CountPersonnel(rodeoId, type, onload);
        }

        /// <summary>
        /// On load, counts the people in contractor personnel for the given rodeo and role type.
        /// Otherwise returns the lowest sequence number of a blank personnel slot, or the one
        /// after the highest sequence number when there is no blank slot.
        /// </summary>
        /// <param name="rodeoId">the rodeo</param>
        /// <param name="type">the role type</param>
        /// <param name="onload">true when the personnel list is being built on load</param>
        /// <returns>int count or sequence number</returns>
        public Task<int> CountPersonnel(int rodeoId, ContractPersonnelTypeIds type, bool onload)
        {
            // On load this is a plain count of rows for the rodeo and type, with blank slots
            // included.
            if (onload)
            {
                return UnitOfWork.ContractPersonnel.CountAsync(x => x.RodeoId == rodeoId && (int)x.ContractPersonnelTypeId == (int)type);
            }

            // Takes the lowest sequence among blank slots (null member). The async aggregates are
            // awaited by blocking on Result, and the value is wrapped in a completed task, so this
            // path runs synchronously.
            int? retval = UnitOfWork.ContractPersonnel
                .Where(x => x.RodeoId == rodeoId && (int)x.ContractPersonnelTypeId == (int)type && x.MemberId == null)
                .MinAsync(m => (int?)m.SequenceNumber).Result;

            // With blank slots at 2 and 4, 2 is returned. With no blank slot and a highest
            // sequence of 3, the result is 4. With no rows at all, it is 1.
            if (!retval.HasValue)
            {
                retval = UnitOfWork.ContractPersonnel
                    .Where(x => x.RodeoId == rodeoId && (int)x.ContractPersonnelTypeId == (int)type)
                    .MaxAsync(m => (int?)m.SequenceNumber).Result;

                if (!retval.HasValue)
                {
                    retval = 1;
                }
                else
                {
                    retval = retval + 1;
                }
            }

            return Task.FromResult(retval.Value);
        }

        /// <summary>
        /// Retrieves any personnel record where the memberId is null for the rodeo and type combination
        /// </summary>
        /// <param name="rodeoId">the rodeo</param>
        /// <param name="type">the role type</param>
        /// <returns>contract personnel model</returns>
        public Task<ContractPersonnel> GetExistingBlankPersonnelItem(int rodeoId, ContractPersonnelTypeIds type)
        {
            // No ordering is applied, so when there are several blank slots, the database decides
            // which one comes back.
            return UnitOfWork.ContractPersonnel.FirstOrDefaultAsync(x =>
                x.RodeoId == rodeoId
                && (int)x.ContractPersonnelTypeId == (int)type
                && x.MemberId == null
            );
        }

        /// <summary>
        /// Remove the given member from the contractor personnel list by setting their
        /// member id to null.
        /// </summary>
        /// <param name="personnel">personnel to remove</param>
        /// <param name="rodeoId">the rodeo automatically added to post data to API</param>
        public async Task<ServiceResponse<int>> RemovePersonnelFromRodeo(ContractPersonnel personnel, int rodeoId)
        {
            var response = new ServiceResponse<int>()
            {
                Success = true,
                Message = string.Empty,
                Result = 0
            };

            try
            {
                // Both guards return a failure response without touching the database.
                if (rodeoId <= 0)
                {
                    response.Success = false;
                    response.Message = "Rodeo Id is not populated, cannot remove Contract Personnel from Rodeo.";
                    return response;
                }

                if (personnel == null || personnel.ContractPersonnelId <= 0)
                {
                    response.Success = false;
                    response.Message = "Contract Personnel is null or ID not populated, cannot remove Contract Personnel from Rodeo.";
                    return response;
                }

                var uow = UnitOfWork;

                // The row must match both the rodeo and the personnel id. No match leaves Success
                // true with Result 0.
                var existing = uow.ContractPersonnel.FirstOrDefault(x => x.RodeoId == rodeoId && x.ContractPersonnelId == personnel.ContractPersonnelId);
                if (existing != null)
                {
                    // The row is kept with a null member. That leaves a blank slot, which
                    // CountPersonnel then reports as the next sequence for this rodeo and type.
                    existing.MemberId = null;

                    // Result is the count that SaveChangesAsync returns, the number of entries it
                    // wrote.
                    response.Result = await uow.SaveChangesAsync();
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
                throw;
            }
            return response;
        }

        public async Task<bool> HasFinalsAsync(int rodeoId)
        {
            // True when any event of the rodeo has GoType Final. A rodeo with no events gives
            // false.
            return await UnitOfWork.CompetitionEvents.Where(c => c.RodeoId == rodeoId).AnyAsync(c => c.GoType == GoType.Final);
        }

        public async Task<bool> IsRodeoComplete(int rodeoId)
        {
            // AllAsync is true over an empty set, so a rodeo with no competition events counts as
            // complete.
            bool allComplete = await UnitOfWork.CompetitionEvents.Where(c => c.RodeoId == rodeoId).AllAsync(c => c.AllRidesComplete);
            if (!allComplete)
            {
                // Each incomplete event runs its own query for entries inside the loop.
                var possibles = await UnitOfWork.CompetitionEvents.Where(c => c.RodeoId == rodeoId && !c.AllRidesComplete).ToListAsync();
                var emptyRides = new List<bool>();
                var emptyCompEvtIds = new List<int>();
                foreach (var inc in possibles)
                {
                    var rrs = await UnitOfWork.EventEntries.Where(r => r.CompetitionEventId == inc.CompetitionEventId && r.RodeoId == inc.RodeoId).ToListAsync();
                    // An incomplete first go with no entries is treated as empty and done. With
                    // incomplete flags true, true, false (two empty first goes and one with
                    // entries), the two are still sent to SetCompleteBatch, but the rodeo is
                    // reported incomplete.
                    if (!rrs.Any() && inc.GoNumber == 1)
                    {
                        emptyRides.Add(true);
                        emptyCompEvtIds.Add(inc.CompetitionEventId);
                    }
                    else
                    {
                        emptyRides.Add(false);
                    }
                }

                if (emptyCompEvtIds.Any())
                {
                    // calling the bulk update method to update all the empty competition events
                    await CompetitionEventService.SetCompleteBatch(emptyCompEvtIds);
                }

                if (emptyRides.TrueForAll(x => x) == true)
                {
                    allComplete = true;
                }
            }
            return allComplete;
        }

        public async Task<ServiceResponse> SetRodeoComplete(int rodeoId, bool complete)
        {
            // Message is not set on success, and save exceptions are not caught, so they reach the
            // caller.
            var retval = new ServiceResponse() { Success = true };
            
            var uow = UnitOfWork;
            // Ids of zero or less, and ids with no row, return a failure without any save.
            if (rodeoId <= 0)
            {
                retval.Success = false;
                retval.Message = "RodeoId invalid.  Less than or equal to zero.";
            }
            else
            {
                var rodeo = uow.Rodeos.Where(r => r.RodeoId == rodeoId).FirstOrDefault();
                if (rodeo == null)
                {
                    retval.Success = false;
                    retval.Message = "Could not find rodeo with rodeo id: " + rodeoId.ToString();
                }
                else
                {
                    rodeo.RodeoComplete = complete;
                    await uow.SaveChangesAsync();
                }
            }

            return retval;
        }

        public string GetRodeoCompleteText(int rodeoId, List<int> competitionEventIds = null)
        {
            // Returns an empty string when no event is incomplete. Otherwise each record adds a
            // header line, followed by indented lines for missing rides and open rerides.
            string retval = string.Empty;
            var emptyChecks = CheckRodeoComplete(rodeoId, competitionEventIds);
            if (emptyChecks != null && emptyChecks.Count() > 0)
            {
                retval = "The following rides/rerides are missing:";
                foreach (var ce in emptyChecks)
                {
                    // The header gives the event, then Go N for an AroundGo or the GoType's
                    // description otherwise, a section when SectionNumber is not 0, and the
                    // competition. An AroundGo with GoNumber 2 and section 0 reads Go 2 with no
                    // section.
                    retval += string.Format("\nFor {0}, {1}{2}, {3}:",
                        ce.CompetitionEvent.Event.Description,
                        ce.CompetitionEvent.GoType == GoType.AroundGo ? "Go " + ce.CompetitionEvent.GoNumber : GetEnumDescription(ce.CompetitionEvent.GoType),
                        ce.CompetitionEvent.SectionNumber == 0 ? "" : ", Section " + ce.CompetitionEvent.SectionNumber,
                        ce.CompetitionEvent.Competition.Description
                        );
                    // When the record's Count is below 1, a single no-scheduled-rides line is
                    // written instead of the per-member lines.
                    if (ce.Count < 1)
                    {
                        retval += "\n\tThere are no scheduled rides and there should be.";
                    }
                    else
                    {
                        if (ce.MissingRides.Count() > 0)
                        {
                            foreach (var m in ce.MissingRides)
                            {
                                retval += string.Format("\n\t{0} has no time, score, or turnout.", m.GetName());
                            }
                        }
                        if (ce.MissingRerides.Count() > 0)
                        {
                            foreach (var m in ce.MissingRerides)
                            {
                                retval += string.Format("\n\t{0} has an outstanding reride option.", m.GetName());
                            }
                        }
                    }
                }
            }
            return retval;
        }
        
        /// <summary>
        /// Checks the output rodeo for completeness.  Does this be verifying the following:
        /// All contestant have a time, score, OR turnout
        /// All contestants who should have a reride option have completed that reride... (HRE, etc)
        /// </summary>
        /// <param name="rodeoId"></param>
        /// <returns></returns>
        public List<RodeoCompletionRecord> CheckRodeoComplete(int rodeoId, List<int> CompetitionEventIds = null)
        {
            var retval = new List<RodeoCompletionRecord>();

            // Event descriptions load with the events. The id filter is applied in memory, after
            // every event of the rodeo has been loaded.
            var compEvts = UnitOfWork.CompetitionEvents.Include("Event").Where(ce => ce.RodeoId == rodeoId).ToList();

            // A null or empty id list means every event of the rodeo is checked.
            if (CompetitionEventIds != null && CompetitionEventIds.Count() > 0)
            {
                compEvts = compEvts.Where(ce => CompetitionEventIds.Contains(ce.CompetitionEventId)).ToList();
            }

            foreach (var ce in compEvts)
            {
                // Events already flagged AllRidesComplete are skipped. Every other event gets a
                // record, even when both of its lists end up empty.
                if (!ce.AllRidesComplete)
                {
                    // Loads rides whose entry is in this event and has no turnout code. Their
                    // entry ids mark which entries already have at least one ride.
                    var rs = UnitOfWork.Rides.Include("EventEntry").Include("Member").Where(rr =>
                        rr.EventEntry.CompetitionEventId == ce.CompetitionEventId && rr.EventEntry.TurnoutCodeId == null).ToList();
                    var existingEEs = rs.Where(rr => rr.EventEntryId.HasValue).Select(rr => rr.EventEntryId.Value).Distinct();
                    // Entries with no turnout code and no ride at all become MissingRides. For
                    // example, entries 1, 2 and 3 with rides only for 1 list the members of 2 and
                    // 3.
                    var eeList = UnitOfWork.EventEntries.Include("Member").Where(ee =>
                        ee.CompetitionEventId == ce.CompetitionEventId && ee.TurnoutCodeId == null &&
                        !existingEEs.Contains(ee.EventEntryId)).ToList();
                    // MissingRerides lists the member of each ride that has a reride code, once
                    // per ride, so one member can appear more than once.
                    retval.Add(new RodeoCompletionRecord() { CompetitionEvent = ce, AllRidesComplete = false, 
                                MissingRides = eeList.Select(ee => ee.Member).ToList(),
                                MissingRerides = rs.Where(rr => rr.RerideCodeId.HasValue).Select(rr => rr.Member).ToList()});
                }
            }

            return retval;
        }

        public StockCompletionRecord CheckStockAssignment(int rodeoId)
        {
            var uow = UnitOfWork;
            // The defaults describe a rodeo with no unassigned stock: Count 0, complete, and no
            // events.
            var retval = new StockCompletionRecord() { Count = 0, StockComplete = true, Events = new List<EventIds>() };
            // Selects this rodeo's stock rows whose stock has no contractor. The query is not
            // materialized, so each Count and the loop run it against the database again.
            var rStock = uow.RodeoStock.Join(uow.Stock, rs => rs.StockId, s => s.StockId, (rs, s) => new { rs, s })
                .Where(h => h.s.ContractorId == null && h.rs.RodeoId == rodeoId).Select(h => h.rs);
            if (rStock != null)
            {
                retval.Count = rStock.Count();
            }

            // Any such row marks stock as incomplete and records each distinct EventId. Rows for
            // events A, A and B give Count 3 and Events A, B.
            if (rStock != null && rStock.Count() > 0)
            {
                retval.Count = rStock.Count();
                retval.StockComplete = false;
                foreach (RodeoStock item in rStock)
                {
                    if (!retval.Events.Any(s => s == item.EventId))
                    {
                        retval.Events.Add(item.EventId);
                    }
                }
            }

            return retval;
        }

        public async Task<ServiceResponse> SetSecretaryOfRecord(int rodeoId, int memberNumber)
        {
            ServiceResponse retval = new ServiceResponse();

            var uow = UnitOfWork;
            // Both values must be above zero; otherwise nothing is posted or saved.
            if (rodeoId <= 0 || memberNumber <= 0)
            {
                retval.Success = false;
                retval.Message = "Rodeo ID or Member Number are invalid.";
                return retval;
            }

            try
            {
                // rodeoId and memberNumber are used only for this API call.
                DownloadApiClient.PostSecretaryOfRecord(rodeoId, memberNumber);

                // The local row updated is the active rodeo from ApplicationState, and the number
                // written is the current member's from ApplicationState. A null active rodeo, or
                // no matching row, throws and is reported as a failure.
                var curRodeo = uow.Rodeos.FirstOrDefault(rod => rod.RodeoId == ApplicationState.ActiveRodeo.RodeoId);
                curRodeo.SecretaryMemberNumber = ApplicationState.MemberNumber.GetValueOrDefault();
                var secMember = uow.MemberMasters.AsNoTracking().FirstOrDefault(sec => sec.MemberNumber == ApplicationState.MemberNumber && sec.OrganizationId == OrganizationIds.JALRANOR);
                // The name comes from the current member's master record in the JALRANOR
                // organization. It is empty when no record is found.
                curRodeo.SecretaryName = secMember != null ? $"{secMember.FirstName} {secMember.LastName}" : string.Empty;

                await uow.SaveChangesAsync();

                // The flag is set only after the save, on the object in memory.
                curRodeo.UserIsSecretaryOfRecord = true;

                retval.Success = true;
            }
            catch (Exception ex)
            {
                retval.Message = ex.Message;
                retval.Success = false;
                LoggerService.Instance.Error(ex, "Error Updating Rodeo secretary: " + ex.Message, rodeoId);
            }

            return retval;
        }

        public async Task<List<RodeoSeason>> GetRodeoSeasons()
        {
            // Uses today's date and delegates to the overload below.
            return await GetRodeoSeasons(DateTime.Today);
        }

        public async Task<List<RodeoSeason>> GetRodeoSeasons(DateTime today)
        {
            // Only seasons that have started by the given day are considered. The one with the
            // latest start among them is the current season.
            var seasons = await UnitOfWork.RodeoSeasons.AsNoTracking().Where(r => r.StartDate <= today).ToListAsync();
            var currentSeason = seasons.OrderByDescending(x => x.StartDate).FirstOrDefault();

            if (currentSeason == null)
            {
                return new List<RodeoSeason>();
            }

            // Returns seasons whose SeasonYear is within three of the current one, oldest first:
            // current year 10 gives 7 through 10. A season starting after the given day is left
            // out even when its year is in range.
            return seasons.Where(x => x.SeasonYear >= currentSeason.SeasonYear - 3 && x.SeasonYear <= currentSeason.SeasonYear).OrderBy(x => x.SeasonYear).ToList();
        }

        public async Task<ServiceResponse<Dictionary<int, int>>> PostStockContractorIds(int zensavanRodeoId, List<int> ids, string userName)
        {
            ServiceResponse<Dictionary<int, int>> retval = new ServiceResponse<Dictionary<int, int>>() { Success = true };
            try
            {
                // A null id list is sent as an empty list.
                retval.Result = await DownloadApiClient.PostStockContractorIds(zensavanRodeoId, ids ?? new List<int>(), userName);
            }
            catch (Exception ex)
            {
                retval.Success = false;
                retval.Message = ex.Message;
                // On failure, Result is an empty dictionary rather than null, and the error is
                // logged with the web rodeo id.
                retval.Result = new Dictionary<int, int>();
                LoggerService.Instance.Error(ex, "Error posting partial stock ids", zensavanRodeoId);
            }
            return retval;
        }

        public async Task<List<int>> GetNewStockContractorIds(int rodeoId)
        {
            // Picks contractors on this rodeo that have no web id yet (ZensavanId 0) and are configured
            // for a WPCA event. Their contractor ids are returned once each.
            return await UnitOfWork.RodeoStockContractorEventConfiguration.Where(e =>
                                        e.RodeoStockContractor.RodeoId == rodeoId &&
                                        e.RodeoStockContractor.ZensavanId == 0 &&
                                        e.EventConfiguration.Event.OrganizationId == OrganizationIds.WPCA)
                .Select(e => e.RodeoStockContractor.ContractorId).Distinct().ToListAsync();
        }

        public async Task<List<RodeoStockContractor>> GetUnattchedContractors(int rodeoId)
        {
            var uow = UnitOfWork;
            // Returns a contractor of this rodeo only when no stock contractor with the same
            // ContractorId has a LegacyContractorId above zero, and it has no event configuration
            // rows. Both conditions are checked in one query.
            return await (uow.RodeoStockContractors.Where(rsc => rsc.RodeoId == rodeoId &&
                !uow.StockContractors.Any(c => c.ContractorId == rsc.ContractorId && c.LegacyContractorId > 0) &&
                !uow.RodeoStockContractorEventConfiguration.Any(e => e.RodeoStockContractorId == rsc.RodeoStockContractorId))).ToListAsync();
        }
    }
}
