/*
 * Registers the flat node repository and service as scoped services after the shared file
 * management and database registrations they depend on, giving one instance of each per dependency
 * injection scope.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using GALREVAN.FileManagementService.Business;
using GALREVAN.FileManagementService.Business.RelatedFiles;
using GALREVAN.FileManagementService.DB;
using GALREVAN.FileManagementService.DB.Repositories;
using System.Diagnostics.CodeAnalysis;

namespace GALREVAN.NodeMng.Business;
public static class ServiceCollectionExtensions
{
    [ExcludeFromCodeCoverage]
    public static IServiceCollection RegisterFlatNodeMngComponents(this IServiceCollection services, IConfiguration configuration)
    {
        services.RegisterFileManagementComponents(configuration);
        services.RegisterFileManagementDbComponents(configuration);

        services.AddScoped<IFlatNodeRepository, FlatNodeRepository>();
        services.AddScoped<IFlatNodeService, FlatNodeService>();
        return services;
    }
}
