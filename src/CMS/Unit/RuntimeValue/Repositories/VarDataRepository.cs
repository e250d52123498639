/*
 * Provides VarData storage over an Entity Framework Core context, built on TimeRepositoryBase.
 * FindAsync looks a row up by primary key in the context's VarData set, and GetByIdAsync builds on
 * it to return the existing row or add a new one holding only the requested id.
 */
using System.Threading.Tasks;

using CMS.Framework.Repository.EF;
using CMS.Unit.RuntimeValue.Abstractions;
using CMS.Unit.RuntimeValue.Models.Entities;

using Microsoft.EntityFrameworkCore;

namespace CMS.Unit.RuntimeValue.Repositories;

/// <summary>
///     默认运行时值数据仓储实现
/// </summary>
/// <typeparam name="TDbContext"></typeparam>
public class VarDataRepository<TDbContext> : TimeRepositoryBase<VarData>,
                                             IVarDataRepository
    where TDbContext : DbContext
{
    private readonly TDbContext _dbContext;
    
    /// <summary>
    /// 初始化运行时值数据仓储实现
    /// </summary>
    /// <param name="dbContext"></param>
    public VarDataRepository(TDbContext dbContext) : base(dbContext)
    {
        _dbContext = dbContext;
    }

    /// <summary>
    /// 异步获取并返回指定主键的运行时变量数据（如果存在）。
    /// </summary>
    /// <param name="primaryKey">要查找的运行时变量数据的主键。</param>
    /// <returns>
    /// 如果存在具有指定主键的运行时变量数据，则返回该数据；否则返回 null。
    /// </returns>
    public override async Task<VarData?> FindAsync(object primaryKey)
    {
        // DbSet.FindAsync checks entities already tracked by the context before querying the
        // database, and yields null when no row has the key.
        return await DbContext.Set<VarData>()
                              .FindAsync(primaryKey);
    }

    /// <summary>
    /// 异步根据 ID 获取运行时值数据，如果不存在则创建一个新的数据。
    /// </summary>
    /// <param name="id">要查找的运行时值数据的 ID。</param>
    /// <returns>
    /// 找到的运行时值数据，如果不存在则返回一个新的数据。
    /// </returns>
    public async Task<VarData?> GetByIdAsync(int id)
    {
        VarData? data = await FindAsync(id);
        // A missing id is not an error: GetByIdAsync(7) with no row 7 builds a VarData whose Id is
        // 7 and adds it.
        if (data is null)
        {
            data = new VarData
                   {
                       Id = id
                   };
            // The value AddAsync returns replaces the local object, so the caller gets whatever
            // the base repository hands back.
            data = await AddAsync(data);
        }

        return data;
    }
}
