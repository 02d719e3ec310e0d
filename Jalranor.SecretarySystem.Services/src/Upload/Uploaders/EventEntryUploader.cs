/*
 * Collects a rodeo's event entries for upload after repairing duplicate original competition
 * positions. GetData finds original events where this rodeo's entries share a position above zero.
 * It renumbers that event's positive positions to 1, 2, 3 and saves, then returns a no-tracking
 * query with Member and CompetitionEvent included. Validate and GetSourceItemsAsync both go
 * through GetData, so either one can write to the database before reading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Jalranor.Common.Data.Contracts;

namespace Jalranor.SecretarySystem.Services.Upload.Uploaders
{
    public class EventEntryUploader : UploaderBase
    {
        public EventEntryUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient)
            : base(unitOfWork, uploadApiClient, UploadAction.EventEntry)
        {
        }

        public override List<Type> GetDependencies()
        {
            return new List<Type>();
        }

        /// <summary>
        /// Because this calls GetData, validating can also renumber and save positions; the only
        /// error raised is for a rodeo with no entries.
        /// </summary>
        public override async Task<ValidationResult> Validate(int rodeoId, UploadType uploadType)
        {
            var results = new ValidationResult();

            // Verify there are records to upload.
            if (!await GetData(rodeoId).AnyAsync())
            {
                results.AddError($"Rodeo is missing {nameof(EventEntry)} records.");
            }
            return results;
        }

        protected override async Task<IEnumerable> GetSourceItemsAsync(int rodeoId, UploadType uploadType)
        {
            var result = await GetData(rodeoId).ToListAsync();
            SetZeroZensavanIdsToNegativePrimaryKey(result);
            return result;
        }

        private IQueryable<EventEntry> GetData(int rodeoId)
        {
            // Deferred query of (original event, position) pairs that more than one of this
            // rodeo's entries share; Any and ToList each send it to the database.
            var zeroMemberIdCount = UnitOfWork.EventEntries.Where(e => e.RodeoId == rodeoId
                && e.OriginalCompetitionEventId != null
                && e.OriginalCompetitionPosition > 0).GroupBy(e => new { e.OriginalCompetitionEventId, e.OriginalCompetitionPosition }).Where(grp => grp.Count() > 1).Select(s => new { s.Key.OriginalCompetitionEventId, s.Key.OriginalCompetitionPosition, TheCnt = s.Count() });
            if (zeroMemberIdCount.Any())
            {
                foreach (var item in zeroMemberIdCount.ToList())
                {
                    try
                    {
                        // Loads every entry of that original event with a position above zero, ordered by
                        // position, and writes through tracked entities so SaveChanges persists the new numbers.
                        var results = UnitOfWork.EventEntries.Where(e => e.OriginalCompetitionEventId == item.OriginalCompetitionEventId && e.OriginalCompetitionPosition > 0).OrderBy(e => e.OriginalCompetitionPosition).ToList();
                        // Example: positions 1, 3, 3, 5 become 1, 2, 3, 4. Tied entries arrive in
                        // database order, so which one keeps the lower number is not fixed. An
                        // event that is already numbered 1..n is left unchanged, so a later group
                        // for the same event saves nothing new.
                        var counter = 1;
                        foreach (var obj in results)
                        {
                            if (obj.OriginalCompetitionPosition == counter)
                            {
                                counter++;
                            }
                            else
                            {
                                obj.OriginalCompetitionPosition = counter;
                                counter++;
                            }
                        }
                        UnitOfWork.SaveChanges();
                    }
                    catch (Exception ex)
                    {
                        // A failure is only printed; saves from earlier groups stand and the loop
                        // moves on to the next group.
                        Console.WriteLine(ex.Message);
                    }
                }
            }

            // Built after the saves, so the entries read here carry the renumbered positions.
            return UnitOfWork.EventEntries.AsNoTracking().Where(a => a.RodeoId == rodeoId)
                .Include(a => a.Member)
                .Include(a => a.CompetitionEvent);
        }
    }
}
