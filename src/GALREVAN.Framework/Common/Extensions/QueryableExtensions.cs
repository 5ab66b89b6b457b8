/*
 * Applies a Dynamic LINQ ordering string such as "Name desc" to a query, and leaves the query
 * unchanged when the string is blank.
 */
using System.Linq.Dynamic.Core;

namespace GALREVAN.Framework.Common.Extensions;

public static class QueryableExtensions
{
    public static IQueryable<T> ApplySorting<T>(this IQueryable<T> query, string sortExpression)
    {
        return string.IsNullOrWhiteSpace(sortExpression) ? query : query.OrderBy(sortExpression);
    }
}
