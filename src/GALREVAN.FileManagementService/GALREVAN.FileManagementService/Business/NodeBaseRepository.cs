/*
 * Stores nodes in a SQLite table through Dapper, with a per-node memory cache in front of reads.
 * Reads go through ListByIdsAsync, which serves cached nodes, fetches only the missing ids from
 * the database and caches them; FindAsync and DeleteAsync build on it. SaveAsync upserts each
 * node, stamps the application and audit fields, and can refresh the cache and hand a changed path
 * to a derived class. Derived classes fill complete paths, update children's paths and supply the
 * WHERE fragments that BuildQueryExpression joins.
 */
using System.Data;
using Dapper;
using GALREVAN.FileManagementService.Business.ModelFactories.Metadata;
using GALREVAN.FileManagementService.Common;
using GALREVAN.FileManagementService.DB;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.FileManagementService.Models;
using GALREVAN.FileManagementService.Models.QueryModels;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.DB;

namespace GALREVAN.FileManagementService.Business;

public abstract class NodeBaseRepository
{
    /// <summary>
    /// Serves as both the column names and the Dapper parameter names of the upsert, so a name
    /// added here needs a property of the same name on NodeEntity and a column in the table.
    /// </summary>
    private static readonly string[] Columns = "Id,ApplicationId,ParentId,Name,SortOrder,CompletePath,RelatedObjectIds,MetadataObj,CreatedByUserId,CreatedOnDate,LastModifiedByUserId,LastModifiedOnDate".Split(',');

    private readonly FileMngDataContext _dbContext;
    private readonly IDbConnectionStringResolver _dbConnectionStringResolver;
    private readonly ICacheService _cacheService;
    private readonly INodeCacheKeyBuilder _nodeCacheKeyBuilder;

    protected NodeBaseRepository(FileMngDataContext dbContext, IDbConnectionStringResolver dbConnectionStringResolver, ICacheService cacheService, INodeCacheKeyBuilder nodeCacheKeyBuilder, IMetadataFactory metadataFactory, IACLItemRepository aclItemRepository, IMetadataRepository metadataRepository)
    {
        _dbContext = dbContext;
        _dbConnectionStringResolver = dbConnectionStringResolver;
        _cacheService = cacheService;
        _nodeCacheKeyBuilder = nodeCacheKeyBuilder;
    }

    /// <summary>
    /// The bracketed name matches the table that FileMngDataContext creates.
    /// </summary>
    protected string NodeEntityTableName => "[NodeEntities]";

    /// <summary>
    /// Each call yields a new connection that FileMngDataContext has already opened and given the
    /// table, so callers dispose it with using.
    /// </summary>
    protected IDbConnection GetConnection(Guid applicationId)
    {
        return _dbContext.CreateConnection(_dbConnectionStringResolver.Resolve(applicationId));
    }

    /// <summary>
    /// Uses the cached path, so it returns null only when neither the cache nor the database has
    /// the id.
    /// </summary>
    public virtual async Task<NodeEntity?> FindAsync(Guid applicationId, Guid nodeId)
    {
        return (await ListByIdsAsync(applicationId, new[] { nodeId })).FirstOrDefault();
    }

    public virtual Task<IEnumerable<NodeEntity>> ListByIdsAsync(Guid applicationId, IEnumerable<Guid> nodeIds)
    {
        return ListByIdsAsync(applicationId, nodeIds, false);
    }

    public virtual async Task<IEnumerable<NodeEntity>> ListByIdsAsync(Guid applicationId, IEnumerable<Guid> nodeIds, bool ignoreCache)
    {
        // Duplicates are dropped so each id is looked up and returned once; for example [A, A, B]
        // becomes [A, B].
        var ids = nodeIds.Distinct().ToList();
        // A cache miss yields null, which OfType removes. With ignoreCache the cache is not read,
        // but the fetched nodes are still written to it below, so the call also refreshes the
        // cache.
        var result = ignoreCache
            ? new List<NodeEntity>()
            : ids.Select(id => _cacheService.Get<NodeEntity>(_nodeCacheKeyBuilder.Build(applicationId, id))).OfType<NodeEntity>().ToList();
        // For ids [A, B, C] with only B cached, missingIds is [A, C] and one query fetches them.
        // Cached nodes come first in the result, so the output order need not follow the input
        // order.
        var missingIds = ids.Except(result.Select(x => x.Id)).ToList();
        // When every id is served from the cache, or the id list is empty, no connection is
        // opened.
        if (missingIds.Count > 0)
        {
            foreach (var node in await ListByIdsWithoutCacheAsync(applicationId, missingIds))
            {
                _cacheService.Set(_nodeCacheKeyBuilder.Build(applicationId, node.Id), node);
                result.Add(node);
            }
        }
        return result;
    }

    /// <summary>
    /// Queries each application in turn and concatenates the results. The key is (ApplicationId,
    /// Id), so a node id present in two applications appears once for each.
    /// </summary>
    public virtual async Task<IEnumerable<NodeEntity>> ListByIdsAsync(IEnumerable<Guid> applicationIds, IEnumerable<Guid> nodeIds)
    {
        var result = new List<NodeEntity>();
        foreach (var applicationId in applicationIds)
            result.AddRange(await ListByIdsAsync(applicationId, nodeIds));
        return result;
    }

    protected virtual async Task<IEnumerable<NodeEntity>> ListByIdsWithoutCacheAsync(Guid applicationId, IEnumerable<Guid> nodeIds)
    {
        using var connection = GetConnection(applicationId);
        return await connection.QueryAsync<NodeEntity>(
            $"SELECT * FROM {NodeEntityTableName} WHERE [ApplicationId] = @applicationId AND [Id] IN @nodeIds",
            new { applicationId, nodeIds });
    }

    protected virtual async Task<IEnumerable<NodeEntity>> SaveAsync(Guid applicationId, IEnumerable<NodeEntity> nodes, bool refreshCache, bool shouldUpdateChildrenCompletePath, Guid? actorId)
    {
        var nodeList = nodes.ToList();
        // The stored rows are read from the database, bypassing the cache, so the creation stamps
        // and the old CompletePath come from stored data.
        var existing = (await ListByIdsWithoutCacheAsync(applicationId, nodeList.Select(x => x.Id))).ToDictionary(x => x.Id);
        // INSERT OR REPLACE inserts a new row, or replaces the row with the same (ApplicationId,
        // Id); with the twelve columns this gives "([Id],[ApplicationId],...) VALUES
        // (@Id,@ApplicationId,...)".
        var sql = $"INSERT OR REPLACE INTO {NodeEntityTableName} ([{string.Join("],[", Columns)}]) VALUES (@{string.Join(",@", Columns)})";
        // One timestamp is shared by every node saved in this call.
        var now = DateTime.UtcNow;
        using var connection = GetConnection(applicationId);
        foreach (var node in nodeList)
        {
            // Runs before the write, so the CompletePath that is stored and compared below is the
            // filled one.
            await FillCompletePathInfo(applicationId, node);
            existing.TryGetValue(node.Id, out var exist);
            node.ApplicationId = applicationId;
            // Creation stamps carry over from the stored row; only a new row, or a stored row with
            // null values, gets now and the actor.
            node.CreatedOnDate = exist?.CreatedOnDate ?? now;
            node.CreatedByUserId = exist?.CreatedByUserId ?? actorId;
            node.LastModifiedOnDate = now;
            node.LastModifiedByUserId = actorId;
            await connection.ExecuteAsync(sql, node);

            // Runs only when requested, when the row already existed and when its path changed.
            // The stored row is passed, so the derived class sees the previous path; a new node
            // never triggers it.
            if (shouldUpdateChildrenCompletePath && exist is not null && exist.CompletePath != node.CompletePath)
                await UpdateChildrenCompletePathJobQueue(applicationId, actorId, exist);
            // Without refreshCache, any cached copy of this node keeps its earlier values.
            if (refreshCache)
                _cacheService.Set(_nodeCacheKeyBuilder.Build(applicationId, node.Id), node);
        }
        // Returns the same instances that were passed in, now with the application and audit
        // fields set.
        return nodeList;
    }

    public virtual async Task<NodeEntity> DeleteAsync(Guid applicationId, Guid nodeId)
    {
        // Read before the delete so the node can be returned after its row is gone. This read may
        // cache it, and the Remove below clears that entry.
        var node = await FindAsync(applicationId, nodeId);
        using var connection = GetConnection(applicationId);
        await connection.ExecuteAsync($"DELETE FROM {NodeEntityTableName} WHERE [ApplicationId] = @applicationId AND [Id] = @nodeId", new { applicationId, nodeId });
        _cacheService.Remove(_nodeCacheKeyBuilder.Build(applicationId, nodeId));
        return node!;
    }

    protected string BuildSortExpression(NodeQueryModel queryModel)
    {
        // A blank or whitespace Sort falls back to SortOrder; a value such as "Name DESC" passes
        // through unchanged.
        return string.IsNullOrWhiteSpace(queryModel.Sort) ? nameof(NodeBase.SortOrder) : queryModel.Sort;
    }

    protected string BuildQueryExpression(IEnumerable<Guid>? applicationIds, NodeQueryModel query, Dictionary<string, object> conditionParameters)
    {
        // Starting with "1=1" keeps the clause valid when no filter applies and lets each fragment
        // be appended with its own leading " AND ".
        var result = "1=1";
        // A null applicationIds adds no application filter. TryAdd keeps any value the caller
        // already put under the same key.
        if (applicationIds is not null)
        {
            result += " AND [ApplicationId] IN @ApplicationIds";
            conditionParameters.TryAdd("@ApplicationIds", applicationIds);
        }
        // Null lists become empty so the derived builders never receive null.
        var roles = query.Roles ?? [];
        var users = query.Users ?? [];
        result += BuildRelationQueryExpression(query.RelationQuery, conditionParameters);
        result += BuildUserRoleExpression(roles, users, query.IncludeEmptyACL, conditionParameters);
        result += BuildRoleOwnerExpression(roles, users, conditionParameters);
        if (query.ManageOnly)
            result += BuildManageOnlyExpression(roles, users, conditionParameters);
        if (query.EditableOnly)
            result += BuildEditableOnlyExpression(roles, users, conditionParameters);
        return result;
    }

    /// <summary>
    /// SaveAsync calls this for each node before writing it.
    /// </summary>
    protected abstract Task FillCompletePathInfo(Guid applicationId, NodeEntity node);

    /// <summary>
    /// SaveAsync calls this after writing an existing node whose CompletePath changed, passing the
    /// row as it was stored before the save.
    /// </summary>
    protected abstract Task UpdateChildrenCompletePathJobQueue(Guid applicationId, Guid? actorId, NodeEntity exist);

    /// <summary>
    /// Each fragment is appended directly after the previous condition, so it must be empty or
    /// begin with its own connector such as " AND ", and it adds its parameters to
    /// conditionParameters.
    /// </summary>
    protected abstract string BuildRelationQueryExpression(RelationQueryModel? relationQuery, Dictionary<string, object> conditionParameters);

    protected abstract string BuildUserRoleExpression(IEnumerable<string> queryRoles, IEnumerable<string> queryUsers, bool includeEmptyACL, Dictionary<string, object> conditionParameters);

    protected abstract string BuildManageOnlyExpression(IEnumerable<string> queryRoles, IEnumerable<string> queryUsers, Dictionary<string, object> conditionParameters);

    protected abstract string BuildEditableOnlyExpression(IEnumerable<string> roles, IEnumerable<string> users, Dictionary<string, object> conditionParameters);

    protected abstract string BuildRoleOwnerExpression(IEnumerable<string> queryRoles, IEnumerable<string> queryUsers, Dictionary<string, object> conditionParameters);
}
