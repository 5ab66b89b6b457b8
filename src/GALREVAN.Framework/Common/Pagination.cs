/*
 * An immutable page of results: one page's content, the total record count across all pages, the
 * page number and the page size.
 */
namespace GALREVAN.Framework.Common;

public class Pagination<T>
{
    public Pagination(IEnumerable<T> content, int totalRecords, int currentPage, int pageSize)
    {
        Content = content;
        TotalRecords = totalRecords;
        CurrentPage = currentPage;
        PageSize = pageSize;
    }

    public IEnumerable<T> Content { get; }
    public int TotalRecords { get; }
    public int CurrentPage { get; }
    public int PageSize { get; }
}
