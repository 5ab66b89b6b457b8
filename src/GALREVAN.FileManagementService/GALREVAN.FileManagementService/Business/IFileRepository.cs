/*
 * Empty contract for the file repository, implemented by FileRepository.
 */
namespace GALREVAN.FileManagementService.Business;

public interface IFileRepository
{
}
