/*
 * Mapster helpers that map single objects, sequences and pages. A null single source gives null. A
 * mapped page keeps its total, page number and size, and only its content is mapped.
 */
using Mapster;

namespace GALREVAN.Framework.Common;

public static class AutoMapExtensions
{
    public static TDestination? AutoMap<TSource, TDestination>(this TSource? source) where TSource : class where TDestination : class
    {
        return source?.Adapt<TDestination>();
    }

    public static IEnumerable<TDestination> AutoMap<TSource, TDestination>(this IEnumerable<TSource> source)
    {
        return source.Adapt<List<TDestination>>();
    }

    public static Pagination<TDestination> AutoMap<TSource, TDestination>(this Pagination<TSource> source)
    {
        return new Pagination<TDestination>(source.Content.AutoMap<TSource, TDestination>(), source.TotalRecords, source.CurrentPage, source.PageSize);
    }
}
