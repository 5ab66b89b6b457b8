/*
 * Hooks that run before and after a node is saved or deleted. Each hook exposes an Order value.
 * The save hooks also receive the node currently stored, which is null when there is none.
 */
using GALREVAN.FileManagementService.Entities;
using GALREVAN.Framework.Business;

namespace GALREVAN.FileManagementService.Business.Nodes.Interceptors;

public interface INodeBeforeSavedInterceptor
{
    int Order { get; }
    Task Intercept(Guid applicationId, NodeEntity? currentNode, NodeEntity node, RequestUser actor);
}

public interface INodeAfterSavedInterceptor
{
    int Order { get; }
    Task Intercept(Guid applicationId, NodeEntity? currentNode, NodeEntity node, RequestUser actor);
}

public interface INodeBeforeDeletedInterceptor
{
    int Order { get; }
    Task Intercept(Guid applicationId, NodeEntity node, RequestUser actor);
}

public interface INodeAfterDeletedInterceptor
{
    int Order { get; }
    Task Intercept(Guid applicationId, NodeEntity node, RequestUser actor);
}
