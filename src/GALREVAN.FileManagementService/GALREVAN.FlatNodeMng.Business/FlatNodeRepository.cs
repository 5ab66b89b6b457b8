/*
 * Stores and queries nodes as a flat list with no path hierarchy, on top of the shared node
 * repository base. Save calls funnel into the base batch save with child path updates turned off,
 * and the path-filling and child-path-update hooks are overridden to do nothing. Queries build one
 * SQL filter from the base expression plus parent and path conditions. They first fetch only Id
 * and ApplicationId, then load the full entities through ListByIdsAsync and sort them again in
 * memory. The relation and permission expression hooks return empty fragments, so this repository
 * adds none of those conditions.
 */
using Microsoft.Extensions.Configuration;
using GALREVAN.FileManagementService.Business;
using GALREVAN.FileManagementService.Business.ModelFactories.Metadata;
using GALREVAN.FileManagementService.Common;
using GALREVAN.FileManagementService.DB;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.FileManagementService.Models;
using GALREVAN.FileManagementService.Models.QueryModels;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Extensions;
using GALREVAN.Framework.DB;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.Framework.Entities;
using GALREVAN.Framework.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.NodeMng.Business
{
    public class FlatNodeRepository : NodeBaseRepository, IFlatNodeRepository
    {
        public FlatNodeRepository(FileMngDataContext dbContext, IDbConnectionStringResolver dbConnectionStringResolver, ICacheService cacheService, INodeCacheKeyBuilder nodeCacheKeyBuilder, IMetadataFactory metadataFactory, IACLItemRepository aclItemRepository, IMetadataRepository metadataRepository)
            : base(dbContext, dbConnectionStringResolver, cacheService, nodeCacheKeyBuilder, metadataFactory, aclItemRepository, metadataRepository)
        {
        }
        public virtual async Task<NodeEntity> SaveAsync(Guid applicationId, NodeEntity node, Guid? actorId)
        {
            // Wraps the node in a one-element array and forwards to the base batch save, so the
            // result is the first saved entity, or null if the batch returns nothing.
            var result = await SaveAsync(applicationId, new[] { node }, refreshCache: true, shouldUpdateChildrenCompletePath: false, actorId);
            return result.FirstOrDefault();
        }

        public virtual async Task<IEnumerable<NodeEntity>> SaveAsync(Guid applicationId, IEnumerable<NodeEntity> nodes, Guid? actorId)
        {
            return await SaveAsync(applicationId, nodes, refreshCache: true, shouldUpdateChildrenCompletePath: false, actorId);
        }

        public virtual async Task<IEnumerable<NodeEntity>> SaveAsync(Guid applicationId, IEnumerable<NodeEntity> nodes, bool refreshCache, Guid? actorId)
        {
            return await SaveAsync(applicationId, nodes, refreshCache: true, shouldUpdateChildrenCompletePath: false, actorId);
        }

        public virtual Task<Pagination<NodeEntity>> GetAllAsync(Guid applicationId, FlatNodeQueryModel queryModel)
        {
            return GetAllAsync(new[] { applicationId }, queryModel);
        }

        public virtual async Task<Pagination<NodeEntity>> GetAllAsync(IEnumerable<Guid> applicationIds, FlatNodeQueryModel queryModel)
        {
            // These defaults are written back into the caller's query model, so a caller that
            // passed nulls sees PageSize 20 and CurrentPage 1 afterwards.
            queryModel.PageSize ??= 20;
            queryModel.CurrentPage ??= 1;
            var conditionParameters = new Dictionary<string, object>();
            var tableExpression = $"{NodeEntityTableName} n";
            var conditionExpression = BuildQueryExpression(applicationIds, queryModel, conditionParameters);
            var sortExpression = BuildSortExpression(queryModel);
            // The connection is chosen from the first application id only, so an empty
            // applicationIds throws here and every id is queried through that one database.
            using var conn = GetConnection(applicationIds.First());
            // Only the key columns are paged in SQL; for example, PageSize 20 and CurrentPage 3
            // return ids 41 to 60 in sort order, plus the total count over all matches.
            var paged = await conn.GetPagedAsync<BaseIdEntity>(tableExpression, "n.[Id],n.[ApplicationId]", conditionExpression, conditionParameters, queryModel.CurrentPage!.Value, queryModel.PageSize!.Value, sortOrder: sortExpression);

            // Full entities are loaded by id and the sort is applied again, so the page keeps the
            // SQL order whatever order ListByIdsAsync returns them in.
            return new Pagination<NodeEntity>(
                (await ListByIdsAsync(applicationIds, paged.Content.Select(x => x.Id)))
                .AsQueryable()
                .ApplySorting(sortExpression),
                paged.TotalRecords,
                paged.CurrentPage,
                paged.PageSize);
        }
        public virtual Task<int> CountAllAsync(Guid applicationId, FlatNodeQueryModel queryModel)
        {
            return CountAllAsync(new[] { applicationId }, queryModel);
        }
        /// <summary>
        /// Uses the same filter as GetAllAsync but no sort or paging, so the count matches
        /// TotalRecords of a page built from an equal query model.
        /// </summary>
        public virtual async Task<int> CountAllAsync(IEnumerable<Guid> applicationIds, FlatNodeQueryModel queryModel)
        {
            var conditionParameters = new Dictionary<string, object>();
            var conditionExpression = BuildQueryExpression(applicationIds, queryModel, conditionParameters);
            var tableExpression = $"{NodeEntityTableName} n";

            using var conn = GetConnection(applicationIds.First());
            return await conn.GetCountAsync(tableExpression, conditionExpression, conditionParameters);
        }

        public virtual async Task<IEnumerable<NodeEntity>> ListAllAsync(Guid applicationId, FlatNodeQueryModel queryModel, bool ignoreCache)
        {
            var sortExpression = BuildSortExpression(queryModel);
            var headerObjects = await ListIdObjectsAsync(applicationId, queryModel);
            // ignoreCache is passed through so callers can force the full entities to be read past
            // the cache.
            var result = await ListByIdsAsync(applicationId, headerObjects.Select(x => x.Id), ignoreCache);
            return result.AsQueryable().ApplySorting(sortExpression);
        }
        public virtual async Task<IEnumerable<BaseIdEntity>> ListIdObjectsAsync(Guid applicationId, FlatNodeQueryModel query)
        {
            // A null PageSize is not written back; int.MaxValue on page 1 returns every matching
            // row in one list.
            var pageSize = query.PageSize ?? int.MaxValue;
            query.CurrentPage ??= 1;
            var conditionParameters = new Dictionary<string, object>();
            var conditionExpression = BuildQueryExpression(new[] { applicationId }, query, conditionParameters);
            var sortExpression = BuildSortExpression(query);

            using var conn = GetConnection(applicationId);
            var tableExpression = $"{NodeEntityTableName} n";
            return await conn.GetListAsync<BaseIdEntity>(tableExpression, "n.Id, n.ApplicationId", conditionExpression, conditionParameters, query.CurrentPage!.Value, pageSize, sortExpression);
        }

        public virtual async Task<IEnumerable<NodeEntity>> ListAllAsync(Guid applicationId, FlatNodeQueryModel queryModel)
        {
            return await ListAllAsync(applicationId, queryModel, false);
        }
        protected virtual string BuildSortExpression(FlatNodeQueryModel queryModel)
        {
            return base.BuildSortExpression(queryModel);
        }
        /// <summary>
        /// Adds flat-node filters to the base expression; conditionParameters is filled in place
        /// and must be the same dictionary later passed to the query.
        /// </summary>
        protected virtual string BuildQueryExpression(IEnumerable<Guid> applicationIds, FlatNodeQueryModel query, Dictionary<string, object> conditionParameters)
        {
            var result = base.BuildQueryExpression(applicationIds, query, conditionParameters);
            // ParentId has three cases: null adds no parent filter, Guid.Empty selects root nodes
            // with IS NULL, and any other value selects that parent's direct children.
            if (query.ParentId != null && query.ParentId != Guid.Empty)
            {
                result += " AND [ParentId]=@ParentId";
                // TryAdd keeps any value already under this key rather than throwing on a
                // duplicate.
                conditionParameters.TryAdd("@ParentId", query.ParentId);
            }
            if (query.ParentId == Guid.Empty)
            {
                result += " AND [ParentId] IS NULL";
            }
            // CompletePath is matched as a substring anywhere in the stored path, so a value such
            // as "docs" matches any path containing it.
            if (!String.IsNullOrEmpty(query.CompletePath))
            {
                result += " AND [CompletePath] LIKE '%' || @CompletePath || '%'";
                conditionParameters.TryAdd("@CompletePath", query.CompletePath);
            }

            return result;
        }

        /// <summary>
        /// Flat nodes keep no computed path, so no path info is filled in before saving.
        /// </summary>
        protected override Task FillCompletePathInfo(Guid applicationId, NodeEntity node)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// No child path update is queued on save, matching shouldUpdateChildrenCompletePath false
        /// in the save overloads.
        /// </summary>
        protected override Task UpdateChildrenCompletePathJobQueue(Guid applicationId, Guid? actorId, NodeEntity exist)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns an empty fragment, so this repository adds no relation condition to queries.
        /// </summary>
        protected override string BuildRelationQueryExpression(RelationQueryModel? relationQuery, Dictionary<string, object> conditionParameters)
        {
            return string.Empty;
        }

        /// <summary>
        /// Returns an empty fragment; the user and role lists and includeEmptyACL add no condition
        /// here, and neither do the three hooks below.
        /// </summary>
        protected override string BuildUserRoleExpression(IEnumerable<string> queryRoles, IEnumerable<string> queryUsers, bool includeEmptyACL, Dictionary<string, object> conditionParameters)
        {
            return string.Empty;
        }

        protected override string BuildManageOnlyExpression(IEnumerable<string> queryRoles, IEnumerable<string> queryUsers, Dictionary<string, object> conditionParameters)
        {
            return string.Empty;
        }

        protected override string BuildEditableOnlyExpression(IEnumerable<string> roles, IEnumerable<string> users, Dictionary<string, object> conditionParameters)
        {
            return string.Empty;
        }

        protected override string BuildRoleOwnerExpression(IEnumerable<string> queryRoles, IEnumerable<string> queryUsers, Dictionary<string, object> conditionParameters)
        {
            return string.Empty;
        }
    }
}
