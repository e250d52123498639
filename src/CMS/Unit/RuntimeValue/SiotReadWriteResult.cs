using CMS.Unit.RuntimeValue.Models;

namespace CMS.Unit.RuntimeValue;

/// <summary>
/// Result of a read or write on the remote IoT server.
/// </summary>
public class SiotReadWriteResult<T> : ReadWriteResult<T>;
