/*
 * Spreads variable-reference lookups and renames across every registered IVariableReferenceWorker,
 * each naming a module. The single-name methods wrap their argument and defer to the batch
 * versions. A lookup concatenates each worker's records in enumeration order, and a redirect
 * awaits the workers one after another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using CMS.Unit.RuntimeValue.Abstractions;
using CMS.Unit.RuntimeValue.Models;

namespace CMS.Unit.RuntimeValue;

public class VariableReferenceService : IVariableReferenceService
{
    private readonly IEnumerable<IVariableReferenceWorker> _variableReferenceWorkers;

    public VariableReferenceService(IEnumerable<IVariableReferenceWorker> variableReferenceWorkers)
    {
        _variableReferenceWorkers = variableReferenceWorkers ?? throw new ArgumentNullException(nameof(variableReferenceWorkers));
    }

    /// <summary>
    /// Distinct keeps a module reported by several workers to a single entry.
    /// </summary>
    public List<string> GetModuleNameList()
    {
        return this._variableReferenceWorkers.Select(p => p.GetModuleName()).Distinct().ToList();
    }

    /// <summary>
    /// Flattens each worker's types into module/type pairs, with no removal of duplicates.
    /// </summary>
    public List<VariableReferenceTypeItem> GetReferenceTypeList()
    {
        var result = new List<VariableReferenceTypeItem>();

        this._variableReferenceWorkers.ToList().ForEach(p =>
        {
            var module = p.GetModuleName();
            p.GetReferenceTypeList().ForEach(t =>
            {
                result.Add(new VariableReferenceTypeItem()
                {
                    Module = module,
                    Type = t
                });
            });
        });
        return result;
    }

    public async Task<List<VariableReferenceRecord>> FindVariableReference(string variablenName)
    {
        return await this.FindVariableReferenceBatch(new List<string>() { variablenName });
    }
    public async Task RedirectVariableReference(string oldVariableName, string newVariableName)
    {
        await this.RedirectVariableReferenceBatch(new Dictionary<string, string>() { { oldVariableName, newVariableName } });
    }


    public async Task<List<VariableReferenceRecord>> FindVariableReferenceBatch(List<string> variablenNames)
    {
        var result = new List<VariableReferenceRecord>();
        // Workers are awaited one at a time; if one throws, later workers are not queried and the
        // records gathered so far are lost.
        foreach (var worker in _variableReferenceWorkers)
        {
            result.AddRange(await worker.FindVariableReference(variablenNames));
        }
        return result;
    }
    public async Task RedirectVariableReferenceBatch(Dictionary<string, string> variablenNamePairs)
    {
        // An empty rename map returns early without calling any worker.
        if (variablenNamePairs.Count == 0)
        {
            return;
        }
        foreach (var worker in _variableReferenceWorkers)
        {
            // If a worker throws, renames already applied by earlier workers stay in place and
            // later workers are skipped.
            await worker.RedirectVariableReference(variablenNamePairs);
        }
    }
}
