/*
 * Exercises reads, writes and writer error texts against a test cell of six variables, with a
 * second list that names five of them and leaves out Ghost. Reads and writes go through the root
 * loaded from the cell, while the test drives server tags and looks at the pool and cache
 * directly. Writes are checked for scaling, rounding, range limits and quality per variable. Error
 * texts come from the English language file copied beside the test assembly.
 */
using System.Globalization;
using Ao.Lang;
using CMS.Framework.Variable;
using CMS.Framework.Variable.VariableConfig;
using CMS.Unit.RuntimeValue.Models;
using Microsoft.Extensions.Configuration;
using static CMS.Unit.RuntimeValue.Tests.Cell;

namespace CMS.Unit.RuntimeValue.Tests;

public class SiotVariableTests
{
    /// <summary>
    /// Set is Int16 with Zoom 0.1 and one digit, so its writable range is the Int16 range scaled:
    /// 32767 × 0.1 = 3276.7 and -32768 × 0.1 = -3276.8. X has no IO config, and Ghost has mode
    /// None.
    /// </summary>
    private static Cell NewCell() => new(
    [
        Siot("T", VariableDataType.Float, new IOVariableConfig { ReadWriteMode = ReadWriteMode.Output }),
        Siot("Set", VariableDataType.Int16, new IOVariableConfig { ReadWriteMode = ReadWriteMode.Input, Zoom = 0.1, Digit = 1, ReadWriteRule = ReadWriteRule.RoundToZero }),
        Siot("Flag", VariableDataType.Bool, new IOVariableConfig { ReadWriteMode = ReadWriteMode.Input }),
        Siot("N", VariableDataType.Int16, new IOVariableConfig { ReadWriteMode = ReadWriteMode.Input }),
        Siot("X", VariableDataType.Int16, null),
        Siot("Ghost", VariableDataType.Int16, new IOVariableConfig { ReadWriteMode = ReadWriteMode.None }),
    ], ["T", "Set", "Flag", "N", "X"]);

    [Fact]
    public async Task Read_ComesFromTheServer()
    {
        using var cell = NewCell();
        var root = await cell.LoadAsync();
        // Before any server write, every raw value is Unknown with a null value, and the count of
        // 6 includes Ghost.
        Assert.All(cell.Pool.Default.Raws.Values, x => Assert.Equal((DataQuality.Unknown, null), (x.DataQuality, x.Value)));
        Assert.Equal(6, cell.Pool.Default.Raws.Count);

        await cell.Server.WriteTagsAsync(new Dictionary<string, string> { ["T"] = "21.5" }, Guid.NewGuid());
        // Of the three requested names, only T comes back in the result.
        var read = await root.ReadVariableAsync(["T", "Set", "X"]);

        var t = Assert.Single(read.Content!);
        // The tag text "21.5" arrives as the float 21.5f with Normal quality.
        Assert.Equal(("T", 21.5f, DataQuality.Normal), (t.Key, t.Value.Value, t.Value.DataQuality));
    }

    [Fact]
    public async Task Write_IsCheckedAndSent()
    {
        using var cell = NewCell();
        var root = await cell.LoadAsync();

        // 12.34 rounds toward zero at one digit to 12.3, and the mode-None Ghost gets
        // BadOfflineOrInaccess, so the whole call reports Partial.
        var sent = await root.WriteVariableAsync(new Dictionary<string, object?> { ["Set"] = 12.34, ["Flag"] = true, ["Ghost"] = 5 });
        // 5000 is above 3276.7 and "abc" is not an Int16, so both are Illegal, and the later check
        // shows Set still holds 12.3 on the server.
        var illegal = await root.WriteVariableAsync(new Dictionary<string, object?> { ["Set"] = 5000, ["N"] = "abc" });
        // T is output-only, so this write reports Succeed with empty content.
        var nothing = await cell.WriteAsync("T", 1);

        // The bool true is sent as the tag text "1".
        Assert.Equal(("12.3", "1"), (cell.Server.Tags["Set"], cell.Server.Tags["Flag"]));
        Assert.Equal([DataQuality.Normal, DataQuality.Normal, DataQuality.BadOfflineOrInaccess], new[] { "Set", "Flag", "Ghost" }.Select(x => sent.Content![x]));
        Assert.Equal(ReadWriteCodeResult.Partial, sent.Code);
        Assert.Equal(new VarValueCheckResult(true, 12.3m, 3276.7m, -3276.8m), sent.CheckResults!["Set"]);
        Assert.Equal((false, 3276.7m, -3276.8m), (illegal.CheckResults!["Set"].Succeed, illegal.CheckResults["Set"].Max, illegal.CheckResults["Set"].Min));
        Assert.Equal([DataQuality.Illegal, DataQuality.Illegal], new[] { "Set", "N" }.Select(x => illegal.Content![x]));
        Assert.Equal("12.3", cell.Server.Tags["Set"]);
        Assert.Equal(ReadWriteCodeResult.Succeed, nothing.Code);
        Assert.Empty(nothing.Content!);
        // A successful write leaves no cached value for Set.
        Assert.Null(cell.Cached("Set"));
    }

    [Fact]
    public void WriterError_PicksTheText()
    {
        var texts = new LanguageRoot(new ConfigurationBuilder().AddJsonFile(Path.Combine(AppContext.BaseDirectory, "Langs", "en-US.json")).Build());
        string Range(object min, object max) => $"The value could not be written: it must lie between {min} and {max}.";

        // Date gets its own text, whatever bounds are passed.
        Assert.Equal("The value could not be written: it must be a date.", SiotWriterError.GetErrorString(texts, VariableDataType.Date, null!, null!));
        // Null bounds fall back to the natural Int16 range.
        Assert.Equal(Range(-32768, 32767), SiotWriterError.GetErrorString(texts, VariableDataType.Int16, null!, null!));
        // Scaled bounds passed as invariant strings show up as given.
        Assert.Equal(Range(-3276.8, 3276.7), SiotWriterError.GetErrorString(texts, VariableDataType.Int16, (-3276.8m).ToString(CultureInfo.InvariantCulture), 3276.7m.ToString(CultureInfo.InvariantCulture)));
        // With only one bound supplied, the generic text is chosen.
        Assert.Equal("The value could not be written.", SiotWriterError.GetErrorString(texts, VariableDataType.Int16, "1", null!));
    }
}
