// Stands in for SQL Server's datetimeoffset column handling: the System.Data.SQLite EF6 provider
// cannot make a parameter of type DateTimeOffset, so DateTimeOffset constants and parameters in
// EF's command trees are turned into text ("yyyy-MM-dd HH:mm:ss.fffffff+hh:mm", which sorts by time
// for one offset) before that provider writes the SQL.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Common.CommandTrees.ExpressionBuilder;
using System.Data.Entity.Core.Metadata.Edm;
using System.Globalization;
using System.Linq;

namespace Jalranor.SQLiteMigrations
{
    internal class DateTimeOffsetAsText : DefaultExpressionVisitor
    {
        private static readonly TypeUsage Text = TypeUsage.CreateStringTypeUsage(PrimitiveType.GetEdmPrimitiveType(PrimitiveTypeKind.String), true, false);

        public static string Format(DateTimeOffset value)
        {
            // zzz keeps the value's own offset, so one instant stored with two offsets gives two
            // different strings, which SQL Server's datetimeoffset would compare as equal.
            return value.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFFzzz", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The same tree when it holds no DateTimeOffset constant or parameter.
        /// </summary>
        public static DbCommandTree Rewrite(DbCommandTree tree)
        {
            var visitor = new DateTimeOffsetAsText();

            switch (tree)
            {
                case DbQueryCommandTree query:
                    var queryExpression = visitor.VisitExpression(query.Query);
                    return queryExpression == query.Query ? tree : new DbQueryCommandTree(query.MetadataWorkspace, query.DataSpace, queryExpression, true, query.UseDatabaseNullSemantics);
                case DbInsertCommandTree insert:
                    var insertClauses = visitor.Rewrite(insert.SetClauses);
                    return insertClauses == null ? tree : new DbInsertCommandTree(insert.MetadataWorkspace, insert.DataSpace, insert.Target, insertClauses, insert.Returning);
                case DbUpdateCommandTree update:
                    var updateClauses = visitor.Rewrite(update.SetClauses);
                    var updatePredicate = visitor.VisitExpression(update.Predicate);
                    return updateClauses == null && updatePredicate == update.Predicate
                        ? tree
                        : new DbUpdateCommandTree(update.MetadataWorkspace, update.DataSpace, update.Target, updatePredicate, updateClauses ?? new ReadOnlyCollection<DbModificationClause>(update.SetClauses), update.Returning);
                case DbDeleteCommandTree delete:
                    var deletePredicate = visitor.VisitExpression(delete.Predicate);
                    return deletePredicate == delete.Predicate ? tree : new DbDeleteCommandTree(delete.MetadataWorkspace, delete.DataSpace, delete.Target, deletePredicate);
                default:
                    return tree;
            }
        }

        public override DbExpression Visit(DbConstantExpression expression)
        {
            if (expression.Value is DateTimeOffset value)
            {
                return DbExpression.FromString(Format(value)).CastTo(expression.ResultType);
            }

            return base.Visit(expression);
        }

        public override DbExpression Visit(DbParameterReferenceExpression expression)
        {
            if (((PrimitiveType)expression.ResultType.EdmType).PrimitiveTypeKind == PrimitiveTypeKind.DateTimeOffset)
            {
                return Text.Parameter(expression.ParameterName).CastTo(expression.ResultType);
            }

            return base.Visit(expression);
        }

        private ReadOnlyCollection<DbModificationClause> Rewrite(IList<DbModificationClause> clauses)
        {
            var changed = false;
            var rewritten = clauses.Cast<DbSetClause>().Select(c =>
            {
                var value = VisitExpression(c.Value);
                changed |= value != c.Value;
                return (DbModificationClause)DbExpressionBuilder.SetClause(c.Property, value);
            }).ToList();

            return changed ? rewritten.AsReadOnly() : null;
        }
    }
}
