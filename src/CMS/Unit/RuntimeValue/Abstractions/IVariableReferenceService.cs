using CMS.Unit.RuntimeValue.Models;

namespace CMS.Unit.RuntimeValue.Abstractions;

/// <summary>
/// Finds and redirects the references to variables across the modules.
/// </summary>
public interface IVariableReferenceService
{
    /// <summary>The modules that have references.</summary>
    List<string> GetModuleNameList();

    /// <summary>The kinds of reference of every module.</summary>
    List<VariableReferenceTypeItem> GetReferenceTypeList();

    /// <summary>The references to a variable.</summary>
    Task<List<VariableReferenceRecord>> FindVariableReference(string variablenName);

    /// <summary>Points the references of a variable at another.</summary>
    Task RedirectVariableReference(string oldVariableName, string newVariableName);

    /// <summary>The references to the variables.</summary>
    Task<List<VariableReferenceRecord>> FindVariableReferenceBatch(List<string> variablenNames);

    /// <summary>Points the references of each old name at its new name.</summary>
    Task RedirectVariableReferenceBatch(Dictionary<string, string> variablenNamePairs);
}

/// <summary>
/// The references to variables in one module; each module hands in its own.
/// </summary>
public interface IVariableReferenceWorker
{
    /// <summary>Name of the module.</summary>
    string GetModuleName();

    /// <summary>The kinds of reference the module has.</summary>
    List<string> GetReferenceTypeList();

    /// <summary>The references to the variables.</summary>
    Task<List<VariableReferenceRecord>> FindVariableReference(List<string> variablenNames);

    /// <summary>Points the references of each old name at its new name.</summary>
    Task RedirectVariableReference(Dictionary<string, string> variablenNamePairs);
}
