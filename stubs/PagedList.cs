// Stand-in for PagedList, which is not served: one page of a sequence, with what the views page by.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PagedList
{
    public interface IPagedList<out T> : IEnumerable<T>
    {
        int PageNumber { get; }
        int PageCount { get; }
    }

    // an IQueryable stays one, so that a database counts and pages it
    public class PagedList<T>(IEnumerable<T> superset, int pageNumber, int pageSize)
        : List<T>(superset.AsQueryable().Skip((pageNumber - 1) * pageSize).Take(pageSize)), IPagedList<T>
    {
        public int PageNumber { get; } = pageNumber;
        public int PageCount { get; } = (int)Math.Ceiling(superset.AsQueryable().Count() / (double)pageSize);
    }

    public static class PagedListExtensions
    {
        public static IPagedList<T> ToPagedList<T>(this IEnumerable<T> superset, int pageNumber, int pageSize) =>
            new PagedList<T>(superset, pageNumber, pageSize);
    }
}
