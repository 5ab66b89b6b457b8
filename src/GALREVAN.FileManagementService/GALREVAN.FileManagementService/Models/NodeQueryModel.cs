/*
 * Filters read by NodeBaseRepository.BuildQueryExpression: a relation query, role and user lists,
 * and switches that add manage-only and editable-only conditions when true.
 */
using GALREVAN.FileManagementService.Models.QueryModels;
using GALREVAN.Framework.Models;

namespace GALREVAN.FileManagementService.Models;

public class NodeQueryModel : BaseQueryModel
{
    public RelationQueryModel? RelationQuery { get; set; }
    public IEnumerable<string>? Roles { get; set; }
    public IEnumerable<string>? Users { get; set; }
    public bool IncludeEmptyACL { get; set; }
    public bool ManageOnly { get; set; }
    public bool EditableOnly { get; set; }
}
