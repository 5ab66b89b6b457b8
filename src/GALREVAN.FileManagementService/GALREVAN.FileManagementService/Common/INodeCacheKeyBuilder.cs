/*
 * Builds one cache key per application and node, such as node:{applicationId}:{nodeId}, so equal
 * node ids in different applications do not collide.
 */
namespace GALREVAN.FileManagementService.Common;

public interface INodeCacheKeyBuilder
{
    string Build(Guid applicationId, Guid nodeId);
}

public class NodeCacheKeyBuilder : INodeCacheKeyBuilder
{
    public string Build(Guid applicationId, Guid nodeId) => $"node:{applicationId}:{nodeId}";
}
