/*
 * Empty metadata repository, registered as scoped.
 */
namespace GALREVAN.FileManagementService.DB.Repositories;

public class MetadataRepository : IMetadataRepository
{
}
