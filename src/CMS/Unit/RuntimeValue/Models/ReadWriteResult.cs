using CMS.Framework.Variable;

namespace CMS.Unit.RuntimeValue.Models;

/// <summary>
/// Result of a read or write.
/// </summary>
public class ReadWriteResult<T>
{
    /// <summary>Outcome.</summary>
    public ReadWriteCodeResult Code { get; set; }

    /// <summary>Values read, or qualities written, by name.</summary>
    public T? Content { get; set; }

    /// <summary>The checks of written values, by name.</summary>
    public Dictionary<string, VarValueCheckResult>? CheckResults { get; set; }

    /// <summary>Trace id of the activity that served the call.</summary>
    public string? TraceId { get; set; }
}
