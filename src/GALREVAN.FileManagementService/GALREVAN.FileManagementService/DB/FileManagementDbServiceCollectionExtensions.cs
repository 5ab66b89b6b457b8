/*
 * Registers the database pieces. FileMngDataContext is shared as a singleton, and the metadata and
 * ACL item repositories are scoped. The connection string resolver is built here, once, from the
 * configuration passed in, rather than by the container.
 */
using GALREVAN.FileManagementService.DB.Repositories;
using GALREVAN.Framework.DB;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace GALREVAN.FileManagementService.DB;

public static class FileManagementDbServiceCollectionExtensions
{
    public static IServiceCollection RegisterFileManagementDbComponents(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddSingleton<FileMngDataContext>();
        services.AddSingleton<IDbConnectionStringResolver>(new DbConnectionStringResolver(configuration));
        services.AddScoped<IMetadataRepository, MetadataRepository>();
        services.AddScoped<IACLItemRepository, ACLItemRepository>();
        return services;
    }
}
