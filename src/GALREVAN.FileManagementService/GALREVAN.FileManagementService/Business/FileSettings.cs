/*
 * Declares an empty settings class with no members or behaviour.
 */
namespace GALREVAN.FileManagementService.Business;

public class FileSettings
{
}
