/*
 * Declares async SIOT tag access: writes string values by tag name and gets a quality for each
 * tag, or reads tags in a given mode, each call carrying a trace id.
 */
using WELDEREX.SIOT.Client;
using WELDEREX.SIOT.Client.Model;

namespace CMS.Unit.RuntimeValue
{
    public interface ISiotRemote
    {
        Task<SiotReadWriteResult<IReadOnlyDictionary<string, SiotTagDataQuality>>> WriteTagsAsync(IReadOnlyDictionary<string, string> tagValues, Guid traceId);

        Task<SiotReadWriteResult<IReadOnlyDictionary<string, SiotTagValue>>> ReadTagsAsync(IReadOnlyList<string> tags, SiotTagReadTagMode mode, Guid traceId);
    }
}
