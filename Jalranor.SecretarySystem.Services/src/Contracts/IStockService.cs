/*
 * Declares the stock operations: finding Stock and RodeoStock entities, adding, updating and
 * deleting stock, listing it for a contractor or a rodeo, and linking it to or unlinking it from
 * rodeo events. Every member returns a Task. Changes and list queries return a ServiceResponse,
 * most often carrying an Int32. Most members are scoped by a rodeo id and EventIds values, and
 * several overloads differ only in how the event is given.
 */
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    public interface IStockService
    {
        /// <summary>
        /// Two Find overloads: this one takes a Stock instance, the next takes a stock id plus a
        /// single EventIds.
        /// </summary>
        Task<Stock> Find(Stock stock);

        Task<Stock> Find(int stockId, EventIds eventId);

        Task<ServiceResponse<Int32>> DeleteStockForContractor(int contractorId);

        Task<ServiceResponse<Int32>> DeleteFromStockTable(int stockId);

        /// <summary>
        /// Three AddOrUpdateStock overloads take the event as one EventIds, as no event at all, or
        /// as a List of EventIds.
        /// </summary>
        Task<ServiceResponse<Int32>> AddOrUpdateStock(StockModel stock, EventIds eventId);

        Task<ServiceResponse<Int32>> AddOrUpdateStock(StockModel stock);

        /// <summary>
        /// rodeoId is nullable and eventIds defaults to null, so callers may pass neither.
        /// </summary>
        Task<ServiceResponse<ICollection<StockModel>>> GetListForContractor(int contractorId, int? rodeoId, List<EventIds> eventIds = null);

        Task<ServiceResponse<ICollection<StockModel>>> GetListForRodeo(int rodeoId, List<EventIds> eventIds, bool combineStockInMultipleEvents, bool showAllStock);

        /// <summary>
        /// doSave and alreadyInRodeoIsError are required, so every caller must choose both.
        /// </summary>
        Task<ServiceResponse<Int32>> LinkToRodeoEvent(StockModel stock, int rodeoId, List<EventIds> eventId, bool doSave, bool alreadyInRodeoIsError);

        Task<ServiceResponse<Int32>> UnlinkFromRodeoEvent(StockModel stock, int rodeoId, List<EventIds> eventId);

        Task<ServiceResponse<Int32>> UnlinkAllFromRodeoEvent(List<StockModel> stock, int rodeoId, List<EventIds> eventIds);

        Task<ServiceResponse<Stock>> IsStockInOtherEvents(Stock stock, int rodeoId);

        Task<ServiceResponse<Boolean>> IsDuplicateBrand(Stock stock);

        Task<bool> PopulateRelatedRideEntries(List<StockModel> list, int? rodeoId, List<EventIds> eventIds);

        Task<int?> GetStockIdFromRodeoStockIdAsync(int rodeoStockId);

        //ASYNC methods
        Task<List<RodeoStock>> GetByCompetitionEventAsync(List<int> competitionEventIds);

        Task<List<RodeoStock>> GetRerideStockByCompetitionEventAsync(List<int> competitionEventIds);

        Task<ServiceResponse<Int32>> AddOrUpdateStock(StockModel saveStock, List<EventIds> selectedEventIds);
        
        /// <summary>
        /// This overload takes one DrawMaintenanceItemModel and returns a RodeoStock; the next
        /// takes a sequence of StockModel and returns an int.
        /// </summary>
        Task<RodeoStock> AddToRodeoStock(int rodeoId, EventIds eventId, DrawMaintenanceItemModel model);

        Task<int> AddToRodeoStock(int rodeoId, EventIds eventId, IEnumerable<StockModel> stock);

        Task<string> GetStockName(int rodeoId, Stock theStock);
    }
}
