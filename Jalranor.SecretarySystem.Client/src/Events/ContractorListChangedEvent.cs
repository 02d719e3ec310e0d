using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Client.Events
{
    /// <summary>
    /// Published when a contractor list changes, so the contractor screens reload their lists.
    /// </summary>
    public class ContractorListChangedEvent
    {
        public ContractorListChangedEvent(StockContractorTypeIds payload)
        {
            Payload = payload;
        }

        /// <summary>
        /// The contractor type whose list changed.
        /// </summary>
        public StockContractorTypeIds Payload { get; }
    }
}
