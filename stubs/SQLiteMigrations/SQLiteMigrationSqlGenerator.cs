// Stands in for the SQL Server migration SQL generator (EntityFramework.SqlServer's
// SqlServerMigrationSqlGenerator) when the program's database is SQLite: it turns the operations of
// EF6's automatic migrations into SQLite DDL and writes the __MigrationHistory rows. The
// System.Data.SQLite EF6 provider has no generator of its own.
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Sql;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Jalranor.SQLiteMigrations
{
    /// <summary>
    /// Generates SQLite statements for the migration operations. Tables lose their schema prefix
    /// ("dbo."), foreign keys are written into the CREATE TABLE of a table made in the same batch
    /// (SQLite cannot add them later), and index names are prefixed with their table because SQLite
    /// index names are per database, not per table.
    /// </summary>
    public class SQLiteMigrationSqlGenerator : MigrationSqlGenerator
    {
        public override IEnumerable<MigrationStatement> Generate(IEnumerable<MigrationOperation> migrationOperations, string providerManifestToken)
        {
            var operations = migrationOperations.ToList();
            var createdTables = new HashSet<string>(operations.OfType<CreateTableOperation>().Select(o => TableName(o.Name)), StringComparer.OrdinalIgnoreCase);
            var droppedTables = new HashSet<string>(operations.OfType<DropTableOperation>().Select(o => TableName(o.Name)), StringComparer.OrdinalIgnoreCase);
            var foreignKeys = operations.OfType<AddForeignKeyOperation>().ToList();
            var statements = new List<MigrationStatement>();

            foreach (var operation in operations)
            {
                switch (operation)
                {
                    case CreateTableOperation createTable:
                        statements.Add(Statement(CreateTable(createTable, foreignKeys.Where(f => string.Equals(TableName(f.DependentTable), TableName(createTable.Name), StringComparison.OrdinalIgnoreCase)))));
                        break;
                    case AddForeignKeyOperation addForeignKey:
                        if (!createdTables.Contains(TableName(addForeignKey.DependentTable)))
                        {
                            // SqlServerMigrationSqlGenerator adds a key to an existing table with
                            // ALTER TABLE ADD CONSTRAINT; here the migration fails instead, and
                            // for a table made in this batch nothing is written.
                            throw new NotSupportedException($"SQLite cannot add the foreign key {addForeignKey.Name} to the existing table {addForeignKey.DependentTable}.");
                        }
                        break;
                    case DropForeignKeyOperation dropForeignKey:
                        if (!droppedTables.Contains(TableName(dropForeignKey.DependentTable)))
                        {
                            // Allowed only when the table is dropped in the same batch, where the
                            // DROP TABLE takes the key with it; SQL Server would drop the
                            // constraint by name.
                            throw new NotSupportedException($"SQLite cannot drop the foreign key {dropForeignKey.Name} of the table {dropForeignKey.DependentTable}.");
                        }
                        break;
                    case CreateIndexOperation createIndex:
                        statements.Add(Statement(string.Format(
                            "CREATE {0}INDEX {1} ON {2} ({3})",
                            createIndex.IsUnique ? "UNIQUE " : string.Empty,
                            Quote(IndexName(createIndex.Table, createIndex.Name)),
                            Quote(TableName(createIndex.Table)),
                            string.Join(", ", createIndex.Columns.Select(Quote)))));
                        break;
                    case DropIndexOperation dropIndex:
                        // IF EXISTS makes a missing index no error, unlike SQL Server's DROP INDEX
                        // ... ON, which fails on it.
                        statements.Add(Statement("DROP INDEX IF EXISTS " + Quote(IndexName(dropIndex.Table, dropIndex.Name))));
                        break;
                    case DropTableOperation dropTable:
                        statements.Add(Statement("DROP TABLE " + Quote(TableName(dropTable.Name))));
                        break;
                    case RenameTableOperation renameTable:
                        statements.Add(Statement(string.Format("ALTER TABLE {0} RENAME TO {1}", Quote(TableName(renameTable.Name)), Quote(TableName(renameTable.NewName)))));
                        break;
                    case AddColumnOperation addColumn:
                        statements.Add(Statement(string.Format("ALTER TABLE {0} ADD COLUMN {1}", Quote(TableName(addColumn.Table)), Column(addColumn.Column, false))));
                        break;
                    case DropColumnOperation dropColumn:
                        // A plain DROP COLUMN, without the step the SQL Server generator writes
                        // first to drop the column's default constraint.
                        statements.Add(Statement(string.Format("ALTER TABLE {0} DROP COLUMN {1}", Quote(TableName(dropColumn.Table)), Quote(dropColumn.Name))));
                        break;
                    case RenameColumnOperation renameColumn:
                        statements.Add(Statement(string.Format("ALTER TABLE {0} RENAME COLUMN {1} TO {2}", Quote(TableName(renameColumn.Table)), Quote(renameColumn.Name), Quote(renameColumn.NewName))));
                        break;
                    case HistoryOperation history:
                        statements.AddRange(history.CommandTrees.Select(tree => Statement(History(tree))));
                        break;
                    case SqlOperation sql:
                        statements.Add(new MigrationStatement { Sql = sql.Sql, SuppressTransaction = sql.SuppressTransaction });
                        break;
                    default:
                        // Operations the SQL Server generator does handle, such as
                        // AlterColumnOperation, AddPrimaryKeyOperation or MoveTableOperation, end
                        // the migration here with NotSupportedException.
                        throw new NotSupportedException($"The SQLite migration generator has no SQL for {operation.GetType().Name}.");
                }
            }

            return statements;
        }

        private static MigrationStatement Statement(string sql)
        {
            return new MigrationStatement { Sql = sql };
        }

        private string CreateTable(CreateTableOperation createTable, IEnumerable<AddForeignKeyOperation> foreignKeys)
        {
            var keyColumns = createTable.PrimaryKey?.Columns ?? new List<string>();
            // A single identity key becomes SQLite's INTEGER PRIMARY KEY, which is the auto-numbered
            // row id; any other key is a table constraint.
            var identityKey = keyColumns.Count == 1 && createTable.Columns.Any(c => c.Name == keyColumns[0] && c.IsIdentity);

            var parts = createTable.Columns
                .Select(c => identityKey && c.Name == keyColumns[0] ? Quote(c.Name) + " INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL" : Column(c, true))
                .ToList();

            if (keyColumns.Count > 0 && !identityKey)
            {
                parts.Add("PRIMARY KEY (" + string.Join(", ", keyColumns.Select(Quote)) + ")");
            }

            foreach (var foreignKey in foreignKeys)
            {
                parts.Add(string.Format(
                    "FOREIGN KEY ({0}) REFERENCES {1} ({2}){3}",
                    string.Join(", ", foreignKey.DependentColumns.Select(Quote)),
                    Quote(TableName(foreignKey.PrincipalTable)),
                    string.Join(", ", foreignKey.PrincipalColumns.Select(Quote)),
                    foreignKey.CascadeDelete ? " ON DELETE CASCADE" : string.Empty));
            }

            return "CREATE TABLE " + Quote(TableName(createTable.Name)) + " (" + string.Join(", ", parts) + ")";
        }

        private string Column(ColumnModel column, bool inCreateTable)
        {
            var sql = new StringBuilder(Quote(column.Name) + " " + ColumnType(column));

            if (column.Type == PrimitiveTypeKind.String)
            {
                // SQL Server's default collation compares text without regard to case; the
                // program's queries rely on it (the seed looks Brazil up as "br").
                sql.Append(" COLLATE NOCASE");
            }

            if (column.IsNullable == false)
            {
                sql.Append(" NOT NULL");
            }

            if (column.DefaultValue != null)
            {
                sql.Append(" DEFAULT " + Literal(column.DefaultValue));
            }
            else if (!string.IsNullOrWhiteSpace(column.DefaultValueSql))
            {
                sql.Append(" DEFAULT (" + column.DefaultValueSql + ")");
            }
            else if (!inCreateTable && column.IsNullable == false)
            {
                // SQLite needs a default to add a NOT NULL column to a table that may hold rows;
                // EF gives the CLR default the same way for SQL Server.
                sql.Append(" DEFAULT " + Literal(column.ClrDefaultValue));
            }

            return sql.ToString();
        }

        /// <summary>
        /// Declared types are the SQL Server names that System.Data.SQLite reads back as the same
        /// CLR types (int, bit, decimal, datetime, nvarchar, ...).
        /// </summary>
        private static string ColumnType(ColumnModel column)
        {
            if (!string.IsNullOrEmpty(column.StoreType) && column.StoreType.StartsWith("datetime", StringComparison.OrdinalIgnoreCase))
            {
                return "datetime";
            }

            switch (column.Type)
            {
                case PrimitiveTypeKind.Binary:
                    // IsTimestamp is not looked at, so a row-version column is a plain blob, not
                    // SQL Server's rowversion that the database fills in.
                    return "blob";
                case PrimitiveTypeKind.Boolean:
                    return "bit";
                case PrimitiveTypeKind.Byte:
                    return "tinyint";
                case PrimitiveTypeKind.SByte:
                case PrimitiveTypeKind.Int16:
                    return "smallint";
                case PrimitiveTypeKind.Int32:
                    return "int";
                case PrimitiveTypeKind.Int64:
                    return "bigint";
                case PrimitiveTypeKind.Decimal:
                    return string.Format(CultureInfo.InvariantCulture, "decimal({0},{1})", column.Precision ?? 18, column.Scale ?? 2);
                case PrimitiveTypeKind.Double:
                    return "float";
                case PrimitiveTypeKind.Single:
                    return "real";
                case PrimitiveTypeKind.DateTime:
                    return "datetime";
                case PrimitiveTypeKind.DateTimeOffset:
                    return "datetimeoffset";
                case PrimitiveTypeKind.Time:
                    return "time";
                case PrimitiveTypeKind.Guid:
                    return "uniqueidentifier";
                case PrimitiveTypeKind.String:
                    // IsUnicode and IsFixedLength are ignored, so every string column is nvarchar
                    // where SQL Server could pick varchar, char or nchar; no length, or
                    // int.MaxValue, gives bare nvarchar rather than nvarchar(max).
                    return column.MaxLength.HasValue && column.MaxLength.Value < int.MaxValue ? string.Format(CultureInfo.InvariantCulture, "nvarchar({0})", column.MaxLength.Value) : "nvarchar";
                default:
                    throw new NotSupportedException($"The SQLite migration generator has no column type for {column.Type}.");
            }
        }

        /// <summary>
        /// The INSERT or DELETE of a __MigrationHistory row. The values come from EF's command tree
        /// and are written as literals: a migration statement carries no parameters.
        /// </summary>
        private static string History(DbModificationCommandTree tree)
        {
            var table = Quote(TableName(((DbScanExpression)tree.Target.Expression).Target));

            switch (tree)
            {
                case DbInsertCommandTree insert:
                    var clauses = insert.SetClauses.Cast<DbSetClause>().ToList();
                    return string.Format(
                        "INSERT INTO {0} ({1}) VALUES ({2})",
                        table,
                        string.Join(", ", clauses.Select(c => Quote(((DbPropertyExpression)c.Property).Property.Name))),
                        string.Join(", ", clauses.Select(c => Literal(((DbConstantExpression)c.Value).Value))));
                case DbDeleteCommandTree delete:
                    return string.Format("DELETE FROM {0} WHERE {1}", table, Predicate(delete.Predicate));
                default:
                    throw new NotSupportedException($"The SQLite migration generator has no SQL for {tree.GetType().Name}.");
            }
        }

        private static string Predicate(DbExpression expression)
        {
            switch (expression)
            {
                case DbAndExpression and:
                    return "(" + Predicate(and.Left) + " AND " + Predicate(and.Right) + ")";
                // Only ANDs of equalities between columns and constants are written; any other
                // predicate in a history DELETE throws.
                case DbComparisonExpression comparison when comparison.ExpressionKind == DbExpressionKind.Equals:
                    return Predicate(comparison.Left) + " = " + Predicate(comparison.Right);
                case DbPropertyExpression property:
                    return Quote(property.Property.Name);
                case DbConstantExpression constant:
                    return Literal(constant.Value);
                default:
                    throw new NotSupportedException($"The SQLite migration generator has no SQL for {expression.ExpressionKind}.");
            }
        }

        private static string Literal(object value)
        {
            switch (value)
            {
                case null:
                    return "NULL";
                case string text:
                    return "'" + text.Replace("'", "''") + "'";
                case byte[] bytes:
                    return "X'" + string.Concat(bytes.Select(b => b.ToString("X2", CultureInfo.InvariantCulture))) + "'";
                case bool flag:
                    return flag ? "1" : "0";
                case DateTime time:
                    return "'" + time.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture) + "'";
                case Guid guid:
                    return "'" + guid + "'";
                case Enum enumValue:
                    return Convert.ToInt64(enumValue, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                case IFormattable number:
                    return number.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return "'" + value.ToString().Replace("'", "''") + "'";
            }
        }

        private static string TableName(EntitySetBase entitySet)
        {
            var table = entitySet.MetadataProperties.Contains("Table") ? entitySet.MetadataProperties["Table"].Value as string : null;
            return string.IsNullOrEmpty(table) ? entitySet.Name : table;
        }

        /// <summary>
        /// "dbo.Rodeo" becomes "Rodeo": SQLite has no schemas.
        /// </summary>
        private static string TableName(string name)
        {
            var dot = name.IndexOf('.');
            return dot < 0 ? name : name.Substring(dot + 1);
        }

        private static string IndexName(string table, string name)
        {
            return TableName(table) + "_" + name;
        }

        private static string Quote(string name)
        {
            return "[" + name + "]";
        }
    }
}
