/*
 * Pairs a LocalId with its ScoreServeId for one uploaded record.
 */
namespace Jalranor.Common.Models
{
    public class ResultModel
    {
        public int LocalId { get; set; }
        public int ScoreServeId { get; set; }
    }
}
