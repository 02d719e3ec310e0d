// Stands in for the SQL Server provider registration the program gets from its App.config on
// Windows: registers System.Data.SQLite (ADO.NET factory, EF6 provider services with the stand-in's
// additions) and the SQLite migration SQL generator, so a "SecSysLocal" connection string with providerName
// "System.Data.SQLite" opens the program's EF6 context on a SQLite file.
using System;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Infrastructure.DependencyResolution;
using System.Data.Entity.Migrations.Sql;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace Jalranor.SQLiteMigrations
{
    public static class SQLiteStandIn
    {
        /// <summary>
        /// The provider invariant name EF sees on a SQLite connection.
        /// </summary>
        public const string ProviderName = "System.Data.SQLite";

        private static readonly object _lock = new object();
        private static bool _registered;

        /// <summary>
        /// Registers the provider and the generator. Call it once before the first context or
        /// migrator is made in the process: EF reads its configuration only once.
        /// </summary>
        public static void Register()
        {
            lock (_lock)
            {
                if (_registered)
                {
                    return;
                }

                DbProviderFactories.RegisterFactory(ProviderName, SQLiteFactory.Instance);
                DbProviderFactories.RegisterFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
                DbConfiguration.Loaded += OnLoaded;
                _registered = true;
            }
        }

        private static void OnLoaded(object sender, DbConfigurationLoadedEventArgs e)
        {
            var providerServices = new SQLiteStandInProviderServices((DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
            foreach (var name in new[] { ProviderName, "System.Data.SQLite.EF6" })
            {
                e.AddDependencyResolver(new SingletonDependencyResolver<DbProviderServices>(providerServices, name), true);
                e.AddDependencyResolver(new SingletonDependencyResolver<Func<MigrationSqlGenerator>>(() => new SQLiteMigrationSqlGenerator(), name), true);
            }

            e.AddDependencyResolver(new SingletonDependencyResolver<DbProviderFactory>(SQLiteFactory.Instance, ProviderName), true);
            e.AddDependencyResolver(new SingletonDependencyResolver<DbProviderFactory>(SQLiteProviderFactory.Instance, "System.Data.SQLite.EF6"), true);
        }
    }
}
