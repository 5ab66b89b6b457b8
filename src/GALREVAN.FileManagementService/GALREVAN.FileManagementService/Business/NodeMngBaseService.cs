/*
 * Base class for node services. It checks required metadata before nodes are used and leaves
 * filling in node information to derived classes.
 */
using GALREVAN.FileManagementService.Business.Permissions;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.Framework.Business;

namespace GALREVAN.FileManagementService.Business;

public abstract class NodeMngBaseService
{
    protected NodeMngBaseService(FileSettings fileSettings, INodeRepository nodeRepository, IFileRepository fileRepository, IPermissionValidatorResolver permissionValidatorResolver)
    {
    }

    protected void ValidateMetadataOfNodes(IEnumerable<NodeEntity> nodes)
    {
        // Finds the first field, across all nodes, that disallows nulls and has a null or empty
        // FieldValues; a node with null MetadataObj adds no fields. The field's name becomes the
        // exception's parameter name.
        var missing = nodes.SelectMany(x => x.MetadataObj ?? []).FirstOrDefault(x => !x.AllowNulls && string.IsNullOrEmpty(x.FieldValues));
        if (missing is not null)
            throw new ArgumentException("MetadataFieldRequired", missing.FieldName);
    }

    protected abstract Task FillNodeInfo(Guid applicationId, NodeEntity node, RequestUser actor);
}
