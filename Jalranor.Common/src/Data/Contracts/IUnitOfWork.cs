/*
 * Contract for an Entity Framework unit of work: save or discard pending changes, inspect tracking
 * state, and reach entries and sets.
 */
namespace Jalranor.Common.Data.Contracts
{
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Threading;
    using System.Threading.Tasks;

    public interface IUnitOfWork
    {
        void CancelChanges();

        int SaveChanges();

        /// <summary>
        /// Callers may omit the token; the default cannot be cancelled.
        /// </summary>
        Task<int> SaveChangesAsync(CancellationToken ct = default(CancellationToken));

        bool EntityExists<T>(T entity) where T : class;

        bool ContextHasChanges();

        bool EntityHasChanges<T>(T entity) where T : class;

        /// <summary>
        /// The state comes back as a plain int.
        /// </summary>
        int GetEntityStateValue<T>(T entity) where T : class;

        List<object> GetModifiedOrAddedEntities();

        DbEntityEntry<T> Entry<T>(T entity) where T : class;

        DbSet<T> Set<T>() where T : class;
    }
}
