/*
 * Shares one context and its DbSet for T through query and write helpers. Query methods either
 * hand back an unexecuted IQueryable or run at once. Each write saves immediately, which also
 * commits any other changes the same context is tracking.
 */
using MidgarDL.Api.Models;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace MidgarDL.Api.Persistence.Repositories
{
    /// <summary>
    /// Generic repository for basic CRUD operations.
    /// </summary>
    /// <typeparam name="T">The entity type</typeparam>
    public class Repository<T> : IRepository<T> where T : class
    {
        private readonly ApplicationDbContext _dbContext;
        private readonly DbSet<T> _dbSet;

        public Repository(ApplicationDbContext context)
        {
            _dbContext = context;
            _dbSet = _dbContext.Set<T>();
        }

        /// <inheritdoc/>
        public IQueryable<T> All()
        {
            // Deferred: there is no database call until the caller enumerates or runs the query.
            return _dbSet.AsQueryable();
        }

        /// <inheritdoc/>
        public async Task<IReadOnlyList<T>> AllAsync()
        {
            // Reads the whole table; an empty table gives an empty list.
            return await _dbSet.ToListAsync();
        }

        /// <inheritdoc/>
        public IQueryable<T> Where(Expression<Func<T, bool>> predicate)
        {
            return _dbSet.Where(predicate);
        }

        /// <inheritdoc/>
        public async Task<T?> FirstOrDefaultAsync(Expression<Func<T, bool>> predicate)
        {
            // Null when no row matches.
            return await _dbSet.FirstOrDefaultAsync(predicate);
        }

        /// <inheritdoc/>
        public async Task<bool> AnyAsync(Expression<Func<T, bool>> predicate)
        {
            return await _dbSet.AnyAsync(predicate);
        }

        /// <inheritdoc/>
        public async Task<T> AddAsync(T entity)
        {
            var res = await _dbSet.AddAsync(entity);
            await _dbContext.SaveChangesAsync();
            // After the save, store-generated values such as keys are set on this tracked
            // instance.
            return res.Entity;
        }

        /// <inheritdoc/>
        public async Task AddRangeAsync(List<T> entities)
        {
            await _dbSet.AddRangeAsync(entities);
            await _dbContext.SaveChangesAsync();
        }

        /// <inheritdoc/>
        public async Task UpdateAsync(T entity)
        {
            // Update marks every property modified and attaches the entity first if it is
            // untracked.
            _dbSet.Update(entity);
            await _dbContext.SaveChangesAsync();
        }

        /// <inheritdoc/>
        public async Task DeleteAsync(T entity)
        {
            _dbSet.Remove(entity);
            await _dbContext.SaveChangesAsync();
        }
    }
}
