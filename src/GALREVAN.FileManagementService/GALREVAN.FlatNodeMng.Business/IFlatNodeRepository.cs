/*
 * Declares the data-access contract for node entities, each call scoped by application id. It
 * covers paged queries, counts, lists, single lookups, saves and a single-node delete. Query
 * methods take a FlatNodeQueryModel, and several come as overloads for either one application id
 * or a sequence of them.
 */
using GALREVAN.FileManagementService.Entities;
using GALREVAN.FileManagementService.Models;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using Microsoft.Extensions.DependencyInjection;

namespace GALREVAN.NodeMng.Business
{
    public interface IFlatNodeRepository
    {
        Task<Pagination<NodeEntity>> GetAllAsync(Guid applicationId, FlatNodeQueryModel queryModel);
        Task<Pagination<NodeEntity>> GetAllAsync(IEnumerable<Guid> applicationIds, FlatNodeQueryModel queryModel);
        Task<int> CountAllAsync(Guid applicationId, FlatNodeQueryModel queryModel);
        Task<int> CountAllAsync(IEnumerable<Guid> applicationIds, FlatNodeQueryModel queryModel);
        Task<IEnumerable<NodeEntity>> ListAllAsync(Guid applicationId, FlatNodeQueryModel queryModel);
        Task<IEnumerable<NodeEntity>> ListAllAsync(Guid applicationId, FlatNodeQueryModel queryModel, bool ignoreCache);
        /// <summary>
        /// Unlike the other list methods, returns bare BaseIdEntity values rather than full
        /// NodeEntity objects.
        /// </summary>
        Task<IEnumerable<GALREVAN.Framework.Entities.BaseIdEntity>> ListIdObjectsAsync(Guid applicationId, FlatNodeQueryModel query);
        /// <summary>
        /// The result is nullable, so callers must handle a null for an unmatched node.
        /// </summary>
        Task<NodeEntity?> FindAsync(Guid applicationId, Guid nodeId);
        /// <summary>
        /// Only this save overload takes a refreshCache flag, and the single-node overload returns
        /// one entity instead of a sequence.
        /// </summary>
        Task<IEnumerable<NodeEntity>> SaveAsync(Guid applicationId, IEnumerable<NodeEntity> nodes, bool refreshCache, Guid? actorId);
        Task<NodeEntity> SaveAsync(Guid applicationId, NodeEntity node, Guid? actorId);
        Task<IEnumerable<NodeEntity>> SaveAsync(Guid applicationId, IEnumerable<NodeEntity> nodes, Guid? actorId);
        Task<IEnumerable<NodeEntity>> ListByIdsAsync(Guid applicationId, IEnumerable<Guid> nodeIds, bool ignoreCache);
        Task<IEnumerable<NodeEntity>> ListByIdsAsync(Guid applicationId, IEnumerable<Guid> nodeIds);
        Task<NodeEntity> DeleteAsync(Guid applicationId, Guid nodeId);
    }
}
