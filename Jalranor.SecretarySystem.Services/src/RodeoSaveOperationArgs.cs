/*
 * Holds the inputs of one rodeo save in a single object: the request, the preview flag, the
 * downloaded data, the local rodeo already stored, a map from int ids to local members, and
 * partial-download details.
 */
using System.Collections.Generic;
using Jalranor.Common.Enum;
using Jalranor.ScoreService.Entity;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;


namespace Jalranor.SecretarySystem.Services
{
    public class RodeoSaveOperationArgs
    {
        public RodeoRequestData RequestData { get; set; }

        public bool PreviewOnly { get; set; }
        
        public RodeoData DownloadedRodeoData { get; set; }

        public Rodeo ExistingRodeo { get; set; }

        public Dictionary<int, Member> SSToLocalContestantMapping { get; set; }
        
        public PartialDownloadModel PartialDownloadInfo { get; set; }
    }
}
