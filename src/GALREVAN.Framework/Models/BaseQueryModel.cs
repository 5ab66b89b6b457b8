/*
 * Paging and sorting inputs, all nullable so that unset means not given.
 */
namespace GALREVAN.Framework.Models;

public class BaseQueryModel
{
    public int? CurrentPage { get; set; }
    public int? PageSize { get; set; }
    public string? Sort { get; set; }
}
