using System;
using System.Configuration;
using System.Data.Entity.Migrations;
using System.Data.SQLite;
using System.IO;
using Jalranor.SecretarySystem.Data.Local.Migrations;
using Jalranor.SQLiteMigrations;
using Xunit;

namespace Jalranor.SecretarySystem.Tests
{
    /// <summary>
    /// The "SecSysLocal" database of the tests: a SQLite file (see App.config) that the program's own
    /// migrations and Seed build. Every test that touches it joins <see cref="Collection"/>, so those
    /// tests run one at a time on the one file.
    /// </summary>
    public static class TestDatabase
    {
        public const string Collection = "SecSysLocal database";

        private static readonly object _lock = new object();
        private static string _templatePath;

        static TestDatabase()
        {
            SQLiteStandIn.Register();
        }

        /// <summary>
        /// The SQLite file that "SecSysLocal" points at.
        /// </summary>
        public static string FilePath
        {
            get
            {
                var builder = new SQLiteConnectionStringBuilder(ConfigurationManager.ConnectionStrings["SecSysLocal"].ConnectionString);
                return builder.DataSource.Replace("|DataDirectory|", AppContext.BaseDirectory);
            }
        }

        /// <summary>
        /// Makes "SecSysLocal" an empty SQLite file, as a first start finds it.
        /// </summary>
        public static void CreateEmpty()
        {
            SQLiteConnection.ClearAllPools();
            File.Delete(FilePath);
            SQLiteConnection.CreateFile(FilePath);
        }

        /// <summary>
        /// Runs what the splash screen's InitializeDatabase runs.
        /// </summary>
        public static void Migrate()
        {
            new DbMigrator(new SecretarySystemConfiguration()).Update();
        }

        /// <summary>
        /// Makes "SecSysLocal" a freshly migrated and seeded database. The migration runs once per test
        /// run; later calls copy its result.
        /// </summary>
        public static void CreateFresh()
        {
            lock (_lock)
            {
                if (_templatePath == null)
                {
                    CreateEmpty();
                    Migrate();
                    SQLiteConnection.ClearAllPools();
                    _templatePath = FilePath + ".seeded";
                    File.Copy(FilePath, _templatePath, true);
                    return;
                }

                SQLiteConnection.ClearAllPools();
                File.Copy(_templatePath, FilePath, true);
            }
        }
    }

    [CollectionDefinition(TestDatabase.Collection)]
    public class TestDatabaseCollection
    {
    }
}
