/*
 * Extension helpers that shape a query's tracking or inspect what an Entity Framework context
 * already tracks; the inspection helpers read only the change tracker.
 */
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;

namespace Jalranor.SecretarySystem.Data.Local
{
    public static class EntityQueryHelper
    {
        public static IQueryable<T> AsNoTrackingIf<T>(
            this IQueryable<T> source,
            bool useNoTracking)
            where T : class
        {
            // With the flag off, the source comes back unchanged. With it on, entities the query
            // returns are not attached to the context, so edits to them are not saved.
            if (useNoTracking)
            {
                return source.Provider.CreateQuery<T>(source.Expression)
                    .AsNoTracking();
            }
            return source;
        }

        public static bool Exists<TContext, TEntity>(this TContext context, TEntity entity) 
            where TContext : DbContext
            where TEntity : class
        {
            var set = context.Set<TEntity>();
            // Local holds only entities the context already tracks, and the match is by reference.
            // A separate copy of the same row gives false, and no query is sent.
            return set.Local.Any(e => e == entity);
        }

        public static bool HasChanges<TContext>(this TContext context)
            where TContext : DbContext
        {
            return context.ChangeTracker.HasChanges();
        }

        public static bool EntityIsModified<TContext, TEntity>(this TContext context, TEntity entity) 
            where TContext : DbContext
            where TEntity : class
        {
            if (context == null || entity == null)
                return false;
            // Only Modified counts here; an Added or Deleted entity gives false.
            return context.GetEntityState(entity) == EntityState.Modified;
        }

        public static EntityState GetEntityState<TContext, TEntity>(this TContext context, TEntity entity) 
            where TContext : DbContext
            where TEntity : class
        {
            var dbEntityEntry = context.Entry<TEntity>(entity);
            if (dbEntityEntry != null)
            {
                return dbEntityEntry.State;
            }
            return EntityState.Detached;
        }
    }
}
