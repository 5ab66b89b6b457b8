/*
 * Declares the service contract that mirrors the flat node repository but returns
 * NodeFullResponseModel instead of NodeEntity. Writes take a RequestUser actor in place of the
 * repository's nullable actor id. Deletes come in single and batch forms.
 */
using GALREVAN.FileManagementService.Entities;
using GALREVAN.FileManagementService.Models;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using Microsoft.Extensions.DependencyInjection;

namespace GALREVAN.NodeMng.Business
{
    public interface IFlatNodeService
    {
        Task<Pagination<NodeFullResponseModel>> GetAllAsync(Guid applicationId, FlatNodeQueryModel queryModel);
        Task<Pagination<NodeFullResponseModel>> GetAllAsync(IEnumerable<Guid> applicationIds, FlatNodeQueryModel queryModel);
        Task<int> CountAllAsync(IEnumerable<Guid> applicationIds, FlatNodeQueryModel queryModel);
        Task<int> CountAllAsync(Guid applicationId, FlatNodeQueryModel queryModel);
        /// <summary>
        /// The result is nullable, so callers must handle a null for an unmatched node.
        /// </summary>
        Task<NodeFullResponseModel?> FindAsync(Guid applicationId, Guid nodeId);

        /// <summary>
        /// Takes NodeEntity input but returns a response model, so the conversion between the two
        /// sits behind this contract.
        /// </summary>
        Task<NodeFullResponseModel> SaveAsync(Guid applicationId, NodeEntity nodeEntity, RequestUser actor);
        Task<IEnumerable<NodeFullResponseModel>> SaveAsync(Guid applicationId, IEnumerable<NodeEntity> nodeEntities, RequestUser actor);
        Task<IEnumerable<NodeFullResponseModel>> ListAllAsync(Guid applicationId, FlatNodeQueryModel queryModel);
        Task<IEnumerable<NodeFullResponseModel>> ListByIdsAsync(Guid applicationId, IEnumerable<Guid> nodeIds, bool ignoreCache);
        Task<IEnumerable<NodeFullResponseModel>> ListByIdsAsync(Guid applicationId, IEnumerable<Guid> nodeIds);
        Task<NodeFullResponseModel> DeleteAsync(Guid applicationId, Guid nodeId, RequestUser actor);
        /// <summary>
        /// The repository declares only a single-node DeleteAsync, so this batch form has no direct
        /// counterpart there.
        /// </summary>
        Task<IEnumerable<NodeFullResponseModel>> DeleteAsync(Guid applicationId, IEnumerable<Guid> nodeIds, RequestUser actor);
    }
}
