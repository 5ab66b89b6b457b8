/*
 * Loads nodes for one application together with their metadata fields and access-control items in
 * one batched query, then attaches the child rows to each node in memory. The uncached lookup
 * sends three SELECT statements in a single round trip and reads the result sets in the order they
 * appear. It then passes them to a builder that matches child rows to nodes by node id. Metadata
 * rows are split into two lists by their content flag, and ACL rows become the node's ACL object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using static System.String;
using System.Collections;
using System.Diagnostics.Metrics;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common.Extensions;
using GALREVAN.Framework.Common.Utilities;
using GALREVAN.FileManagementService.DB;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.FileManagementService.Business;

namespace GALREVAN.NodeMng.Business
{
    /// <summary>
    /// Reuses the base repository's connection, cache and table-name members, and overrides only
    /// the uncached id lookup and the node column list.
    /// </summary>
    public class FlatNodeV25Repository : FlatNodeRepository, IFlatNodeRepository
    {
        public FlatNodeV25Repository(
            FileMngDataContext dbContext,
            ICacheService cacheService,
            IDbConnectionStringResolver dbConnectionStringResolver
            )
            : base(dbContext, cacheService, dbConnectionStringResolver)
        {
        }

        protected override async Task<IEnumerable<NodeEntity>> ListByIdsWithoutCacheAsync(Guid applicationId, IEnumerable<Guid> nodeIds)
        {
            var connection = GetConnection(applicationId);

            string sql = $@"
SELECT {BuildSelectAllColumns()}
FROM {NodeEntityTableName}
WHERE [{nameof(NodeBase.ApplicationId)}] = @applicationId AND [{nameof(NodeBase.Id)}] IN @nodeIds

SELECT *
FROM [MetadataEntities]
WHERE [{nameof(NodeBase.ApplicationId)}] = @applicationId AND [{nameof(MetadataEntity.NodeId)}] IN @nodeIds 

SELECT *
FROM [ACLItemEntities]
WHERE [{nameof(ACLItemEntity.ApplicationId)}] = @applicationId AND [{nameof(ACLItemEntity.NodeId)}] IN @nodeIds 
";
            // Dapper expands the nodeIds sequence into one parameter per id, and that list is used
            // in all three IN clauses.
            var multi = await connection.QueryMultipleAsync(sql, new { applicationId, nodeIds });

            // The three Read calls must follow statement order, so each result set is mapped to
            // the matching entity type.
            var nodes = multi.Read<NodeEntity>();

            var metadataEntities = multi.Read<MetadataEntity>();

            var aCLItemEntities = multi.Read<ACLItemEntity>();

            return BuildNodeEntities(nodes, metadataEntities, aCLItemEntities);
        }

        /// <summary>
        /// Mutates the nodes in place and returns the same sequence. Every node scans all child
        /// rows, so 3 nodes with 10 metadata rows cost 60 metadata checks across the two passes.
        /// </summary>
        private IEnumerable<NodeEntity> BuildNodeEntities(IEnumerable<NodeEntity> nodes, IEnumerable<MetadataEntity> metadataEntities, IEnumerable<ACLItemEntity> aCLItemEntities)
        {
            foreach (var node in nodes)
            {
                // ToList runs the lazy filter now, so the property holds a fixed list rather than
                // an iterator that would rescan the rows on each use.
                node.MetadataContentObj = ConvertMetadataEntity(metadataEntities, node.Id, true).ToList();

                node.MetadataObj = ConvertMetadataEntity(metadataEntities, node.Id, false).ToList();

                // A node with no ACL rows still gets an ACL object, with an empty item list rather
                // than null.
                node.ACLObject = new()
                {
                    ObjectId = node.Id.ToString(),
                    ACLItems = ConvertACLItemEntity(aCLItemEntities, node.Id).ToList()
                };
            }

            return nodes;
        }

        /// <summary>
        /// Lazily yields an ACL item for each row whose NodeId matches. Rows for other nodes are
        /// skipped.
        /// </summary>
        private IEnumerable<Framework.Entities.ACLItem> ConvertACLItemEntity(IEnumerable<ACLItemEntity> aCLItemEntities, Guid nodeId)
        {
            foreach (var e in aCLItemEntities)
            {
                if (e.NodeId == nodeId)
                {
                    yield return new Framework.Entities.ACLItem
                    {
                        AccessType = e.AccessType,
                        ObjectCode = e.ObjectCode,
                        ObjectId = e.ObjectId,
                        ObjectName = e.ObjectName,
                        ObjectType = e.ObjectType,
                    };
                }
            }
        }

        /// <summary>
        /// The flag picks one of two lists, so a matching row lands in either the content list or
        /// the other metadata list, never both. MetaFieldName is copied into FieldName.
        /// </summary>
        private IEnumerable<Framework.Entities.Metadata.MetaField> ConvertMetadataEntity(IEnumerable<MetadataEntity> metadataEntities, Guid id, bool isMetadataContent)
        {
            foreach (var e in metadataEntities)
            {
                if (e.IsMetadataContent == isMetadataContent && e.NodeId == id)
                {
                    yield return new()
                    {
                        Id = e.Id,
                        AllowNulls = e.AllowNulls,
                        AllowSearch = e.AllowSearch,
                        AllowToModify = e.AllowToModify,
                        AllowToView = e.AllowToView,
                        DefaultValue = e.DefaultValue,
                        DisplayName = e.DisplayName,
                        FieldName = e.MetaFieldName,
                        FieldType = e.FieldType,
                        FieldValues = e.FieldValues,
                        FieldValueTexts = e.FieldValueTexts,
                        FieldSelectionValues = e.FieldSelectionValues,
                        IsMultipleLanguage = e.IsMultipleLanguage,
                        FieldDisplayName = e.FieldDisplayName,
                        FieldValueType = e.FieldValueType,
                        ParentId = e.ParentId,
                        RelatedFieldNames = e.RelatedFieldNames,
                        SortOrder = e.SortOrder
                    };
                }
            }
        }

        /// <summary>
        /// Supplies the columns for the first SELECT. Any entity property not listed here keeps its
        /// default value after Dapper maps the row.
        /// </summary>
        protected override string BuildSelectAllColumns()
        {
            return
            @"[Id]
,[ApplicationId]
,[Type]
,[Code]
,[Name]
,[ParentId]
,[Description]
,[SortOrder]
,[Status]
,[Content]
,[ImageUrl]
,[MappedId]
,[MappedPath]
,[MetaContentType]
,[IsPublish]
,[PublishOnDate]
,[PublishStartDate]
,[PublishEndDate]
,[NodeType]
,[OwnerId]
,[ObjectId]
,[ObjectType]
,[RelatedObjectIds]
,[RelatedRoleCode]
,[LabelsJson]
,[IsSearchable]
,[RelatedFileId]
,[FileMetadata]
,[CompleteCode]
,[CompleteName]
,[CompletePath]
,[MappedInfoJson]
,[c_left]
,[c_right]
,[c_level]
,[IsDeleted]
,[CreatedByUserId]
,[LastModifiedByUserId]
,[LastModifiedOnDate]
,[CreatedOnDate]
,[WorkflowState]
,[WorkflowStatus]
";
        }
    }
}
