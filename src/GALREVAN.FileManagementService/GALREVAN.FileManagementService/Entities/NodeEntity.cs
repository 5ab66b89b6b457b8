/*
 * A node plus a RelatedObjects list that FillRelationInfo flattens into RelatedObjectIds.
 */
namespace GALREVAN.FileManagementService.Entities;

public class NodeEntity : NodeBase
{
    public List<string>? RelatedObjects { get; set; }

    public void FillRelationInfo()
    {
        // A null list leaves RelatedObjectIds unchanged; [a, b, a] gives "a,b".
        if (RelatedObjects is not null)
            RelatedObjectIds = string.Join(",", RelatedObjects.Distinct());
    }
}
