/*
 * Empty file repository, registered as the scoped IFileRepository.
 */
namespace GALREVAN.FileManagementService.Business.RelatedFiles;

public class FileRepository : IFileRepository
{
}
