/*
 * Integration tests for the flat node service, each run against its own SQLite file in the temp
 * folder. CreateService builds a fresh container that holds the node components, plus any extra
 * registrations a test supplies. It then resolves the service from a scope, and Dispose releases
 * the container and deletes the file. The tests cover saving and updating, metadata checks, the
 * order in which interceptors run, filtering, sorting, paging, counts across applications, cached
 * and uncached reads, and deletion.
 */
using GALREVAN.FileManagementService.Business.Nodes.Interceptors;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.FileManagementService.Models;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.NodeMng.Business;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace GALREVAN.FlatNodeMng.Business.Tests;

public class FlatNodeServiceTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own database file and
    /// application id.
    /// </summary>
    private readonly string _dbPath = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.db");
    private readonly Guid _applicationId = Guid.NewGuid();
    /// <summary>
    /// Every save in these tests is made by this user, and tests compare CreatedByUserId against
    /// it.
    /// </summary>
    private readonly RequestUser _actor = new() { UserId = Guid.NewGuid() };
    /// <summary>
    /// Shared with the Recorder interceptors, so a test can read back the order in which they ran.
    /// </summary>
    private readonly List<string> _log = new();
    /// <summary>
    /// Null until CreateService runs, which is why Dispose checks it.
    /// </summary>
    private ServiceProvider? _provider;

    /// <summary>
    /// Pooling is off so that no pooled connection keeps the file open after disposal, which would
    /// stop File.Delete.
    /// </summary>
    private string ConnectionString => $"Data Source={_dbPath};Pooling=False";

    /// <summary>
    /// The optional callback lets a test add registrations, such as interceptors, next to the node
    /// components.
    /// </summary>
    private IFlatNodeService CreateService(Action<IServiceCollection>? register = null)
    {
        // Supplies the database connection string to the registration through configuration held
        // in memory.
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ConnectionStrings:Default"] = ConnectionString })
            .Build();
        var services = new ServiceCollection();
        // Runs before the node components are added, so the test's registrations sit in the same
        // collection.
        register?.Invoke(services);
        _provider = services.RegisterFlatNodeMngComponents(configuration).BuildServiceProvider();
        // Resolves the service from a child scope so that scoped dependencies can be built.
        return _provider.CreateScope().ServiceProvider.GetRequiredService<IFlatNodeService>();
    }

    /// <summary>
    /// Turns the result into a list so tests can index into it or call Single.
    /// </summary>
    private async Task<List<NodeFullResponseModel>> SaveAsync(IFlatNodeService service, Guid applicationId, params NodeEntity[] nodes)
    {
        return (await service.SaveAsync(applicationId, nodes, _actor)).ToList();
    }

    public void Dispose()
    {
        // The provider is disposed first so its connections close before the file is deleted, and
        // File.Delete does not throw if the file is missing.
        _provider?.Dispose();
        File.Delete(_dbPath);
    }

    [Fact]
    public async Task Save_StoresFields_AndUpdatesAnExistingNodeKeepingItsCreation()
    {
        var service = CreateService();
        var parentId = Guid.NewGuid();
        // RelatedObjects repeats "x"; the stored RelatedObjectIds comes back as "x,y", joined by
        // commas with the duplicate dropped.
        var saved = await service.SaveAsync(_applicationId, new NodeEntity
        {
            Name = "a", ParentId = parentId, SortOrder = 3, CompletePath = "/p/a",
            RelatedObjects = ["x", "y", "x"],
            MetadataObj = [new MetaField { FieldName = "Title", FieldValues = "T" }],
        }, _actor);

        Assert.Equal("a", (await service.FindAsync(_applicationId, saved.Id))?.Name);
        // An unknown id gives null rather than an exception.
        Assert.Null(await service.FindAsync(_applicationId, Guid.NewGuid()));
        var stored = (await service.ListByIdsAsync(_applicationId, [saved.Id], true)).Single();
        Assert.Equal((_applicationId, parentId, 3, "/p/a"), (stored.ApplicationId, stored.ParentId, stored.SortOrder, stored.CompletePath));
        Assert.Equal(_actor.UserId, stored.CreatedByUserId);
        Assert.Equal("x,y", stored.RelatedObjectIds);
        Assert.Equal(("Title", "T"), (stored.MetadataObj!.Single().FieldName, stored.MetadataObj!.Single().FieldValues));

        var editor = new RequestUser { UserId = Guid.NewGuid() };
        // Saving with an existing Id updates that node. The creator and creation date stay as they
        // were, LastModifiedByUserId becomes the editor, and the count stays at 1.
        await service.SaveAsync(_applicationId, new NodeEntity { Id = saved.Id, Name = "b" }, editor);

        var updated = (await service.ListByIdsAsync(_applicationId, [saved.Id], true)).Single();
        Assert.Equal("b", updated.Name);
        Assert.Equal(stored.CreatedOnDate, updated.CreatedOnDate);
        Assert.Equal((_actor.UserId, editor.UserId), (updated.CreatedByUserId, updated.LastModifiedByUserId));
        Assert.Equal(1, await service.CountAllAsync(_applicationId, new FlatNodeQueryModel()));
    }

    [Fact]
    public async Task Save_RequiredMetadataWithoutValue_ThrowsAndStoresNothing()
    {
        var service = CreateService();
        // A field with AllowNulls false and no FieldValues throws, with ParamName set to the field
        // name, and nothing is stored.
        var error = await Assert.ThrowsAsync<ArgumentException>(() => service.SaveAsync(_applicationId,
            new NodeEntity { MetadataObj = [new MetaField { FieldName = "Title" }] }, _actor));
        Assert.Equal("Title", error.ParamName);
        Assert.Equal(0, await service.CountAllAsync(_applicationId, new FlatNodeQueryModel()));

        // The same empty value is accepted once AllowNulls is true.
        await service.SaveAsync(_applicationId, new NodeEntity { MetadataObj = [new MetaField { FieldName = "Note", AllowNulls = true }] }, _actor);
        Assert.Equal(1, await service.CountAllAsync(_applicationId, new FlatNodeQueryModel()));
    }

    [Fact]
    public async Task Interceptors_RunInOrderAroundSaveAndDelete()
    {
        var service = CreateService(services =>
        {
            // Order 2 is registered before order 1, yet the log shows 1 first, so interceptors run
            // by their Order value rather than by registration. Each instance is registered under
            // all four interfaces.
            foreach (var recorder in new[] { new Recorder(_log, 2), new Recorder(_log, 1) })
            {
                services.AddSingleton<INodeBeforeSavedInterceptor>(recorder);
                services.AddSingleton<INodeAfterSavedInterceptor>(recorder);
                services.AddSingleton<INodeBeforeDeletedInterceptor>(recorder);
                services.AddSingleton<INodeAfterDeletedInterceptor>(recorder);
            }
        });

        var node = await service.SaveAsync(_applicationId, new NodeEntity { Name = "a" }, _actor);
        await service.DeleteAsync(_applicationId, node.Id, _actor);

        // "stored" is False before the save and True after, so before-save interceptors see the
        // node before CreatedOnDate is set.
        Assert.Equal(new[]
        {
            "before save 1 (stored: False)", "before save 2 (stored: False)", "after save 1 (stored: True)", "after save 2 (stored: True)",
            "before delete 1", "before delete 2", "after delete 1", "after delete 2",
        }, _log);
    }

    [Fact]
    public async Task ListAll_FiltersByParentRootsAndCompletePath_AndSorts()
    {
        var service = CreateService();
        var root = (await SaveAsync(service, _applicationId, new NodeEntity { Name = "root", SortOrder = 1, CompletePath = "/root" })).Single();
        await SaveAsync(service, _applicationId,
            new NodeEntity { Name = "b", ParentId = root.Id, SortOrder = 2, CompletePath = "/root/b" },
            new NodeEntity { Name = "a", ParentId = root.Id, SortOrder = 1, CompletePath = "/root/a" },
            new NodeEntity { Name = "other", SortOrder = 5, CompletePath = "/other" });

        async Task<IEnumerable<string?>> Names(FlatNodeQueryModel query) => (await service.ListAllAsync(_applicationId, query)).Select(x => x.Name);

        // The children come back by SortOrder: a (1) before b (2).
        Assert.Equal(["a", "b"], await Names(new FlatNodeQueryModel { ParentId = root.Id }));
        // Guid.Empty selects nodes with no parent: root (1) and other (5), in SortOrder.
        Assert.Equal(["root", "other"], await Names(new FlatNodeQueryModel { ParentId = Guid.Empty }));
        // Sort "Name" switches to alphabetical order, so other comes before root.
        Assert.Equal(["other", "root"], await Names(new FlatNodeQueryModel { ParentId = Guid.Empty, Sort = "Name" }));
        // CompletePath matches as a substring: "/root/a" and "/root/b" contain "oot/", but "/root"
        // has no trailing slash and "/other" does not match.
        Assert.Equal(["a", "b"], await Names(new FlatNodeQueryModel { CompletePath = "oot/" }));

        // Adding 21 more children gives 23 results, above the page size of 20 that GetAllAsync
        // uses by default, so ListAllAsync does not page.
        await SaveAsync(service, _applicationId, Enumerable.Range(0, 21).Select(i => new NodeEntity { ParentId = root.Id, SortOrder = 10 + i }).ToArray());
        Assert.Equal(23, (await Names(new FlatNodeQueryModel { ParentId = root.Id })).Count());
    }

    [Fact]
    public async Task GetAll_PagesInOrder_OverOneApplicationOrSeveral()
    {
        var service = CreateService();
        var otherApplicationId = Guid.NewGuid();
        // SortOrder = 6 - i gives n1 5 and n5 1, so ascending order lists n5 down to n1.
        await SaveAsync(service, _applicationId, Enumerable.Range(1, 5).Select(i => new NodeEntity { Name = $"n{i}", SortOrder = 6 - i }).ToArray());
        await SaveAsync(service, otherApplicationId, new NodeEntity { Name = "m" });

        // Page 2 of size 2 skips n5 and n4 and returns n3 and n2, while TotalRecords still counts
        // all 5.
        var page = await service.GetAllAsync(_applicationId, new FlatNodeQueryModel { CurrentPage = 2, PageSize = 2 });
        Assert.Equal(["n3", "n2"], page.Content.Select(x => x.Name));
        Assert.Equal((5, 2, 2), (page.TotalRecords, page.CurrentPage, page.PageSize));

        var all = await service.GetAllAsync([_applicationId, otherApplicationId], new FlatNodeQueryModel());
        // m has no SortOrder set and still comes before n5 (SortOrder 1), across both
        // applications.
        Assert.Equal(["m", "n5", "n4", "n3", "n2", "n1"], all.Content.Select(x => x.Name));
        // With no paging values given, the result reports page 1 with a size of 20.
        Assert.Equal((6, 1, 20), (all.TotalRecords, all.CurrentPage, all.PageSize));

        // Every node is a root, but none has a CompletePath containing "x", so the two filters
        // together match nothing.
        var filtered = await service.GetAllAsync([_applicationId, otherApplicationId], new FlatNodeQueryModel { ParentId = Guid.Empty, CompletePath = "x" });
        Assert.Equal(0, filtered.TotalRecords);
        Assert.Empty(filtered.Content);
    }

    [Fact]
    public async Task CountAll_CountsOnlyTheGivenApplications()
    {
        var service = CreateService();
        var otherApplicationId = Guid.NewGuid();
        await SaveAsync(service, _applicationId, new NodeEntity(), new NodeEntity());
        await SaveAsync(service, otherApplicationId, new NodeEntity());

        Assert.Equal(2, await service.CountAllAsync(_applicationId, new FlatNodeQueryModel()));
        Assert.Equal(3, await service.CountAllAsync([_applicationId, otherApplicationId], new FlatNodeQueryModel()));
        // A random parent id matches no node.
        Assert.Equal(0, await service.CountAllAsync(_applicationId, new FlatNodeQueryModel { ParentId = Guid.NewGuid() }));
    }

    [Fact]
    public async Task ListByIds_ReadsTheCache_OrTheTableWhenIgnoringIt()
    {
        var service = CreateService();
        var nodes = await SaveAsync(service, _applicationId, new NodeEntity { Name = "a" }, new NodeEntity { Name = "a" });
        using (var connection = new SqliteConnection(ConnectionString))
        {
            connection.Open();
            // The raw update goes round the service and changes every row in the NodeEntities
            // table, leaving any cache untouched.
            new SqliteCommand("UPDATE [NodeEntities] SET [Name] = 'changed'", connection).ExecuteNonQuery();
        }
        // The extra random id matches nothing and is skipped, so two results come back, not three.
        var ids = nodes.Select(x => x.Id).Append(Guid.NewGuid()).ToList();

        // The default read still returns the saved names, so those saves filled the cache.
        Assert.Equal(["a", "a"], (await service.ListByIdsAsync(_applicationId, ids)).Select(x => x.Name));
        // Passing true reads the table and shows the raw update.
        Assert.Equal(["changed", "changed"], (await service.ListByIdsAsync(_applicationId, ids, true)).Select(x => x.Name));
    }

    [Fact]
    public async Task Delete_RemovesOneOrMany_AndRefusesAnUnknownNode()
    {
        var service = CreateService();
        var nodes = await SaveAsync(service, _applicationId, new NodeEntity { Name = "a" }, new NodeEntity { Name = "b" }, new NodeEntity { Name = "c" });

        // Deleting returns the removed node, and it can no longer be found.
        Assert.Equal("a", (await service.DeleteAsync(_applicationId, nodes[0].Id, _actor)).Name);
        Assert.Null(await service.FindAsync(_applicationId, nodes[0].Id));
        // Deleting several ids returns the removed nodes in the order given.
        Assert.Equal(["b", "c"], (await service.DeleteAsync(_applicationId, [nodes[1].Id, nodes[2].Id], _actor)).Select(x => x.Name));
        Assert.Equal(0, await service.CountAllAsync(_applicationId, new FlatNodeQueryModel()));

        // A node that no longer exists cannot be deleted again; the call throws an
        // ArgumentException with message "NodeNotFound".
        var error = await Assert.ThrowsAsync<ArgumentException>(() => service.DeleteAsync(_applicationId, nodes[0].Id, _actor));
        Assert.Equal("NodeNotFound", error.Message);
    }

    /// <summary>
    /// Test interceptor that writes an entry to the shared log for each save and delete hook. It
    /// implements each hook explicitly so one instance can answer all four.
    /// </summary>
    private class Recorder(List<string> log, int order)
        : INodeBeforeSavedInterceptor, INodeAfterSavedInterceptor, INodeBeforeDeletedInterceptor, INodeAfterDeletedInterceptor
    {
        public int Order => order;

        /// <summary>
        /// CreatedOnDate being set shows whether the node had already been stored when the hook
        /// ran.
        /// </summary>
        Task INodeBeforeSavedInterceptor.Intercept(Guid applicationId, NodeEntity? currentNode, NodeEntity node, RequestUser actor) => Log($"before save {order} (stored: {node.CreatedOnDate is not null})");

        Task INodeAfterSavedInterceptor.Intercept(Guid applicationId, NodeEntity? currentNode, NodeEntity node, RequestUser actor) => Log($"after save {order} (stored: {node.CreatedOnDate is not null})");

        Task INodeBeforeDeletedInterceptor.Intercept(Guid applicationId, NodeEntity node, RequestUser actor) => Log($"before delete {order}");

        Task INodeAfterDeletedInterceptor.Intercept(Guid applicationId, NodeEntity node, RequestUser actor) => Log($"after delete {order}");

        /// <summary>
        /// Completes at once, so the log order follows the order in which the service calls the
        /// hooks.
        /// </summary>
        private Task Log(string entry)
        {
            log.Add(entry);
            return Task.CompletedTask;
        }
    }
}
