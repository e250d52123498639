namespace CMS.Unit.RuntimeValue.Models;

/// <summary>
/// Outcome of a read or write. Adapters report their own word for it, and a single adapter's code is
/// passed on as is.
/// </summary>
public enum ReadWriteCodeResult
{
    Unknown,
    Succeed,
    Success,
    Partial,
    SomeFailed,
    Fail,
    Failed,
    NoAction,
    Forbid,
}
