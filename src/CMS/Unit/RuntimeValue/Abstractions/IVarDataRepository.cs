using CMS.Unit.RuntimeValue.Models.Entities;

namespace CMS.Unit.RuntimeValue.Abstractions;

/// <summary>
/// Stores the saved exit values of variables.
/// </summary>
public interface IVarDataRepository
{
    /// <summary>The saved values of a variable; a row is made when there is none.</summary>
    Task<VarData?> GetByIdAsync(int id);

    /// <summary>Saves the rows.</summary>
    Task UpdateRangeAsync(IEnumerable<VarData> entities);
}
