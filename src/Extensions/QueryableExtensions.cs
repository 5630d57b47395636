/*
 * Turns dynamically shaped query results into typed sequences and sorts a query by a dotted
 * property path given as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace EvmeLio.Extensions
{
    public static class QueryableExtensions
    {
        /// <summary>
        /// Enumerating runs the query. Items already of type T are kept, items of the wrapper type
        /// named SelectAllAndExpand`1 are unwrapped through their Instance property, and any other
        /// item is dropped without an error.
        /// </summary>
        public static IEnumerable<T> MapToResult<T>(this IQueryable results)
        {
            var resultsFinal = new List<T>();
            foreach (var result in results)
            {
                if (result is T)
                {
                    resultsFinal.Add((T)result);
                }
                else if (result.GetType().Name == "SelectAllAndExpand`1")
                {
                    var property = result.GetType().GetProperty("Instance");
                    resultsFinal.Add((T)property.GetValue(result));
                }
            }

            return resultsFinal;
        }

        public static IOrderedQueryable<TSource> OrderBy<TSource>(this IQueryable<TSource> query, string propertyName, string sortDir)
        {
            var orderByFunction = "OrderBy";
            // Only ASC, in any letter case, sorts ascending; null, empty or any other text sorts
            // descending.
            if (!string.Equals(sortDir, "ASC", StringComparison.CurrentCultureIgnoreCase))
                orderByFunction = "OrderByDescending";
            var entityType = typeof(TSource);

            var nested = propertyName.Split('.');
            PropertyInfo property = null;
            MemberExpression memberProperty = null;
            LambdaExpression lambdaProperty = null;
            var currentRoot = entityType;
            var argParam = Expression.Parameter(entityType, "x");
            Expression expressionProperty = argParam;
            // Each segment is capitalised and resolved on the type reached so far. A propertyName
            // of customer.name with a sortDir of desc builds x => x.Customer.Name and calls
            // OrderByDescending. An unknown segment makes Expression.Property throw
            // ArgumentException.
            foreach (var part in nested)
            {
                if (memberProperty != null)
                {
                    expressionProperty = memberProperty;
                    currentRoot = ((PropertyInfo)memberProperty.Member).PropertyType;
                }
                propertyName = part.FirstCharToUpper();
                property = currentRoot.GetProperty(propertyName);

                memberProperty = Expression.Property(expressionProperty, propertyName);
                lambdaProperty = Expression.Lambda(memberProperty, argParam);
            }
            // The two-parameter overload is the one without an IComparer, and its generic
            // arguments are the entity type and the property type of the last segment.
            var resultExp = typeof(Queryable).GetMethods().Where(m => m.Name == orderByFunction && m.IsGenericMethodDefinition).Where(
                m => m.GetParameters().ToList().Count == 2).Single().MakeGenericMethod(entityType, property.PropertyType);
            return (IOrderedQueryable<TSource>)resultExp.Invoke(resultExp, new object[] { query, lambdaProperty });
        }
    }
}
