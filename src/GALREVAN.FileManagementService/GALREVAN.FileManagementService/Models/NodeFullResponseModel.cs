/*
 * Response model with exactly the fields of NodeBase.
 */
using GALREVAN.FileManagementService.Entities;

namespace GALREVAN.FileManagementService.Models;

public class NodeFullResponseModel : NodeBase
{
}
