using System.Collections.Generic;
using System.Linq;

namespace Jalranor.SecretarySystem.Services
{
    /// <summary>
    /// A class that the services return to the ViewModels\
    /// 
    /// Instead of the services simply returning a type:
    ///     Events GetEvent() // If I connection fails exception is thrown
    /// 
    /// Now we return a ServiceResponse which automatically handles exceptions
    /// therefore our services can gracefully return errors to our view models
    /// which in turn can then gracefully display them to our users.
    /// 
    /// </summary>
    public class ServiceResponse<T> : ServiceResponse
    {
        
        /// <summary>
        /// The result returned from the service. 
        /// </summary>
        public T Result { get; set; }

        public static ServiceResponse<T> CreateSuccess(T item)
        {
            // Message is empty rather than null, and TotalCount starts at zero until the caller
            // sets it.
            return new ServiceResponse<T>() { Result = item, Success = true, Message = string.Empty, TotalCount = 0, Cancelled = false };
        }

        public static ServiceResponse<T> CreateError(string message)
        {
            // Result is default(T), which is null for reference types and zero or false for value
            // types, so callers should check Success first.
            return new ServiceResponse<T>() { Result = default(T), Cancelled = false, TotalCount = 0, Message = message, Success = false };
        }
    }

    /// <summary>
    /// Non generic class that can be returned from functions that don't return a value other than status code.
    /// </summary>
    public class ServiceResponse
    {
        /// <summary>
        /// Represents whether the service was successful or not
        /// </summary>
        public bool Success { get; set; }

        public bool Cancelled { get; set; }

        /// <summary>
        /// If the operation fails the error message is shown
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Starts empty so warnings can be added without a null check and Warning begins false.
        /// </summary>
        public List<string> WarningMessages { get; set; } = new List<string>();

        public bool Warning
        {
            // Also guards against WarningMessages having been set to null through its public
            // setter.
            get { return WarningMessages != null && WarningMessages.Any(); }
        }

        /// <summary>
        /// Total count is used to indicate how many results were returned
        /// if the service makes multiple calls in a system.
        /// </summary>
        public int TotalCount { get; set; }

        public void AddWarning(string message)
        {
            // The setter can leave the list null, so it is recreated before adding.
            if (WarningMessages == null)
            {
                WarningMessages = new List<string>();
            }

            WarningMessages.Add(message);
        }
    }
}
