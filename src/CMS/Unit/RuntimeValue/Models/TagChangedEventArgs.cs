namespace CMS.Unit.RuntimeValue.Models;

/// <summary>
/// The values a data cache changed in one write.
/// </summary>
public class TagChangedEventArgs(IReadOnlyList<TagChangedItem> changeds) : EventArgs
{
    /// <summary>Each changed value, old and new.</summary>
    public IReadOnlyList<TagChangedItem> Changeds { get; } = changeds;

    /// <summary>Id of this notification.</summary>
    public Guid? TraceId { get; } = Guid.NewGuid();
}

/// <summary>
/// One changed value.
/// </summary>
public record TagChangedItem(string Name, IVariableValue? Old, IVariableValue? New);
