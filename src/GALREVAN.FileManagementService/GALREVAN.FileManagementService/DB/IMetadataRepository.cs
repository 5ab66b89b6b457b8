/*
 * Empty contract for the metadata repository.
 */
namespace GALREVAN.FileManagementService.DB;

public interface IMetadataRepository
{
}
