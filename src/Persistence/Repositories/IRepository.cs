/*
 * Generic data-access contract over entity type T. All and Where return IQueryable, so callers can
 * add filters or paging before the query runs. The async members run a lookup or apply an add,
 * update or delete directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace MidgarDL.Api.Persistence.Repositories
{
    public interface IRepository<T> where T : class
    {
        IQueryable<T> All();
        Task<IReadOnlyList<T>> AllAsync();
        IQueryable<T> Where(Expression<Func<T, bool>> predicate);
        Task<T> FirstOrDefaultAsync(Expression<Func<T, bool>> predicate);
        Task<bool> AnyAsync(Expression<Func<T, bool>> predicate);
        Task<T> AddAsync(T entity);
        Task AddRangeAsync(List<T> entities);
        Task UpdateAsync(T entity);
        Task DeleteAsync(T entity);
    }
}
