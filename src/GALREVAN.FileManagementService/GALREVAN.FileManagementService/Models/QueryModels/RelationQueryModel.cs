/*
 * Empty relation query model, passed to BuildRelationQueryExpression.
 */
namespace GALREVAN.FileManagementService.Models.QueryModels;

public class RelationQueryModel
{
}
