namespace CMS.Unit.RuntimeValue.Models.Entities;

/// <summary>
/// The saved exit values of a variable, under the variable's Id.
/// </summary>
public class VarData
{
    /// <summary>Id of the variable.</summary>
    public int Id { get; set; }

    /// <summary>Exit value of a Global variable, as display text.</summary>
    public string? ExitValue { get; set; }

    /// <summary>Exit values of a Client variable, by client id.</summary>
    public Dictionary<string, string?>? ExitClientValue { get; set; }
}
