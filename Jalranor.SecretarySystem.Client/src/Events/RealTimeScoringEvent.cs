using Jalranor.Common.Models;

namespace Jalranor.SecretarySystem.Client.Events
{
    /// <summary>
    /// Published when scores are to be sent to the real-time scoring service.
    /// </summary>
    public class RealTimeScoringEvent
    {
        public RealTimeScoringEvent(RealTimeScoringRequestModel payload)
        {
            Payload = payload;
        }

        /// <summary>
        /// The scoring request; the handler fills in its result.
        /// </summary>
        public RealTimeScoringRequestModel Payload { get; }
    }
}
