/*
 * Describes one named metadata field, its value text, and whether leaving it empty is allowed.
 */
namespace GALREVAN.Framework.Entities.Metadata;

public class MetaField
{
    public string? FieldName { get; set; }
    public string? FieldValues { get; set; }
    public bool AllowNulls { get; set; }
}
