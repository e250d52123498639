/*
 * Covers inner variables: seeding by InitValueType, per-client seeding of client-scoped tags, and
 * how writes handle read-only mode, failed conversion and unknown names. It also checks that
 * write-only tags are left out of reads and that System tags are read from the current client's
 * cache.
 */
using CMS.Framework.Variable;
using CMS.Framework.Variable.VariableConfig;
using CMS.Unit.RuntimeValue.Adapters;
using CMS.Unit.RuntimeValue.Models;
using CMS.Unit.RuntimeValue.Models.Entities;
using static CMS.Unit.RuntimeValue.Tests.Cell;

namespace CMS.Unit.RuntimeValue.Tests;

public class InnerVariableTests
{
    [Fact]
    public async Task Load_SeedsByInitType()
    {
        var last = Inner("L", VariableDataType.Int32, null, InitValueType.LastValue);
        using var cell = new Cell(
            Inner("U", VariableDataType.Int32, "7"),
            last,
            Inner("N", VariableDataType.Int32, null, InitValueType.LastValue),
            Inner("H", VariableDataType.Int32, "5", InitValueType.BackgroundHisValue));

        // A LastValue tag takes its seed from the ExitValue of the VarData row with its own Id.
        await cell.LoadAsync(new VarData { Id = last.Id, ExitValue = "3" });

        // U gets SetValue 7, and L gets ExitValue "3" converted to Int32. N has no row, so it is
        // cached with a null value. H uses BackgroundHisValue and is not put in the default cache
        // even though its SetValue is 5.
        Assert.Equal(7, cell.Cached("U"));
        Assert.Equal(3, cell.Cached("L"));
        Assert.True(cell.Pool.Default.Raws.ContainsKey("N"));
        Assert.Null(cell.Cached("N"));
        Assert.False(cell.Pool.Default.Raws.ContainsKey("H"));
    }

    [Fact]
    public async Task ClientScope_SeedsEveryClientCache()
    {
        var k = Inner("K", VariableDataType.Int32, "7", scope: VariableScopeType.Client);
        var last = Inner("KL", VariableDataType.Int32, null, InitValueType.LastValue, scope: VariableScopeType.Client);
        using var cell = new Cell(k, last);
        cell.Clients.Add(new ClientInfo("c1"));
        cell.Clients.Add(new ClientInfo("c2"));

        // c1 and c2 exist before load; c3 is added afterwards and must still be seeded. Its saved
        // KL text "4" is keyed by client id.
        await cell.LoadAsync(new VarData { Id = last.Id, ExitClientValue = new() { ["c3"] = "4" } });
        cell.Clients.Add(new ClientInfo("c3"));

        // Every client cache gets K = 7, including c3 added after load. The default cache holds no
        // client-scoped tag.
        Assert.Equal([7, 7, 7], new[] { "c1", "c2", "c3" }.Select(x => cell.Pool.GetDataCache(x).Raws["K"].Value));
        Assert.False(cell.Pool.Default.Raws.ContainsKey("K"));
        Assert.Equal(4, cell.Pool.GetDataCache("c3").Raws["KL"].Value);
        Assert.Null(cell.Pool.GetDataCache("c1").Raws["KL"].Value);
    }

    [Fact]
    public async Task Write_RespectsModeAndConversion()
    {
        using var cell = new Cell(
            Inner("A", VariableDataType.Int32, "1"),
            Inner("R", VariableDataType.Int32, "1", mode: ReadWriteMode.Redaonly));
        var inner = (InnerVariableAdapter)(await cell.LoadAsync()).GetAdapterByName("inner")!;

        // R is read-only, so without force the write is refused with Fail and empty content.
        var refused = inner.WriteVariable(new Dictionary<string, object> { ["R"] = 2 }, "t");
        // force lets R be written (GoodPostLocalOverwrite). "abc" cannot become an Int32, so A
        // reports BadOfflineOrInaccess, and the unknown Nope gets BadOutOfRange; together they
        // give Partial.
        var partial = inner.WriteVariable(new Dictionary<string, object> { ["A"] = "abc", ["R"] = 2, ["Nope"] = 1 }, "t", force: true);
        // The text "4" is converted to the Int32 4.
        var success = inner.WriteVariable(new Dictionary<string, object> { ["A"] = "4" }, "t");

        Assert.Equal(ReadWriteCodeResult.Fail, refused.Code);
        Assert.Empty(refused.Content!);
        Assert.Equal(ReadWriteCodeResult.Partial, partial.Code);
        Assert.Equal(DataQuality.BadOfflineOrInaccess, partial.Content!["A"]);
        Assert.Equal(DataQuality.GoodPostLocalOverwrite, partial.Content["R"]);
        Assert.Equal(DataQuality.BadOutOfRange, partial.Content["Nope"]);
        Assert.Equal(ReadWriteCodeResult.Success, success.Code);
        Assert.Equal(4, inner.DangerouGetVariableBox()["A"].Value.Value);
        Assert.Equal(2, inner.DangerouGetVariableBox()["R"].Value.Value);
        // An empty write reports Fail.
        Assert.Equal(ReadWriteCodeResult.Fail, inner.WriteVariable(new Dictionary<string, object>(), "t").Code);
    }

    [Fact]
    public async Task Write_FailureKeepsOldValue_AndTracesNewText()
    {
        using var cell = new Cell(Inner("A", VariableDataType.Int32, "1"));
        await cell.LoadAsync();
        using var recorder = new ActivityRecorder();

        // A failed conversion reports BadOfflineOrInaccess and keeps the old value 1. The
        // InnerSetValueFail event records both values as text.
        var result = await cell.WriteAsync("A", "abc");

        Assert.Equal(DataQuality.BadOfflineOrInaccess, result.Content!["A"]);
        Assert.Equal(1, cell.Cached("A"));
        var fail = recorder.Stopped.SelectMany(x => x.Events).Single(x => x.Name == "InnerSetValueFail");
        Assert.Equal(("1", "abc"), (fail.Tags.First(x => x.Key == "oldValue").Value, fail.Tags.First(x => x.Key == "newValue").Value));
    }

    [Fact]
    public async Task Read_LeavesOutWriteonly()
    {
        using var cell = new Cell(
            Inner("A", VariableDataType.Int32, "1"),
            Inner("W", VariableDataType.Int32, "1", mode: ReadWriteMode.Writeonly));
        var root = await cell.LoadAsync();

        // W is write-only and is left out of the content, so only one of the two names returns,
        // giving Partial.
        var result = await root.ReadVariableAsync(["A", "W"]);

        Assert.Equal(ReadWriteCodeResult.Partial, result.Code);
        Assert.Equal(["A"], result.Content!.Keys);
    }

    [Fact]
    public async Task SystemVariables_ReadFromCache()
    {
        using var cell = new Cell(
            Inner("Y", VariableDataType.String, null, kind: VariableType.System),
            Inner("YC", VariableDataType.String, null, scope: VariableScopeType.Client, kind: VariableType.System));
        var root = await cell.LoadAsync();

        // A System tag seeded with null returns nothing until it is written.
        Assert.Empty((await root.ReadVariableAsync(["Y"])).Content!);
        await cell.WriteAsync("Y", "on");
        // CurrentClientId picks the client cache that writes and reads use. Without it, the
        // client-scoped YC is omitted and the read is Partial.
        cell.Pool.CurrentClientId = "c1";
        await cell.WriteAsync("YC", "c1 on");
        var read = await root.ReadVariableAsync(["Y", "YC"]);
        cell.Pool.CurrentClientId = null;
        var withoutClient = await root.ReadVariableAsync(["Y", "YC"]);

        Assert.Equal(("on", "c1 on"), (read.Content!["Y"].Value, read.Content["YC"].Value));
        Assert.Equal(["Y"], withoutClient.Content!.Keys);
        Assert.Equal(ReadWriteCodeResult.Partial, withoutClient.Code);
    }
}
