namespace CMS.Unit.RuntimeValue.Internals;

/// <summary>
/// Marks a method that reads variables, for tracing.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
internal sealed class TraceVariableReadAttribute : Attribute;

/// <summary>
/// Marks a method that writes variables, for tracing.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
internal sealed class TraceVariableWriteAttribute : Attribute;
