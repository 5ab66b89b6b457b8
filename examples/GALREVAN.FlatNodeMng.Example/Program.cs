// A back-end host's part, and no more: configuration, registration, one call of each job of IFlatNodeService.
using GALREVAN.FileManagementService.Entities;
using GALREVAN.FileManagementService.Models;
using GALREVAN.Framework.Business;
using GALREVAN.NodeMng.Business;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

var dbPath = Path.Combine(AppContext.BaseDirectory, "nodes.db");
// Removes the database file left by an earlier run so the counts start from an empty table;
// File.Delete does nothing when the file is absent.
File.Delete(dbPath);
// DbConnectionStringResolver returns this "Default" string for every application id, so all calls
// below use this one SQLite file.
var configuration = new ConfigurationBuilder()
    .AddInMemoryCollection(new Dictionary<string, string?> { ["ConnectionStrings:Default"] = $"Data Source={dbPath}" })
    .Build();
using var provider = new ServiceCollection().RegisterFlatNodeMngComponents(configuration).BuildServiceProvider();
// Scoped registrations are resolved from this scope rather than from the root provider.
using var scope = provider.CreateScope();
var service = scope.ServiceProvider.GetRequiredService<IFlatNodeService>();

// A fresh application id for each run, passed to every call below.
var applicationId = Guid.NewGuid();
var actor = new RequestUser { UserId = Guid.NewGuid() };
// The null-conditional access prints a null entry, such as a missed Find, with blank fields.
void Print(string job, IEnumerable<NodeFullResponseModel?> nodes)
{
    Console.WriteLine(job);
    foreach (var node in nodes)
        Console.WriteLine($"  {node?.Name} (sort {node?.SortOrder}, path {node?.CompletePath}, id {node?.Id})");
}

// The returned Id becomes the ParentId of the children saved next.
var root = await service.SaveAsync(applicationId, new NodeEntity { Name = "Documents", SortOrder = 1, CompletePath = "/Documents" }, actor);
Print("Saved one:", [root]);
// ToList fixes the returned order, since children[0] and children[2] below refer to positions in
// this list.
var children = (await service.SaveAsync(applicationId, new[]
{
    new NodeEntity { Name = "Invoices", ParentId = root.Id, SortOrder = 2, CompletePath = "/Documents/Invoices" },
    new NodeEntity { Name = "Contracts", ParentId = root.Id, SortOrder = 1, CompletePath = "/Documents/Contracts" },
    new NodeEntity { Name = "Reports", ParentId = root.Id, SortOrder = 3, CompletePath = "/Documents/Reports" },
}, actor)).ToList();
Print("Saved many:", children);
Print("Found:", [await service.FindAsync(applicationId, children[0].Id)]);
Print("Listed by ids:", await service.ListByIdsAsync(applicationId, children.Select(x => x.Id)));
Print("Listed all under Documents:", await service.ListAllAsync(applicationId, new FlatNodeQueryModel { ParentId = root.Id }));
// Asks for the first page of two nodes; both paging properties are nullable in BaseQueryModel.
var page = await service.GetAllAsync(applicationId, new FlatNodeQueryModel { CurrentPage = 1, PageSize = 2 });
Print($"Page {page.CurrentPage} of size {page.PageSize}, {page.TotalRecords} records:", page.Content);
// An empty query model sets no filters.
Console.WriteLine($"Counted: {await service.CountAllAsync(applicationId, new FlatNodeQueryModel())}");
// Deletes the third returned child on its own.
Print("Deleted one:", [await service.DeleteAsync(applicationId, children[2].Id, actor)]);
// Deletes the first two children in one call; the final count follows.
Print("Deleted many:", await service.DeleteAsync(applicationId, children.Take(2).Select(x => x.Id), actor));
Console.WriteLine($"Counted: {await service.CountAllAsync(applicationId, new FlatNodeQueryModel())}");
