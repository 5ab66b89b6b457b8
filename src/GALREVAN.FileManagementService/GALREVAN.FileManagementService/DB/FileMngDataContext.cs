/*
 * Creates open SQLite connections and makes sure the node table exists on each one. A static
 * constructor registers Dapper type handlers once per process, so Guid columns stored as TEXT and
 * metadata lists stored as JSON text map to and from entity properties.
 */
using System.Data;
using System.Text.Json;
using Dapper;
using GALREVAN.Framework.Entities.Metadata;
using Microsoft.Data.Sqlite;

namespace GALREVAN.FileManagementService.DB;

public class FileMngDataContext
{
    /// <summary>
    /// The composite key (ApplicationId, Id) is what the INSERT OR REPLACE in NodeBaseRepository
    /// matches on when it replaces a row.
    /// </summary>
    private const string CreateNodeEntitiesSql = @"CREATE TABLE IF NOT EXISTS [NodeEntities] (
[Id] TEXT NOT NULL,
[ApplicationId] TEXT NOT NULL,
[ParentId] TEXT NULL,
[Name] TEXT NULL,
[SortOrder] INTEGER NOT NULL,
[CompletePath] TEXT NULL,
[RelatedObjectIds] TEXT NULL,
[MetadataObj] TEXT NULL,
[CreatedByUserId] TEXT NULL,
[CreatedOnDate] TEXT NULL,
[LastModifiedByUserId] TEXT NULL,
[LastModifiedOnDate] TEXT NULL,
PRIMARY KEY ([ApplicationId], [Id]))";

    static FileMngDataContext()
    {
        SqlMapper.AddTypeHandler(new GuidHandler());
        SqlMapper.AddTypeHandler(new MetaFieldListHandler());
    }

    /// <summary>
    /// The connection is returned already open; the caller owns it and must dispose it.
    /// </summary>
    public IDbConnection CreateConnection(string connectionString)
    {
        var connection = new SqliteConnection(connectionString);
        connection.Open();
        connection.Execute(CreateNodeEntitiesSql);
        return connection;
    }

    private class GuidHandler : SqlMapper.TypeHandler<Guid>
    {
        public override void SetValue(IDbDataParameter parameter, Guid value) => parameter.Value = value;

        /// <summary>
        /// Expects the column to hold text; any other stored type fails the cast.
        /// </summary>
        public override Guid Parse(object value) => Guid.Parse((string)value);
    }

    private class MetaFieldListHandler : SqlMapper.TypeHandler<List<MetaField>>
    {
        public override void SetValue(IDbDataParameter parameter, List<MetaField>? value) => parameter.Value = JsonSerializer.Serialize(value);

        public override List<MetaField>? Parse(object value) => JsonSerializer.Deserialize<List<MetaField>>((string)value);
    }
}
