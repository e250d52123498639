/*
 * Covers IO mapping points: a point reads and writes the variable it is wired to, Read and Write
 * modes limit which way it works, and several points may share one variable. Points whose wired
 * name is unknown or empty are dropped at load.
 */
using CMS.Framework.Variable;
using CMS.Framework.Variable.VariableConfig;
using CMS.Unit.RuntimeValue.Models;
using static CMS.Unit.RuntimeValue.Tests.Cell;

namespace CMS.Unit.RuntimeValue.Tests;

public class IoMappingVariableTests
{
    [Fact]
    public async Task NormalPoint_ReadsAndWritesItsWiredVariable()
    {
        using var cell = new Cell(Inner("A", VariableDataType.Int32, "1"), Io("P", "A"));
        var root = await cell.LoadAsync();

        // A Normal point reads its wired variable's value. Writing it writes through, so both A
        // and P hold 9 in the cache.
        Assert.Equal(1, (await root.ReadVariableAsync(["P"])).Content!["P"].Value);
        var write = await cell.WriteAsync("P", 9);

        Assert.Equal(DataQuality.GoodPostLocalOverwrite, write.Content!["P"]);
        Assert.Equal((9, 9), (cell.Cached("A"), cell.Cached("P")));
    }

    [Fact]
    public async Task ModedPoints_ReadOrWriteOnly()
    {
        using var cell = new Cell(Inner("A", VariableDataType.Int32, "1"), Io("R", "A", ReadWriteMode.Read), Io("W", "A", ReadWriteMode.Write));
        var root = await cell.LoadAsync();

        // Writing a Read point is refused without a per-name entry, yet the root reports Succeed,
        // and A stays 1.
        var refused = await cell.WriteAsync("R", 7);
        Assert.Equal(ReadWriteCodeResult.Succeed, refused.Code);
        Assert.Empty(refused.Content!);
        Assert.Equal(1, cell.Cached("A"));

        // A write through the Write point reaches A, but reading W returns nothing.
        await cell.WriteAsync("W", 8);
        Assert.Equal(8, cell.Cached("A"));
        Assert.Empty((await root.ReadVariableAsync(["W"])).Content!);
        var a = cell.Pool.Default.Raws["A"];
        var w = cell.Pool.Default.Raws["W"];
        // W's cache entry copies A's quality and update time but keeps a null value, while the
        // Read point R follows A to 8.
        Assert.Equal((a.DataQuality, a.UpdateTime, null), (w.DataQuality, w.UpdateTime, w.Value));
        Assert.Equal(8, cell.Cached("R"));
    }

    [Fact]
    public async Task PointsSharingAVariable_EachGetTheirEntry()
    {
        using var cell = new Cell(Inner("A", VariableDataType.Int32, "1"), Io("P1", "A"), Io("P2", "A"));
        var root = await cell.LoadAsync();

        // P1 and P2 share A, yet the read and the write each give both names their own entry.
        var read = await root.ReadVariableAsync(["P1", "P2"]);
        var write = await root.WriteVariableAsync(new Dictionary<string, object?> { ["P1"] = 3, ["P2"] = 3 });

        Assert.Equal([1, 1], new[] { "P1", "P2" }.Select(x => read.Content![x].Value));
        Assert.Equal([DataQuality.GoodPostLocalOverwrite, DataQuality.GoodPostLocalOverwrite], new[] { "P1", "P2" }.Select(x => write.Content![x]));
        Assert.Equal((3, 3), (cell.Cached("P1"), cell.Cached("P2")));
    }

    [Fact]
    public async Task PointsWithoutWiredVariable_AreDropped()
    {
        using var cell = new Cell(Inner("A", VariableDataType.Int32, "1"), Io("P", "A"), Io("Lost", "Nope"), Io("Empty", ""));
        var root = await cell.LoadAsync();

        // Lost names an unknown variable and Empty names none, so only A and P remain.
        Assert.Equal(["A", "P"], root.AllTags.Keys.Order());
    }
}
