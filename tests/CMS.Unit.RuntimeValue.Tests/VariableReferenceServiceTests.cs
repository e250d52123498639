/*
 * Checks that VariableReferenceService merges several workers into one view. Each call goes out to
 * every worker: module names keep the first occurrence only, types are paired with their module,
 * and found references are concatenated in worker order. Redirects fan out to every worker, which
 * records the pairs it receives.
 */
using CMS.Unit.RuntimeValue.Abstractions;
using CMS.Unit.RuntimeValue.Models;

namespace CMS.Unit.RuntimeValue.Tests;

public class VariableReferenceServiceTests
{
    /// <summary>Test double of another module's worker: references are "variable in place" pairs.</summary>
    private sealed class Worker(string module, List<string> types, Dictionary<string, string> references) : IVariableReferenceWorker
    {
        public List<Dictionary<string, string>> Redirects { get; } = [];

        public string GetModuleName() => module;

        public List<string> GetReferenceTypeList() => types;

        /// <summary>
        /// Returns one record for each dictionary entry whose variable name was requested, in
        /// dictionary order.
        /// </summary>
        public Task<List<VariableReferenceRecord>> FindVariableReference(List<string> variablenNames)
            => Task.FromResult(references.Where(x => variablenNames.Contains(x.Key))
                .Select(x => new VariableReferenceRecord { Module = module, Type = x.Value, VariableName = x.Key }).ToList());

        /// <summary>
        /// Keeps every pair dictionary it receives, so tests can count the redirect calls.
        /// </summary>
        public Task RedirectVariableReference(Dictionary<string, string> variablenNamePairs)
        {
            Redirects.Add(variablenNamePairs);
            return Task.CompletedTask;
        }
    }

    [Fact]
    public async Task ReferenceService_JoinsEveryWorker()
    {
        var weld = new Worker("weld", ["recipe", "alarm"], new() { ["A"] = "recipe" });
        var robot = new Worker("robot", ["program"], new() { ["A"] = "program", ["B"] = "program" });
        // The third worker repeats the name "weld" with no types or references, and the name list
        // below shows it only once.
        var service = new VariableReferenceService([weld, robot, new Worker("weld", [], [])]);

        Assert.Equal(["weld", "robot"], service.GetModuleNameList());
        Assert.Equal(["weld:recipe", "weld:alarm", "robot:program"], service.GetReferenceTypeList().Select(x => $"{x.Module}:{x.Type}"));
        // Records follow worker order first, then each worker's dictionary order, so A appears
        // once per module.
        Assert.Equal(["weld:A", "robot:A", "robot:B"], (await service.FindVariableReferenceBatch(["A", "B"])).Select(x => $"{x.Module}:{x.VariableName}"));

        await service.RedirectVariableReference("A", "A2");
        // An empty batch adds no entry, since each worker below holds exactly one redirect, the
        // pair A → A2.
        await service.RedirectVariableReferenceBatch([]);
        Assert.Equal("A2", Assert.Single(weld.Redirects)["A"]);
        Assert.Equal("A2", Assert.Single(robot.Redirects)["A"]);
    }
}
