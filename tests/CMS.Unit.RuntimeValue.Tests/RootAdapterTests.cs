/*
 * Covers the root determiner, which spreads loads, reads and writes over its adapters and merges
 * their results into one code. Unknown names are omitted, and expressions cannot be written. Text
 * is converted by tag type. Unloading saves exit values and clears state, and the determiner can
 * be loaded again afterwards.
 */
using CMS.Framework.Variable;
using CMS.Framework.Variable.VariableConfig;
using CMS.Unit.RuntimeValue.Adapters;
using CMS.Unit.RuntimeValue.Models;
using static CMS.Unit.RuntimeValue.Tests.Cell;

namespace CMS.Unit.RuntimeValue.Tests;

public class RootAdapterTests
{
    /// <summary>
    /// The base set gives every adapter a tag: inner A and B, expression C, IO point P, Siot S with
    /// mode None, and System Y. Extra tags are appended after them.
    /// </summary>
    private static Cell NewCell(params CMS.Unit.Variable.Models.Entities.VarTag[] more) => new(
    [
        Inner("A", VariableDataType.Int32, "1"),
        Inner("B", VariableDataType.Int32, "2"),
        Expression("C", VariableDataType.Int32, "A + B"),
        Io("P", "A"),
        Siot("S", VariableDataType.Float, new IOVariableConfig { ReadWriteMode = ReadWriteMode.None }),
        Inner("Y", VariableDataType.String, null, InitValueType.BackgroundHisValue, kind: VariableType.System),
        .. more,
    ]);

    [Fact]
    public async Task Load_FillsTagsAndCache()
    {
        using var cell = NewCell();
        var loaded = false;
        cell.Root.OnLoaded += (_, _) => loaded = true;

        var root = await cell.LoadAsync();

        Assert.True(loaded);
        Assert.Equal(["A", "B", "C", "P", "S", "Y"], root.AllTags.Keys.Order());
        Assert.Equal([1, 2, 3, 1], new[] { "A", "B", "C", "P" }.Select(cell.Cached));
        // The server knows S but holds no text for it, so S is cached with Unknown quality and a
        // null value.
        var s = cell.Pool.Default.Raws["S"];
        Assert.Equal((DataQuality.Unknown, null), (s.DataQuality, s.Value));
    }

    [Fact]
    public async Task Read_MergesAdaptersAndCodes()
    {
        using var cell = NewCell();
        var root = await cell.LoadAsync();

        // Nope is omitted from the content. One unknown name among known ones gives Partial, and
        // only unknown names give Fail.
        var partial = await root.ReadVariableAsync(["A", "C", "P", "Nope"]);
        var succeed = await root.ReadVariableAsync(["A", "C", "P"]);

        Assert.Equal(ReadWriteCodeResult.Partial, partial.Code);
        Assert.Equal([1, 3, 1], new[] { "A", "C", "P" }.Select(x => partial.Content![x].Value));
        Assert.False(partial.Content!.ContainsKey("Nope"));
        Assert.Equal(ReadWriteCodeResult.Succeed, succeed.Code);
        Assert.Equal(ReadWriteCodeResult.Fail, (await root.ReadVariableAsync(["Nope"])).Code);
    }

    [Fact]
    public async Task Write_PropagatesThroughCache()
    {
        using var cell = NewCell();
        var root = await cell.LoadAsync();

        // Writing A = 5 recomputes C = 5 + 2 = 7 and updates P to 5. The snapshot lists A's
        // history newest first: 5, then 1.
        var result = await cell.WriteAsync("A", 5);

        Assert.Equal(ReadWriteCodeResult.Success, result.Code);
        Assert.Equal(DataQuality.GoodPostLocalOverwrite, result.Content!["A"]);
        Assert.Equal([5, 7, 5], new[] { "A", "C", "P" }.Select(cell.Cached));
        Assert.Equal([5, 1], cell.Snapshot.GetValues("A", 10).Select(x => x.Value));
    }

    [Fact]
    public async Task Write_OfExpressionIsForbidden()
    {
        using var cell = NewCell();
        var root = await cell.LoadAsync();

        // Writing an expression returns Forbid and leaves C at 3.
        var result = await cell.WriteAsync("C", 1);

        Assert.Equal(ReadWriteCodeResult.Forbid, result.Code);
        Assert.Equal(3, cell.Cached("C"));
    }

    [Fact]
    public async Task Write_AcrossAdapters_MergesCodes()
    {
        using var cell = NewCell();
        var root = await cell.LoadAsync();

        // A with C gives Partial because C is forbidden. A with P gives Succeed, and C with Nope,
        // where nothing is accepted, gives Fail. A ends at 6, written both directly and through P.
        var partial = await root.WriteVariableAsync(new Dictionary<string, object?> { ["A"] = 4, ["C"] = 1 });
        var succeed = await root.WriteVariableAsync(new Dictionary<string, object?> { ["A"] = 6, ["P"] = 6 });
        var fail = await root.WriteVariableAsync(new Dictionary<string, object?> { ["C"] = 1, ["Nope"] = 1 });

        Assert.Equal((ReadWriteCodeResult.Partial, ReadWriteCodeResult.Succeed, ReadWriteCodeResult.Fail), (partial.Code, succeed.Code, fail.Code));
        Assert.Equal(6, cell.Cached("A"));
    }

    [Fact]
    public async Task ToValue_ConvertsByTagType()
    {
        using var cell = NewCell();
        var root = await cell.LoadAsync();

        // A known tag's text is converted by its data type; for an unknown name the text comes
        // back unchanged.
        Assert.Equal(12, root.ToValue("A", "12"));
        Assert.Equal("12", root.ToValue("Nope", "12"));
    }

    [Fact]
    public async Task Unload_SavesExitValues_AndReloads()
    {
        var h = Inner("H", VariableDataType.Int32, null, InitValueType.BackgroundHisValue);
        var k = Inner("K", VariableDataType.Int32, null, InitValueType.BackgroundHisValue, scope: VariableScopeType.Client);
        using var cell = NewCell(h, k);
        cell.Clients.Add(new ClientInfo("c1"));
        cell.Clients.Add(new ClientInfo("c2"));
        var root = await cell.LoadAsync();
        await cell.WriteAsync("H", 42);
        foreach (var (client, value) in new[] { ("c1", 10), ("c2", 20) })
        {
            // Switching CurrentClientId makes each write land in that client's cache: c1 gets 10,
            // c2 gets 20.
            cell.Pool.CurrentClientId = client;
            await cell.WriteAsync("K", value);
        }

        // Unload saves exit values as text, per client id for client-scoped tags. It then clears
        // the tags, the default cache and the snapshot history.
        await root.UnloadAsync();

        Assert.Equal("42", (await cell.SavedAsync(h.Id))!.ExitValue);
        Assert.Equal(new Dictionary<string, string?> { ["c1"] = "10", ["c2"] = "20" }, (await cell.SavedAsync(k.Id))!.ExitClientValue);
        Assert.Empty(root.AllTags);
        Assert.Empty(cell.Pool.Default.Raws);
        Assert.Empty(cell.Snapshot.GetValues("A", 10));

        // Loading twice after unload still gives the five adapters in this order, and C is
        // recomputed as 3.
        await cell.LoadAsync();
        await cell.LoadAsync();
        Assert.Equal(["expression", "iomap", "system", "siot", "inner"], root.Select(x => x.Name));
        Assert.Equal(3, cell.Cached("C"));
    }
}
