using Jalranor.SecretarySystem.Client.ViewModels;

namespace Jalranor.SecretarySystem.Client.Events
{
    /// <summary>
    /// Published when a contractor is selected in one of the contractor lists.
    /// </summary>
    public class ContractorListItemSelectedEvent
    {
        public ContractorListItemSelectedEvent(ContractorViewModel payload)
        {
            Payload = payload;
        }

        /// <summary>
        /// The selected contractor, with the list it was selected in.
        /// </summary>
        public ContractorViewModel Payload { get; }
    }
}
