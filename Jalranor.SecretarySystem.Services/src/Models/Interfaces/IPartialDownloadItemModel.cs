/*
 * Describes one kind of record in a partial download: its remote-to-local matches, counts of
 * added, updated, deleted and conflicted records, and a display name.
 */
using System.Collections.Generic;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Services.Models.Interfaces
{
    public interface IPartialDownloadItemModel<T,U> where T:class where U:class
    {
        List<DownloadToLocalMatchModel<T, U>> Matches { get; set; }
        int TotalRecordsAdded { get; }
        int TotalRecordsUpdated { get; }
        int TotalRecordsDeleted { get; }
        int TotalRecordsConflicted { get; }
        int MatchCount { get; }
        string Name { get; }
    }
}
