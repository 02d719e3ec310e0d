using System.Threading;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Factories.Save
{
    public interface ISaveItem
    {
        string Description { get;  }
        /// <summary>
        /// Position of this save step among the others.
        /// </summary>
        int Order { get; }
        /// <summary>
        /// Executes the save opertion specified in the ISaveItem implementations.
        /// </summary>
        /// <returns>ISaveItem implementations should return a ServiceResponse object definiing the save attempt.</returns>
        Task<ServiceResponse> Save(Models.RodeoSaveOperationArgs saveOperationArgs, CancellationToken token);
    }
}
