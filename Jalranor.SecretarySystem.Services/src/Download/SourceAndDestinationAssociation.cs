using System.Diagnostics.CodeAnalysis;

namespace Jalranor.SecretarySystem.Services.Download
{
    /// <summary>
    /// For associating a source item to a destination item.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class SourceAndDestinationAssociation
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SourceAndDestinationAssociation(int sourceId, int destinationId)
        {
            // Both ids are plain ints with no checks, so an association can carry zero or negative
            // ids.
            SourceId = sourceId;
            DestinationId = destinationId;
        }
        
        public int SourceId { get; set; }

        public int DestinationId { get; set; }
    }
}
