// Stand-in for the outside library Ao.Lang (localised texts), which no package registry serves. It
// hands on to Microsoft.Extensions.Configuration: a key is a configuration path.
using Microsoft.Extensions.Configuration;

namespace Ao.Lang;

/// <summary>The localised texts.</summary>
public interface ILanguageRoot
{
    /// <summary>The text of a key, formatted with the arguments.</summary>
    string this[string key, params object[] args] { get; }
}

/// <summary>The texts of a configuration (JSON files of texts); a missing key gives the key itself.</summary>
public class LanguageRoot(IConfiguration configuration) : ILanguageRoot
{
    /// <inheritdoc/>
    public string this[string key, params object[] args] => string.Format(configuration[key] ?? key, args);
}
