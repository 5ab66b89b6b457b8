/*
 * Dapper helpers that build paged list and count queries from a table expression and a WHERE
 * condition. GetPagedAsync runs both on one connection with the same condition and parameters, so
 * the page and the total agree on filtering.
 */
using System.Data;
using Dapper;
using GALREVAN.Framework.Common;

namespace GALREVAN.Framework.DB.Extensions;

public static class DbConnectionExtensions
{
    public static async Task<Pagination<T>> GetPagedAsync<T>(this IDbConnection connection, string tableExpression, string columns, string conditionExpression, object parameters, int currentPage, int pageSize, string sortOrder)
    {
        var content = await connection.GetListAsync<T>(tableExpression, columns, conditionExpression, parameters, currentPage, pageSize, sortOrder);
        var totalRecords = await connection.GetCountAsync(tableExpression, conditionExpression, parameters);
        return new Pagination<T>(content, totalRecords, currentPage, pageSize);
    }

    public static Task<int> GetCountAsync(this IDbConnection connection, string tableExpression, string conditionExpression, object parameters)
    {
        return connection.ExecuteScalarAsync<int>($"SELECT COUNT(*) FROM {tableExpression} WHERE {conditionExpression}", parameters);
    }

    public static Task<IEnumerable<T>> GetListAsync<T>(this IDbConnection connection, string tableExpression, string columns, string conditionExpression, object parameters, int currentPage, int pageSize, string sortOrder)
    {
        // Pages are numbered from 1: currentPage 3 with pageSize 10 gives LIMIT 10 OFFSET 20, and
        // currentPage 1 gives OFFSET 0.
        var sql = $"SELECT {columns} FROM {tableExpression} WHERE {conditionExpression} ORDER BY {sortOrder} LIMIT {pageSize} OFFSET {(currentPage - 1) * pageSize}";
        return connection.QueryAsync<T>(sql, parameters);
    }
}
