/*
 * Copies competition records from the external source into the local store for one destination
 * rodeo. It is an ExternalToLocal step that names RodeoDownloader as its dependency. After the
 * base class maps a source model onto a local row, Process puts the row on DestinationRodeoId. For
 * slack competitions it also rebuilds the description from the start date's weekday and the day
 * segment from GetDaySegment. Existing rows are matched by central id or, when a row has none, by
 * their competition identity.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Download.Common;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;

namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
    public class CompetitionDownloader : DownloaderBase<CompetitionModel, Competition>
    {
        public CompetitionDownloader(ISecretarySystemUnitOfWork unitOfWork, IDownloadApiClient downloadApiClient, ILogWebApiClient logWebApiClient)
            : base(unitOfWork, downloadApiClient, logWebApiClient)
        {
            // Set before any download runs, so unless changed later, GetItemsToDeleteCriteria
            // takes its id-list branch.
            DeleteRecords = true;
        }

        protected override DownloadAction DownloadAction => DownloadAction.Competition;
        protected override RestoreAction RestoreAction => RestoreAction.Competition;


        public override List<Type> GetDependencies()
        {
            return new List<Type> {typeof(RodeoDownloader)};
        }

        protected override int GetPrimaryKey(Competition item)
        {
            return item.CompetitionId;
        }

        protected override Expression<Func<Competition, bool>> GetDestinationCriteria()
        {
            return c => c.RodeoId == DestinationRodeoId;
        }

        protected override Expression<Func<Competition, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            // With either flag set, deletion is limited to the local CompetitionId values from
            // GetRestoreItemsToDeleteCriteria. With neither set, the fallback predicate reads
            // DeleteRecords, which is then false, so it matches no row.
            if (isRestore || DeleteRecords)
            {
                var ids = GetRestoreItemsToDeleteCriteria();
                return c => ids.Contains(c.CompetitionId);
            }

            return c => DeleteRecords;
        }

        protected override Func<Competition, bool> GetDestinationItemExpression(CompetitionModel source)
        {
            // Matches on the central id when this row already has one; a row with ZensavanId 0 is
            // instead matched on rodeo, competition type, sequence number and competition number.
            return d => d.RodeoId == DestinationRodeoId && ((d.ZensavanId != 0 && d.ZensavanId == source.ZensavanId) ||
                                                            (d.ZensavanId == 0 && d.CompetitionType == source.CompetitionType &&
                                                             d.SequenceNumber == source.SequenceNumber &&
                                                             d.CompetitionNumber == source.CompetitionNumber));
        }

        protected override async Task<DownloaderResult> Process(CompetitionModel source, Competition destination)
        {
            // The base mapping runs outside the try, so its exceptions are not turned into a
            // failed result here; the steps below only adjust what it produced.
            var retval = await base.Process(source, destination);
            var rodeoId = DestinationRodeoId;
            try
            {
                if (rodeoId.HasValue)
                {
                    destination.RodeoId = rodeoId.Value;
                }
                if (destination.CompetitionType == CompetitionType.Slack)
                {
                    // A slack competition starting on a Saturday at 14:00 gets "Slack Saturday
                    // Matinee". With no start date, both the weekday and the segment are empty,
                    // leaving "Slack" followed by two spaces.
                    destination.Description = "Slack " + destination.StartDate?.DayOfWeek + " " + GetDaySegment(destination.StartDate);
                }
            }
            catch (Exception e)
            {
                retval.Success = false;
                retval.ErrorMessage = "CompetitionDownloader: " + e.Message;
            }
            return retval;
        }

        public string GetDaySegment(DateTime? startDate)
        {
            if(startDate == null ) {return "";}
            
            int hour = startDate.Value.Hour;

            // The designator comes from the current culture and is compared with the literal "AM",
            // so any other designator leads to the afternoon branch. Example: 09:15 gives "AM" and
            // stays Morning, 12:30 and 17:59 give Matinee, and 18:00 gives Night.
            string ampm = startDate.Value.ToString("tt");
            
            var daySegment = "Morning";
            
            if(ampm != "AM") {
              
                if(hour == 12 || (hour >= 13 && hour <= 17)){
                    daySegment = "Matinee";
                }else{
                    daySegment = "Night";
                }
                        
            }
            
            return daySegment;
        }

        public override bool AppliesTo(DownloadType type)
        {
            var retval = type == DownloadType.ExternalToLocal;
            return retval;
        }
    }
}
