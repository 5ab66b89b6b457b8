/*
 * Service layer for flat nodes that wraps the flat repository with validation, node preparation,
 * interceptor pipelines and mapping to NodeFullResponseModel. Reads forward to the repository and
 * map the entities. Saves and deletes handle one node at a time, running "before" interceptors,
 * then the repository call, then "after" interceptors, each set in ascending Order. Batch versions
 * loop over the single-node steps, so a failure stops the loop after earlier nodes are already
 * saved or deleted.
 */
using Dapper;
using Microsoft.Extensions.Configuration;
using GALREVAN.FileManagementService.Business;
using GALREVAN.FileManagementService.Business.Nodes.Interceptors;
using GALREVAN.FileManagementService.Business.Permissions;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.FileManagementService.Models;
using GALREVAN.FileManagementService.Models.QueryModels;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mime;
using System.Threading.Tasks;

namespace GALREVAN.NodeMng.Business
{
    public class FlatNodeService : NodeMngBaseService, IFlatNodeService
    {
        private readonly IFlatNodeRepository _flatNodeRepository;
        /// <summary>
        /// Interceptor sets come from dependency injection; each set is run in ascending Order on
        /// every save or delete.
        /// </summary>
        private readonly IEnumerable<INodeBeforeSavedInterceptor> _nodeBeforeSavedInterceptors;
        private readonly IEnumerable<INodeAfterSavedInterceptor> _nodeAfterSavedInterceptors;
        private readonly IEnumerable<INodeAfterDeletedInterceptor> _nodeAfterDeletedInterceptors;
        private readonly IEnumerable<INodeBeforeDeletedInterceptor> _nodeBeforeDeletedInterceptors;
        public FlatNodeService(
            FileSettings fileSettings,
            INodeRepository nodeRepository,
            IFileRepository fileRepository,
            IPermissionValidatorResolver permissionValidatorResolver,
            IFlatNodeRepository flatNodeRepository,
            IEnumerable<INodeBeforeSavedInterceptor> nodeBeforeSavedInterceptors,
            IEnumerable<INodeAfterSavedInterceptor> nodeAfterSavedInterceptors,
            IEnumerable<INodeAfterDeletedInterceptor> nodeAfterDeletedInterceptors,
            IEnumerable<INodeBeforeDeletedInterceptor> nodeBeforeDeletedInterceptors) : base(fileSettings, nodeRepository, fileRepository, permissionValidatorResolver
                )
        {
            _flatNodeRepository = flatNodeRepository;
            _nodeBeforeSavedInterceptors = nodeBeforeSavedInterceptors;
            _nodeAfterSavedInterceptors = nodeAfterSavedInterceptors;
            _nodeAfterDeletedInterceptors = nodeAfterDeletedInterceptors;
            _nodeBeforeDeletedInterceptors = nodeBeforeDeletedInterceptors;
        }
        
        public async Task<NodeFullResponseModel?> FindAsync(Guid applicationId, Guid nodeId)
        {
            var result = await _flatNodeRepository.FindAsync(applicationId, nodeId);
            return result.AutoMap<NodeEntity, NodeFullResponseModel>();
        }

        public Task<int> CountAllAsync(Guid applicationId, FlatNodeQueryModel queryModel)
        {
            return _flatNodeRepository.CountAllAsync(applicationId, queryModel);
        }

        public Task<int> CountAllAsync(IEnumerable<Guid> applicationIds, FlatNodeQueryModel queryModel)
        {
            return _flatNodeRepository.CountAllAsync(applicationIds, queryModel);
        }

        public async Task<Pagination<NodeFullResponseModel>> GetAllAsync(Guid applicationId, FlatNodeQueryModel queryModel)
        {
            var result = await _flatNodeRepository.GetAllAsync(applicationId, queryModel);
            return result.AutoMap<NodeEntity, NodeFullResponseModel>();
        }
        public async Task<Pagination<NodeFullResponseModel>> GetAllAsync(IEnumerable<Guid> applicationIds, FlatNodeQueryModel queryModel)
        {
            var result = await _flatNodeRepository.GetAllAsync(applicationIds, queryModel);
            return result.AutoMap<NodeEntity, NodeFullResponseModel>();
        }
        public async Task<IEnumerable<NodeFullResponseModel>> ListAllAsync(Guid applicationId, FlatNodeQueryModel queryModel)
        {
            var result = await _flatNodeRepository.ListAllAsync(applicationId, queryModel);
            return result.Select(x => x.AutoMap<NodeEntity, NodeFullResponseModel>());
        }
        public virtual async Task<IEnumerable<NodeFullResponseModel>> SaveAsync(Guid applicationId, IEnumerable<NodeEntity> nodeEntities, RequestUser actor)
        {
            List<NodeFullResponseModel> nodeResultList = new List<NodeFullResponseModel>();
            // Nodes are saved one by one with no shared transaction shown, so an exception on a
            // later node leaves earlier ones saved.
            foreach (var nodeEntity in nodeEntities)
            {
                ValidateMetadataOfNodes(new[] { nodeEntity });

                // Runs before the lookup so a new node already has its generated Id and the target
                // ApplicationId when it is looked up and saved.
                await FillNodeInfo(applicationId, nodeEntity, actor);

                // The node's own CreatedByUserId takes priority; the request user's id is used
                // only when it is null.
                var actorId = nodeEntity.CreatedByUserId ?? actor.UserId;
                // The stored state before this save, null when no node with this Id exists, is
                // passed to both interceptor sets as the prior node.
                var currentNode = await _flatNodeRepository.FindAsync(applicationId, nodeEntity.Id);

                if (_nodeBeforeSavedInterceptors is not null && _nodeBeforeSavedInterceptors.Any())
                    foreach (var interceptor in _nodeBeforeSavedInterceptors.OrderBy(x => x.Order))
                        await interceptor.Intercept(applicationId, currentNode, nodeEntity, actor);

                var res = await _flatNodeRepository.SaveAsync(applicationId, nodeEntity, actorId);

                if (_nodeAfterSavedInterceptors is not null && _nodeAfterSavedInterceptors.Any())
                    foreach (var interceptor in _nodeAfterSavedInterceptors.OrderBy(x => x.Order))
                        await interceptor.Intercept(applicationId, currentNode, res, actor);

                var datamodelResult = res.AutoMap<NodeEntity, NodeFullResponseModel>();

                nodeResultList.Add(datamodelResult);
            }
            return nodeResultList;
        }

        public virtual async Task<NodeFullResponseModel?> SaveAsync(Guid applicationId, NodeEntity nodeEntity, RequestUser actor)
        {
            // Returns the single mapped result, or null if the batch produced none.
            var nodeResult = await SaveAsync(applicationId, new[] { nodeEntity }, actor);
            return nodeResult.FirstOrDefault();
        }

        /// <summary>
        /// ignoreCache lets callers read past the repository cache; the other overload passes
        /// false.
        /// </summary>
        public virtual async Task<IEnumerable<NodeFullResponseModel>> ListByIdsAsync(Guid applicationId, IEnumerable<Guid> nodeIds, bool ignoreCache)
        {
            var result = await _flatNodeRepository.ListByIdsAsync(applicationId, nodeIds, ignoreCache);
            return result.ToList().AutoMap<NodeEntity, NodeFullResponseModel>();
        }
        public virtual Task<IEnumerable<NodeFullResponseModel>> ListByIdsAsync(Guid applicationId, IEnumerable<Guid> nodeIds)
        {
            return ListByIdsAsync(applicationId, nodeIds, false);
        }

        public virtual async Task<NodeFullResponseModel?> DeleteAsync(Guid applicationId, Guid nodeId, RequestUser actor)
        {
            var existingNode = await _flatNodeRepository.FindAsync(applicationId, nodeId);
            // A missing node throws ArgumentException with the message "NodeNotFound" before any
            // interceptor runs.
            if (existingNode is null)
            {
                throw new ArgumentException("NodeNotFound");
            }

            if (_nodeBeforeDeletedInterceptors is not null && _nodeBeforeDeletedInterceptors.Any())
                foreach (var interceptor in _nodeBeforeDeletedInterceptors.OrderBy(x => x.Order))
                    await interceptor.Intercept(applicationId, existingNode, actor);

            var node = await _flatNodeRepository.DeleteAsync(applicationId, nodeId);

            if (_nodeAfterDeletedInterceptors is not null && _nodeAfterDeletedInterceptors.Any())
                foreach (var interceptor in _nodeAfterDeletedInterceptors.OrderBy(x => x.Order))
                    await interceptor.Intercept(applicationId, node, actor);

            return node.AutoMap<NodeEntity, NodeFullResponseModel>();
        }

        public virtual async Task<IEnumerable<NodeFullResponseModel>> DeleteAsync(Guid applicationId, IEnumerable<Guid> nodeIds, RequestUser actor)
        {
            var nodeFulls = new List<NodeFullResponseModel>();
            // Ids are deleted one at a time; an unknown id throws and stops the loop, leaving
            // earlier ids already deleted.
            foreach (var nodeId in nodeIds)
            {
                var nodeFull = await DeleteAsync(applicationId, nodeId, actor);
                // Null results are skipped, so the returned list can be shorter than nodeIds.
                if (nodeFull is not null)
                    nodeFulls.Add(nodeFull);
            }
            return nodeFulls;
        }

        /// <summary>
        /// Unlike the base version it ignores actor; the node is tied to applicationId by
        /// overwriting ApplicationId, so the value in the body is not kept.
        /// </summary>
        protected override Task FillNodeInfo(Guid applicationId, NodeEntity node, RequestUser actor)
        {
            node.FillRelationInfo();
            node.ApplicationId = applicationId;          
            // An empty Id marks a new node and gets a fresh Guid; a non-empty Id is kept, so
            // saving it updates or creates that id.
            if (node.Id == Guid.Empty)
                node.Id = Guid.NewGuid();
            return Task.CompletedTask;
        }
    }
}
