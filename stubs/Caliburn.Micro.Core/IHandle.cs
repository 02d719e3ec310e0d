// Stands in for Caliburn.Micro 3's handler interfaces (package not served here).
using System.Threading.Tasks;

namespace Caliburn.Micro
{
    /// <summary>
    /// Marks a class that handles messages from the event aggregator.
    /// </summary>
    public interface IHandle
    {
    }

    /// <summary>
    /// Handles messages of type TMessage (and of types derived from it).
    /// </summary>
    public interface IHandle<TMessage> : IHandle
    {
        void Handle(TMessage message);
    }

    /// <summary>
    /// Handles messages of type TMessage with work that returns a task.
    /// </summary>
    public interface IHandleWithTask<TMessage> : IHandle
    {
        Task Handle(TMessage message);
    }
}
