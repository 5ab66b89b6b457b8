/*
 * Resolves a connection string for each application. The implementation ignores the id and returns
 * the "Default" connection string from configuration, so every application shares one database.
 */
using Microsoft.Extensions.Configuration;

namespace GALREVAN.Framework.DB;

public interface IDbConnectionStringResolver
{
    string Resolve(Guid applicationId);
}

public class DbConnectionStringResolver : IDbConnectionStringResolver
{
    private readonly IConfiguration _configuration;

    public DbConnectionStringResolver(IConfiguration configuration)
    {
        _configuration = configuration;
    }

    public string Resolve(Guid applicationId)
    {
        return _configuration.GetConnectionString("Default")!;
    }
}
