// Stands in for SQL Server's EF6 provider services (EntityFramework.SqlServer's SqlProviderServices)
// on a SQLite file: System.Data.SQLite's own provider services build the commands; this adds what
// they lack and the program needs: "does the database exist / create it" for the migrator, the
// datetimeoffset type read back as DateTimeOffset, and a Skip without a Take.
using System;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace Jalranor.SQLiteMigrations
{
    internal class SQLiteStandInProviderServices : DbProviderServices
    {
        private const string DateTimeOffsetType = "datetimeoffset";

        private readonly DbProviderServices _inner;

        public SQLiteStandInProviderServices(DbProviderServices inner)
        {
            _inner = inner;
            SQLiteConnection.Changed += OnConnectionChanged;
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var manifest = providerManifest as SQLiteStandInProviderManifest;
            return new SkipCommandDefinition(_inner.CreateCommandDefinition(manifest != null ? manifest.Inner : providerManifest, DateTimeOffsetAsText.Rewrite(commandTree)));
        }

        /// <summary>
        /// DateTimeOffset values go to SQLite as text (see <see cref="DateTimeOffsetAsText"/>).
        /// </summary>
        protected override void SetDbParameterValue(DbParameter parameter, TypeUsage parameterType, object value)
        {
            if (value is DateTimeOffset dateTimeOffset)
            {
                parameter.DbType = System.Data.DbType.String;
                parameter.Value = DateTimeOffsetAsText.Format(dateTimeOffset);
                return;
            }

            base.SetDbParameterValue(parameter, parameterType, value);
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return _inner.GetProviderManifestToken(connection);
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return new SQLiteStandInProviderManifest(_inner.GetProviderManifest(manifestToken));
        }

        /// <summary>
        /// A database is its file.
        /// </summary>
        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            return File.Exists(FilePath(connection));
        }

        /// <summary>
        /// Makes the empty file; the migrations make the tables.
        /// </summary>
        protected override void DbCreateDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            SQLiteConnection.CreateFile(FilePath(connection));
        }

        protected override void DbDeleteDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            SQLiteConnection.ClearAllPools();
            File.Delete(FilePath(connection));
        }

        private static string FilePath(DbConnection connection)
        {
            var dataSource = new SQLiteConnectionStringBuilder(connection.ConnectionString).DataSource;
            var dataDirectory = AppDomain.CurrentDomain.GetData("DataDirectory") as string ?? AppDomain.CurrentDomain.BaseDirectory;
            return dataSource.Replace("|DataDirectory|", dataDirectory);
        }

        /// <summary>
        /// System.Data.SQLite stores a DateTimeOffset as text and reads it back as a string; each
        /// opened connection gets a read callback that parses it for datetimeoffset columns.
        /// </summary>
        private static void OnConnectionChanged(object sender, ConnectionEventArgs e)
        {
            if (e.EventType != SQLiteConnectionEventType.Opened || !(sender is SQLiteConnection connection))
            {
                return;
            }

            connection.Flags |= SQLiteConnectionFlags.UseConnectionReadValueCallbacks;
            connection.SetTypeCallbacks(DateTimeOffsetType, SQLiteTypeCallbacks.Create(null, ReadDateTimeOffset, null, null));
        }

        /// <summary>
        /// System.Data.SQLite writes a Skip without a Take as "OFFSET n" alone, which SQLite
        /// rejects; SQLite's form is "LIMIT -1 OFFSET n".
        /// </summary>
        private class SkipCommandDefinition : DbCommandDefinition
        {
            private static readonly Regex OffsetWithoutLimit = new Regex(@"(?<!\bLIMIT\s+\S+\s+)\bOFFSET\b", RegexOptions.Compiled);

            private readonly DbCommandDefinition _inner;

            public SkipCommandDefinition(DbCommandDefinition inner)
            {
                _inner = inner;
            }

            public override DbCommand CreateCommand()
            {
                var command = _inner.CreateCommand();
                command.CommandText = OffsetWithoutLimit.Replace(command.CommandText, "LIMIT -1 OFFSET");
                return command;
            }
        }

        private static void ReadDateTimeOffset(SQLiteConvert convert, SQLiteDataReader dataReader, SQLiteConnectionFlags flags, SQLiteReadEventArgs eventArgs, string typeName, int index, object userData, out bool complete)
        {
            var args = eventArgs as SQLiteReadValueEventArgs;
            if (args == null || args.MethodName != "GetValue" || dataReader.IsDBNull(index))
            {
                complete = false;
                return;
            }

            args.Value.Value = DateTimeOffset.Parse(dataReader.GetString(index), CultureInfo.InvariantCulture);
            complete = true;
        }
    }
}
