/*
 * Stored node fields shared by NodeEntity and the response model. Each property maps to a
 * NodeEntities column of the same name, with MetadataObj stored as JSON text, and
 * NodeBaseRepository.SaveAsync sets the audit fields.
 */
using GALREVAN.Framework.Entities;
using GALREVAN.Framework.Entities.Metadata;

namespace GALREVAN.FileManagementService.Entities;

public class NodeBase : BaseIdEntity
{
    public Guid? ParentId { get; set; }
    public string? Name { get; set; }
    public int SortOrder { get; set; }
    public string? CompletePath { get; set; }
    public string? RelatedObjectIds { get; set; }
    public List<MetaField>? MetadataObj { get; set; }
    public Guid? CreatedByUserId { get; set; }
    public DateTime? CreatedOnDate { get; set; }
    public Guid? LastModifiedByUserId { get; set; }
    public DateTime? LastModifiedOnDate { get; set; }
}
