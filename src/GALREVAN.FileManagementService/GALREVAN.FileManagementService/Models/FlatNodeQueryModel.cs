/*
 * Node query filters that add a parent id and a complete path.
 */
namespace GALREVAN.FileManagementService.Models;

public class FlatNodeQueryModel : NodeQueryModel
{
    public Guid? ParentId { get; set; }
    public string? CompletePath { get; set; }
}
