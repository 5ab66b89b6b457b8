/*
 * Empty metadata factory contract, together with its empty implementation MetadataFactory.
 */
namespace GALREVAN.FileManagementService.Business.ModelFactories.Metadata;

public interface IMetadataFactory
{
}

public class MetadataFactory : IMetadataFactory
{
}
