// Stand-in for the outside unit CMS.Unit.Variable (the variable definitions), which no package registry
// serves: the stored definition of a variable and an in-memory query service over a list of them.
using CMS.Framework.Variable;
using CMS.Unit.Variable.Models.Entities;

namespace CMS.Unit.Variable.Models.Entities
{
    /// <summary>The stored definition of a variable.</summary>
    public class VarTag
    {
        /// <summary>Id of the variable.</summary>
        public int Id { get; set; }

        /// <summary>Unique name of the variable.</summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>Data type of the value.</summary>
        public VariableDataType DataType { get; set; }

        /// <summary>Kind of variable.</summary>
        public VariableType Type { get; set; }

        /// <summary>Scope of the value.</summary>
        public VariableScopeType ScopeType { get; set; }

        /// <summary>Config of the variable's kind.</summary>
        public object? Config { get; set; }

        /// <summary>The definition as a <see cref="VariableInfo"/>.</summary>
        public VariableInfo ToInfo() => new()
        {
            Id = Id,
            Name = Name,
            DataType = DataType,
            ScopeType = ScopeType,
            Config = Config,
        };
    }
}

namespace CMS.Unit.Variable.Abstractions
{
    /// <summary>Queries the variable definitions.</summary>
    public interface IVariableQueryService
    {
        /// <summary>Whether a variable of that name exists.</summary>
        Task<bool> CheckTagNameExistAsync(string name);

        /// <summary>The variables of those names.</summary>
        Task<List<VarTag>> FindTagByNamesAsync(List<string> names);
    }

    /// <summary>Queries a list of variable definitions held in memory.</summary>
    public class VariableQueryService(IEnumerable<VarTag> tags) : IVariableQueryService
    {
        /// <inheritdoc/>
        public Task<bool> CheckTagNameExistAsync(string name) => Task.FromResult(tags.Any(x => x.Name == name));

        /// <inheritdoc/>
        public Task<List<VarTag>> FindTagByNamesAsync(List<string> names) => Task.FromResult(tags.Where(x => names.Contains(x.Name)).ToList());
    }
}
