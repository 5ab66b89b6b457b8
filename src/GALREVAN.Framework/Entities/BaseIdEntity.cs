/*
 * Base entity pairing a record's own Guid with its owning application's Guid.
 */
namespace GALREVAN.Framework.Entities;

public class BaseIdEntity
{
    public Guid Id { get; set; }
    public Guid ApplicationId { get; set; }
}
