/*
 * Empty node repository contract, together with its empty implementation NodeRepository.
 */
namespace GALREVAN.FileManagementService.Business;

public interface INodeRepository
{
}

public class NodeRepository : INodeRepository
{
}
