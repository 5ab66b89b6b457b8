/*
 * Registers the business pieces of file management. The memory cache, CacheService, the node cache
 * key builder and FileSettings are singletons, so cached nodes outlive any one scope. The node and
 * file repositories, the permission validator resolver and the metadata factory are scoped.
 */
using GALREVAN.FileManagementService.Business.ModelFactories.Metadata;
using GALREVAN.FileManagementService.Business.Permissions;
using GALREVAN.FileManagementService.Business.RelatedFiles;
using GALREVAN.FileManagementService.Common;
using GALREVAN.Framework.Cache;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace GALREVAN.FileManagementService.Business;

public static class FileManagementServiceCollectionExtensions
{
    public static IServiceCollection RegisterFileManagementComponents(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddMemoryCache();
        services.AddSingleton<ICacheService, CacheService>();
        services.AddSingleton<INodeCacheKeyBuilder, NodeCacheKeyBuilder>();
        services.AddSingleton<FileSettings>();
        services.AddScoped<INodeRepository, NodeRepository>();
        services.AddScoped<IFileRepository, FileRepository>();
        services.AddScoped<IPermissionValidatorResolver, PermissionValidatorResolver>();
        services.AddScoped<IMetadataFactory, MetadataFactory>();
        return services;
    }
}
