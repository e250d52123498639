// Stand-in for the outside library WELDEREX.SIOT.Client (the IoT server's client), which no package
// registry serves: the enums this unit uses.
namespace WELDEREX.SIOT.Client
{
    /// <summary>How tags are read from the server.</summary>
    public enum SiotTagReadTagMode
    {
        Proposal,
    }
}

namespace WELDEREX.SIOT.Client.Model
{
    /// <summary>Quality of a tag's value.</summary>
    public enum SiotTagDataQuality
    {
        Unknown,
        Normal,
        NotUpdate,
        NotFound,
        Illegal,
        ExecutionFailed,
        GoodPostLocalOverwrite,
        BadOfflineOrInaccess,
        BadOutOfRange,
    }
}
