// Stand-in for the remote IoT server that talks to the PLCs (which can't be had here): an in-memory
// table of the tags it knows, behind ISiotRemote.
using System.Collections.Concurrent;
using CMS.Unit.RuntimeValue;
using CMS.Unit.RuntimeValue.Models;
using WELDEREX.SIOT.Client;
using WELDEREX.SIOT.Client.Model;

namespace SiotServer;

/// <summary>
/// The remote IoT server as a table of tag texts. A known tag holds no text (NotUpdate) until written.
/// </summary>
public class SiotServerStandIn(IEnumerable<string> tagNames) : ISiotRemote
{
    private readonly ConcurrentDictionary<string, string?> tags = new(tagNames.Select(x => KeyValuePair.Create(x, (string?)null)));

    /// <summary>The text each tag holds (null until written).</summary>
    public IReadOnlyDictionary<string, string?> Tags => tags;

    /// <summary>Stores the text of each known tag; an unknown tag gets BadOfflineOrInaccess.</summary>
    public Task<SiotReadWriteResult<IReadOnlyDictionary<string, SiotTagDataQuality>>> WriteTagsAsync(IReadOnlyDictionary<string, string> tagValues, Guid traceId)
    {
        var content = new Dictionary<string, SiotTagDataQuality>();
        foreach (var (name, text) in tagValues)
        {
            content[name] = tags.ContainsKey(name) ? SiotTagDataQuality.Normal : SiotTagDataQuality.BadOfflineOrInaccess;
            if (tags.ContainsKey(name)) tags[name] = text;
        }
        return Task.FromResult(Result<IReadOnlyDictionary<string, SiotTagDataQuality>>(content, tagValues.Keys));
    }

    /// <summary>The stored text of each tag: NotUpdate until written, NotFound for an unknown tag.</summary>
    public Task<SiotReadWriteResult<IReadOnlyDictionary<string, SiotTagValue>>> ReadTagsAsync(IReadOnlyList<string> names, SiotTagReadTagMode mode, Guid traceId)
    {
        var content = names.Distinct().ToDictionary(x => x, x => tags.TryGetValue(x, out var text)
            ? new SiotTagValue { Data = text!, Quality = text is null ? SiotTagDataQuality.NotUpdate : SiotTagDataQuality.Normal }
            : new SiotTagValue { Quality = SiotTagDataQuality.NotFound });
        return Task.FromResult(Result<IReadOnlyDictionary<string, SiotTagValue>>(content, names));
    }

    /// <summary>Succeed when every tag was known, Fail when none was, else Partial.</summary>
    private SiotReadWriteResult<T> Result<T>(T content, IEnumerable<string> names)
    {
        var known = names.Count(tags.ContainsKey);
        var code = known == names.Count() ? ReadWriteCodeResult.Succeed : known == 0 ? ReadWriteCodeResult.Fail : ReadWriteCodeResult.Partial;
        return new SiotReadWriteResult<T> { Code = code, Content = content };
    }
}
