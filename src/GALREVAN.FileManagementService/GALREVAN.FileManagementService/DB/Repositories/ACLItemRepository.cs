/*
 * Empty ACL item repository, registered as scoped.
 */
namespace GALREVAN.FileManagementService.DB.Repositories;

public class ACLItemRepository : IACLItemRepository
{
}
