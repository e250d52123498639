/*
 * Covers expression variables: their cached values must follow writes to their sources. It also
 * checks how unknown names and failing expressions are reported, the snapshot functions over an
 * integer tag's history, and how SnapshotCacheFunctionProvider picks a typed function from the
 * data type of the tag named in the call.
 */
using CMS.Framework.Variable;
using CMS.Unit.RuntimeValue.Adapters;
using CMS.Unit.RuntimeValue.Models;
using CMS.Unit.Variable.Abstractions;
using CMS.Unit.Variable.Models.Entities;
using Microsoft.Extensions.DependencyInjection;
using static CMS.Unit.RuntimeValue.Tests.Cell;

namespace CMS.Unit.RuntimeValue.Tests;

public class ExpressionVariableTests
{
    [Fact]
    public async Task Expressions_FollowTheirSources()
    {
        using var cell = new Cell(
            Inner("A", VariableDataType.Int32, "1"),
            Inner("B", VariableDataType.Int32, "2"),
            Expression("C", VariableDataType.Int32, "A + B"),
            Expression("G", VariableDataType.Bool, "A > 3"),
            Expression("D", VariableDataType.Double, "A / 3"));
        await cell.LoadAsync();
        // After load, C = 1 + 2 = 3 and G = 1 > 3 = false.
        Assert.Equal((3, false), (cell.Cached("C"), cell.Cached("G")));

        await cell.WriteAsync("A", 5);
        await cell.WriteAsync("B", 10);

        // After A = 5 and B = 10: C = 15, G = 5 > 3 = true, and D = 5 / 3 is stored as a double.
        Assert.Equal((15, true, 1.66666666666666d), (cell.Cached("C"), cell.Cached("G"), cell.Cached("D")));
    }

    [Fact]
    public async Task BadExpressions_AreDroppedOrFlagged()
    {
        using var cell = new Cell(
            Inner("A", VariableDataType.Int32, "1"),
            Inner("B", VariableDataType.Int32, "2"),
            Expression("C", VariableDataType.Int32, "A + B"),
            Expression("U", VariableDataType.Int32, "A + Nope"),
            Expression("E", VariableDataType.Int32, "A / (B - B)"));
        var root = await cell.LoadAsync();
        var expression = (ExpressionVariableAdapter)root.GetAdapterByName("expression")!;

        var read = expression.ReadVariable(["E", "C", "Nope"]);

        // U refers to an unknown name, so the loader leaves it out of AllTags.
        Assert.False(root.AllTags.ContainsKey("U"));
        // E divides by B - B = 0. It is loaded, but it reads as ExecutionFailed with a null value.
        Assert.Equal((DataQuality.ExecutionFailed, null), (read.Content!["E"].DataQuality, read.Content["E"].Value));
        Assert.Equal(3, read.Content["C"].Value);
        Assert.Equal(DataQuality.NotFound, read.Content["Nope"].DataQuality);
        // This adapter has its own codes. A mix of good and bad names gives SomeFailed, all good
        // gives NoAction, and only unknown or dropped names give Failed.
        Assert.Equal(ReadWriteCodeResult.SomeFailed, read.Code);
        Assert.Equal(ReadWriteCodeResult.NoAction, expression.ReadVariable(["C"]).Code);
        Assert.Equal(ReadWriteCodeResult.Failed, expression.ReadVariable(["Nope", "U"]).Code);
    }

    [Fact]
    public async Task SnapshotFunctions_WorkOnIntegerTags()
    {
        using var cell = new Cell(
            Inner("A", VariableDataType.Int32, "1"),
            Expression("DA", VariableDataType.Int32, "DIFFLAST(\"A\")"),
            Expression("W", VariableDataType.Int32, "CHANGE(\"A\", 100)"),
            Expression("PA", VariableDataType.Int32, "PREVALUE(\"A\")"),
            Expression("N", VariableDataType.Int32, "MTCOUNT(\"A\", 60)"));
        await cell.LoadAsync();

        await cell.WriteAsync("A", 5);
        // After A goes from 1 to 5: DA = 5 - 1 = 4, PA is the previous value 1, and N counts the
        // two values 1 and 5.
        Assert.Equal((4, 4, 1, 2), (cell.Cached("DA"), cell.Cached("W"), cell.Cached("PA"), cell.Cached("N")));

        await cell.WriteAsync("A", 95);
        await cell.WriteAsync("A", 3);
        // After 95 and then 3: DA = 3 - 95 = -92, PA = 95, and N counts the four values 1, 5, 95
        // and 3.
        Assert.Equal((-92, 8, 95, 4), (cell.Cached("DA"), cell.Cached("W"), cell.Cached("PA"), cell.Cached("N")));
    }

    [Fact]
    public void PrepareFunction_PicksTheTypedVariant()
    {
        var tags = new List<VarTag>
        {
            new() { Name = "Dec", DataType = VariableDataType.Decimal },
            new() { Name = "Flag", DataType = VariableDataType.Bool },
        };
        // The provider looks up the tag named in the call through IVariableQueryService; these two
        // tags are all it knows.
        var services = new ServiceCollection().AddSingleton<IVariableQueryService>(new VariableQueryService(tags)).BuildServiceProvider();
        var provider = new SnapshotCacheFunctionProvider(new VariableDataSnapshotCache(10));

        // Decimal and Bool tags get suffixed variants under the snapshot. prefix. An unknown name
        // falls back to the plain snapshot.PREVALUE.
        Assert.Equal("snapshot.PREVALUE_DECIMAL", provider.PrepareFunction("PREVALUE", "PREVALUE(\"Dec\")", services));
        Assert.Equal("snapshot.PREVALUE_BOOL", provider.PrepareFunction("PREVALUE", "PREVALUE(\"Flag\")", services));
        Assert.Equal("snapshot.PREVALUE", provider.PrepareFunction("PREVALUE", "PREVALUE(\"Nope\")", services));
    }
}
