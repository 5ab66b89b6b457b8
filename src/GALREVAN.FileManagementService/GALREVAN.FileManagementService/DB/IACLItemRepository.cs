/*
 * Empty contract for the ACL item repository.
 */
namespace GALREVAN.FileManagementService.DB;

public interface IACLItemRepository
{
}
