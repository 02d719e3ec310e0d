/*
 * Builds LINQ sorting from a property name given as text. It makes the expression tree p =>
 * p.Property and calls Queryable.OrderBy or OrderByDescending through the source's own provider,
 * so the sort is translated like a typed lambda. PropertyExists checks a name against public
 * instance properties, ignoring case.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Jalranor.Common.Util
{
    public static class QueryHelper
    {

        public static bool PropertyExists<T>(string propertyName)
        {
            return typeof(T)
              .GetProperty(propertyName, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance) != null;
        }

        public static IQueryable<T> OrderBy<T>(
          this IQueryable<T> source,
          string ordering)
        {
            var type = typeof(T);
            // This lookup is case-sensitive, unlike PropertyExists, so "name" can pass that check
            // and still find nothing here for a property Name; a null property then makes
            // MakeMemberAccess throw.
            var property = type.GetProperty(ordering);
            var parameter = Expression.Parameter(type, "p");
            var propertyAccess = Expression.MakeMemberAccess(parameter, property);
            var orderByExpression = Expression.Lambda(propertyAccess, parameter);
            // TKey comes from the property's type, e.g. a string Name gives OrderBy<T, string>.
            // Quote keeps the lambda as an expression the provider can translate.
            var resultExpression = Expression.Call(typeof(Queryable), "OrderBy",
                                  new Type[] { type, property.PropertyType },
                                  source.Expression, Expression.Quote(orderByExpression));

            // Only composes the query; nothing runs until the result is enumerated.
            return source.Provider.CreateQuery<T>(resultExpression);
        }
        public static IQueryable<T> OrderByDescending<T>(
        this IQueryable<T> source,
        string ordering)
        {
            var type = typeof(T);
            var property = type.GetProperty(ordering);
            var parameter = Expression.Parameter(type, "p");
            var propertyAccess = Expression.MakeMemberAccess(parameter, property);
            var orderByExpression = Expression.Lambda(propertyAccess, parameter);
            // Same construction as OrderBy, calling the descending method instead.
            var resultExpression = Expression.Call(typeof(Queryable), "OrderByDescending",
                                  new Type[] { type, property.PropertyType },
                                  source.Expression, Expression.Quote(orderByExpression));

            return source.Provider.CreateQuery<T>(resultExpression);
        }

    }
}
