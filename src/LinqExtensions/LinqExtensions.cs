/*
 * Adds ordering chosen at run time by a dotted member path, and a case-insensitive text search
 * over an entity's non-virtual read-write properties.
 */
using System.Linq;
using System.Linq.Expressions;
using ZenviVexAdminModels.DataTableModel;

namespace EvmeLio.LinqExtensions
{
    public static class LinqExtensions
    {
        public static IQueryable<T> OrderByDynamic<T>(this IQueryable<T> query, string orderByMember,
                                DtOrderDir ascendingDirection)
        {
            var itemParam = Expression.Parameter(typeof(T), "c");
            // Aggregate walks the path, so an orderByMember of Address.City builds c =>
            // c.Address.City; members may be properties or fields.
            var property = orderByMember.Split('.').Aggregate((Expression)itemParam, Expression.PropertyOrField);

            dynamic result;
            // The dynamic cast lets the runtime bind the key type for OrderBy. A direction value
            // of 0 sorts ascending, and any other value sorts descending.
            if (ascendingDirection == 0)
            {
                result = (IOrderedQueryable<T>)Queryable.OrderBy(query.AsQueryable(), (dynamic)Expression.Lambda(property, itemParam));
            }
            else
            {
                result = (IOrderedQueryable<T>)Queryable.OrderByDescending(query.AsQueryable(), (dynamic)Expression.Lambda(property, itemParam));
            }
            return result;
        }

        public static IQueryable<T> WhereDynamic<T>(this IQueryable<T> sourceList, string query)
        {
            if (string.IsNullOrEmpty(query)) return sourceList;

            try
            {
                var properties = typeof(T).GetProperties().Where(x => x.CanRead && x.CanWrite && !x.GetGetMethod().IsVirtual);

                // A property whose value is xABy matches the query ab. The predicate calls
                // reflection, which runs only in memory, and because Where is deferred, any
                // translation error surfaces at enumeration, outside this try.
                sourceList = sourceList.Where(c => properties.Any(p => p.GetValue(c) != null && p.GetValue(c).ToString().Contains(query, System.StringComparison.InvariantCultureIgnoreCase)));
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex);
            }
            return sourceList;
        }
    }
}
