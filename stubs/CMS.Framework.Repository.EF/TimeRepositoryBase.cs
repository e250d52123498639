// Stand-in for the outside library CMS.Framework.Repository.EF (EF Core repository base), which no
// package registry serves. Only the members this unit calls; the work is done by EF Core.
using Microsoft.EntityFrameworkCore;

namespace CMS.Framework.Repository.EF;

/// <summary>
/// Repository of <typeparamref name="TEntity"/> over a <see cref="Microsoft.EntityFrameworkCore.DbContext"/>.
/// </summary>
public abstract class TimeRepositoryBase<TEntity>(DbContext dbContext) where TEntity : class
{
    /// <summary>The context the repository works on.</summary>
    public DbContext DbContext { get; } = dbContext;

    /// <summary>The entity with that primary key, or null.</summary>
    public virtual async Task<TEntity?> FindAsync(object primaryKey)
        => await DbContext.Set<TEntity>().FindAsync(primaryKey);

    /// <summary>Adds an entity and saves it.</summary>
    public virtual async Task<TEntity> AddAsync(TEntity entity)
    {
        await DbContext.Set<TEntity>().AddAsync(entity);
        await DbContext.SaveChangesAsync();
        return entity;
    }

    /// <summary>Updates entities and saves them.</summary>
    public virtual async Task UpdateRangeAsync(IEnumerable<TEntity> entities)
    {
        DbContext.Set<TEntity>().UpdateRange(entities);
        await DbContext.SaveChangesAsync();
    }
}
