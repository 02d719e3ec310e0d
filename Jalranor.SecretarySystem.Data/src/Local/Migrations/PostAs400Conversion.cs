using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;

namespace Jalranor.SecretarySystem.Data.Local.Migrations
{
    /// <summary>
    /// The conversion from the legacy AS400 database to the managed database is a
    /// two part process:
    /// 
    ///     PRE  - backup, hold the legacy data and the Rodeo Type id map
    ///     POST - restore the held data under the converted Rodeo Type ids
    /// 
    /// The holding schema is the record of whether the pre step has run.
    /// </summary>
    public class PostAs400Conversion
    {
        /// <summary>
        /// The existence of this schema marks the pre step as done. Renaming it changes how both
        /// Is*Required checks read an existing database.
        /// </summary>
        private const string HoldingSchema = "conv";

        // The legacy ruleset payoff tables, the managed table each one becomes, and
        // whether the managed table may already hold data for a Rodeo Type and
        // event, in which case the converted data does not replace it.
        private static readonly PayoffTable[] PayoffTables = new[]
        {
            new PayoffTable("RuleSetPayoffMaster",                 "RodeoTypePayoffMaster",                 true),
            new PayoffTable("RuleSetPayoffPercentage",             "RuleSetPayoffPercentage",               true),
            new PayoffTable("RuleSetPayoffPlaces",                 "RuleSetPayoffPlaces",                   true),
            new PayoffTable("RuleSetPayoffMasterOverride",         "RuleSetPayoffMasterOverride",           false),
            new PayoffTable("RuleSetPayoffPercentageOverride",     "RuleSetPayoffPercentageOverride",       false),
            new PayoffTable("RuleSetPayoffPlacesOverride",         "RuleSetPayoffPlacesOverride",           false)
        };

        /// <summary>
        /// One legacy payoff table, the managed table it is restored into, and whether the managed
        /// table may already hold rows.
        /// </summary>
        private class PayoffTable
        {
            public PayoffTable(string oldName, string newName, bool isSeeded)
            {
                OldName = oldName;
                NewName = newName;
                IsSeeded = isSeeded;
            }

            public string OldName { get; }
            public string NewName { get; }
            public bool IsSeeded { get; }
        }

        // Maps the legacy Rodeo Type ids onto the managed Rodeo Type ids.
        private static readonly Dictionary<int, int> RodeoTypeMap = new Dictionary<int, int>
        {
            { 1, 1 },
            { 2, 22 },
            { 3, 11 },
            { 4, 19 },
            { 5, 5 },
            { 6, 1 },
            { 7, 23 },
            { 8, 1 }
        };

        private readonly string _connectionString;
        private readonly string _databaseName;

        public PostAs400Conversion(string connectionString, string databaseName)
        {
            _connectionString = connectionString;
            _databaseName = databaseName;
        }

        /// <summary>
        /// True when dbo.RuleSet is present and the holding schema has not yet
        /// been created.
        /// </summary>
        public bool IsPreMigrationRequired()
        {
            using (SqlConnection con = Open())
            {
                return TableExists(con, "dbo", "RuleSet") && !SchemaExists(con, HoldingSchema);
            }
        }

        /// <summary>
        /// This is true only between the pre step and the post step. By then the holding schema
        /// exists and the schema upgrade has removed dbo.RuleSet.
        /// </summary>
        public bool IsPostMigrationRequired()
        {
            using (SqlConnection con = Open())
            {
                return SchemaExists(con, HoldingSchema) && !TableExists(con, "dbo", "RuleSet");
            }
        }

        /// <summary>
        /// Backs up the database, then, in one transaction, creates the holding
        /// schema with the Rodeo Type id map, holds the converted Rodeo Type ids of
        /// the rodeos and stored payout parameters, moves the legacy payoff tables
        /// into the holding schema and remembers the stock.
        ///
        /// Returns the full path of the backup that was taken.
        /// </summary>
        public string RunPreMigration(string backupFolder)
        {
            string backupFile = Backup(backupFolder);

            using (SqlConnection con = Open())
            using (SqlTransaction tran = con.BeginTransaction())
            {
                // CREATE SCHEMA has to be the only statement in its batch, so it runs through
                // EXEC. This lets it share the transaction with the rest of the pre step.
                Execute(con, tran, string.Format("EXEC('CREATE SCHEMA [{0}]')", HoldingSchema));
                Execute(con, tran, string.Format("CREATE TABLE [{0}].RodeoTypeMap (OldId int NOT NULL PRIMARY KEY, NewId int NOT NULL)", HoldingSchema));
                // The map holds only ints, so the values are formatted straight into the VALUES
                // list. With eight entries this gives "(1, 1), (2, 22), ... (8, 1)".
                Execute(con, tran, string.Format("INSERT INTO [{0}].RodeoTypeMap (OldId, NewId) VALUES ", HoldingSchema) +
                                   string.Join(", ", RodeoTypeMap.Select(m => string.Format("({0}, {1})", m.Key, m.Value))));

                // This inner join holds only rodeos whose legacy Rodeo Type id is in the map. Any
                // other rodeo is left out, and the post step does not touch its RodeoTypeId.
                Execute(con, tran, string.Format(@"
                    SELECT r.RodeoId, m.NewId AS NewRodeoTypeId
                    INTO [{0}].Rodeo
                    FROM dbo.Rodeo r
                    JOIN [{1}].RodeoTypeMap m ON m.OldId = r.RodeoTypeId", HoldingSchema, HoldingSchema));

                // The Rodeo Type comes from the ruleset, so it must be captured
                // while dbo.RuleSet is still there.
                Execute(con, tran, string.Format(@"
                    SELECT s.StoredPayoutCalculationParameterId, m.NewId AS NewRodeoTypeId
                    INTO [{0}].StoredPayoutCalculationParameter
                    FROM dbo.StoredPayoutCalculationParameter s
                    JOIN dbo.RuleSet rs ON rs.RuleSetId = s.RuleSetId
                    JOIN [{1}].RodeoTypeMap m ON m.OldId = rs.RuleSetType", HoldingSchema, HoldingSchema));

                // SELECT INTO creates each held table with all the legacy columns plus
                // NewRodeoTypeId and RuleSetVersion. The legacy table is emptied only after its
                // rows are held, and only the Commit makes either change stick.
                foreach (PayoffTable table in PayoffTables)
                {
                    Execute(con, tran, string.Format(@"
                        SELECT t.*, m.NewId AS NewRodeoTypeId, rs.Version AS RuleSetVersion
                        INTO [{0}].[{1}]
                        FROM dbo.[{2}] t
                        JOIN dbo.RuleSet rs ON rs.RuleSetId = t.RuleSetId
                        JOIN [{3}].RodeoTypeMap m ON m.OldId = rs.RuleSetType", HoldingSchema, table.OldName, table.OldName, HoldingSchema));
                    Execute(con, tran, string.Format("DELETE FROM dbo.[{0}]", table.OldName));
                }

                // The stock is remembered so that it can be reactivated in the
                // post migration.
                Execute(con, tran, string.Format("SELECT StockId INTO [{0}].Stock FROM dbo.Stock", HoldingSchema));

                // Nothing is kept unless every step succeeds. On failure the holding schema is not
                // created, so IsPreMigrationRequired stays true, but the backup file is already on
                // disk.
                tran.Commit();
            }

            return backupFile;
        }

        /// <summary>
        /// Puts the held data back under the converted Rodeo Type ids, then drops
        /// the holding schema, all in one transaction.
        /// </summary>
        public void RunPostMigration()
        {
            using (SqlConnection con = Open())
            using (SqlTransaction tran = con.BeginTransaction())
            {
                Execute(con, tran, string.Format(@"
                    UPDATE r SET r.RodeoTypeId = h.NewRodeoTypeId
                    FROM dbo.Rodeo r
                    JOIN [{0}].Rodeo h ON h.RodeoId = r.RodeoId", HoldingSchema));

                Execute(con, tran, string.Format(@"
                    UPDATE s SET s.RodeoTypeId = h.NewRodeoTypeId
                    FROM dbo.StoredPayoutCalculationParameter s
                    JOIN [{0}].StoredPayoutCalculationParameter h ON h.StoredPayoutCalculationParameterId = s.StoredPayoutCalculationParameterId", HoldingSchema));

                // Reactivate the remembered stock.
                Execute(con, tran, string.Format(@"
                    UPDATE s SET s.Active = 1
                    FROM dbo.Stock s
                    JOIN [{0}].Stock h ON h.StockId = s.StockId", HoldingSchema));

                foreach (PayoffTable table in PayoffTables)
                {
                    RestorePayoffTable(con, tran, table);
                }

                // The table list is read in full, and its reader closed, before any DROP runs on
                // the same connection.
                foreach (string table in GetTables(con, tran, HoldingSchema))
                {
                    Execute(con, tran, string.Format("DROP TABLE [{0}].[{1}]", HoldingSchema, table));
                }
                // DROP SCHEMA fails while the schema still contains objects, so its tables are
                // dropped first.
                Execute(con, tran, string.Format("DROP SCHEMA [{0}]", HoldingSchema));

                tran.Commit();
            }
        }

        /// <summary>
        /// Only the rows of the newest legacy ruleset version for each Rodeo Type
        /// and event are restored. Where the table is seeded, the converted data is
        /// only inserted where there is no data for that Rodeo Type and event.
        ///
        /// Columns are matched by name, not by position.
        /// </summary>
        private void RestorePayoffTable(SqlConnection con, SqlTransaction tran, PayoffTable table)
        {
            // Names are compared without regard to case, so a column matches even when its case
            // differs between the legacy and managed tables.
            HashSet<string> oldColumns = new HashSet<string>(
                GetColumns(con, tran, HoldingSchema, table.OldName, excludeIdentity: false),
                StringComparer.OrdinalIgnoreCase);

            // Identity columns of the managed table are left out of the insert, so the table
            // assigns new ids. The held identity values are never copied.
            List<string> newColumns = GetColumns(con, tran, "dbo", table.NewName, excludeIdentity: true);

            List<string> insertColumns = new List<string>();
            List<string> selectColumns = new List<string>();

            foreach (string column in newColumns)
            {
                string source;
                // RodeoTypeId always comes from the converted id, even when the held table also
                // has a legacy RodeoTypeId column.
                if (column.Equals("RodeoTypeId", StringComparison.OrdinalIgnoreCase))
                {
                    source = "NewRodeoTypeId";
                }
                else if (oldColumns.Contains(column))
                {
                    source = column;
                }
                else if (column.Equals("RodeoPayoffType", StringComparison.OrdinalIgnoreCase)
                         && oldColumns.Contains("RulesetPayoffType"))
                {
                    // The legacy column was named RulesetPayoffType.
                    source = "RulesetPayoffType";
                }
                else
                {
                    // This throws inside the post transaction, so it rolls back the whole post
                    // step. The holding schema stays in place, and IsPostMigrationRequired stays
                    // true.
                    throw new InvalidOperationException(string.Format(
                        "Can't restore {0}.{1}: no matching column in {2}.",
                        table.NewName, column, table.OldName));
                }

                insertColumns.Add(string.Format("[{0}]", column));
                selectColumns.Add(string.Format("h.[{0}]", source));
            }

            // More than one legacy ruleset version can convert to the same Rodeo
            // Type and event, so only the newest version is kept.
            string sql = string.Format(@"
                INSERT INTO dbo.[{0}] ({1})
                SELECT {2}
                FROM (
                    SELECT *, MAX(RuleSetVersion) OVER (PARTITION BY NewRodeoTypeId, EventId) AS NewestVersion
                    FROM [{3}].[{4}]
                ) h
                WHERE h.RuleSetVersion = h.NewestVersion", table.NewName, string.Join(", ", insertColumns), string.Join(", ", selectColumns), HoldingSchema, table.OldName);

            // Seeded tables keep their existing rows for a Rodeo Type and event. Held rows are
            // added only where that pair has nothing yet.
            if (table.IsSeeded)
            {
                sql += string.Format(@"
                  AND NOT EXISTS (SELECT 1 FROM dbo.[{0}] d WHERE d.RodeoTypeId = h.NewRodeoTypeId AND d.EventId = h.EventId)", table.NewName);
            }

            Execute(con, tran, sql);
        }

        private string Backup(string backupFolder)
        {
            Directory.CreateDirectory(backupFolder);
            // The name uses local time to the second. Two backups in the same second get the same
            // file name.
            string backupFile = Path.Combine(backupFolder, string.Format("{0}-PreConversion-{1:yyyyMMddHHmmss}.bak", _databaseName, DateTime.Now));

            using (SqlConnection con = Open())
            using (SqlCommand cmd = new SqlCommand("BACKUP DATABASE @db TO DISK = @file", con))
            {
                // Zero removes the command time limit, since a backup of a large database can run
                // for a long time.
                cmd.CommandTimeout = 0;
                cmd.Parameters.AddWithValue("@db", _databaseName);
                cmd.Parameters.AddWithValue("@file", backupFile);
                cmd.ExecuteNonQuery();
            }

            return backupFile;
        }

        private SqlConnection Open()
        {
            SqlConnection con = new SqlConnection(_connectionString);
            con.Open();
            return con;
        }

        private static void Execute(SqlConnection con, SqlTransaction tran, string sql)
        {
            using (SqlCommand cmd = new SqlCommand(sql, con, tran))
            {
                cmd.CommandTimeout = 0;
                cmd.ExecuteNonQuery();
            }
        }

        private static bool TableExists(SqlConnection con, string schema, string table)
        {
            using (SqlCommand cmd = new SqlCommand("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = @schema AND TABLE_NAME = @table", con))
            {
                cmd.Parameters.AddWithValue("@schema", schema);
                cmd.Parameters.AddWithValue("@table", table);
                // COUNT(*) returns an int, so the cast matches the scalar type.
                return ((int)cmd.ExecuteScalar()) > 0;
            }
        }

        private static bool SchemaExists(SqlConnection con, string schema)
        {
            using (SqlCommand cmd = new SqlCommand("SELECT COUNT(*) FROM sys.schemas WHERE name = @schema", con))
            {
                cmd.Parameters.AddWithValue("@schema", schema);
                return ((int)cmd.ExecuteScalar()) > 0;
            }
        }

        private static List<string> GetTables(SqlConnection con, SqlTransaction tran, string schema)
        {
            List<string> tables = new List<string>();
            using (SqlCommand cmd = new SqlCommand("SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = @schema", con, tran))
            {
                cmd.Parameters.AddWithValue("@schema", schema);
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        tables.Add(reader.GetString(0));
                    }
                }
            }
            return tables;
        }

        private static List<string> GetColumns(SqlConnection con, SqlTransaction tran, string schema, string table, bool excludeIdentity)
        {
            List<string> columns = new List<string>();
            using (SqlCommand cmd = new SqlCommand(@"
                SELECT c.name
                FROM sys.columns c
                JOIN sys.tables t ON t.object_id = c.object_id
                JOIN sys.schemas s ON s.schema_id = t.schema_id
                WHERE s.name = @schema AND t.name = @table AND (@excludeIdentity = 0 OR c.is_identity = 0)
                ORDER BY c.column_id", con, tran))
            {
                cmd.Parameters.AddWithValue("@schema", schema);
                cmd.Parameters.AddWithValue("@table", table);
                // The bool is sent as a bit, so false keeps the identity columns in the result.
                cmd.Parameters.AddWithValue("@excludeIdentity", excludeIdentity);
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        columns.Add(reader.GetString(0));
                    }
                }
            }
            return columns;
        }
    }
}
