/*
 * Defines the shapes runtime variable values travel in. A box pairs a variable name and its info
 * with the inner-variable configuration read from that info, and holds a value that only this
 * assembly can set. Received messages deserialize from JSON into a body that holds a timestamp
 * string and per-tag data with a quality, keyed by tag name.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

using CMS.Framework.Variable;
using CMS.Unit.RuntimeValue.Abstractions;

using WELDEREX.SIOT.Client.Model;

namespace CMS.Unit.RuntimeValue;

public class InnerVariableBox
{
    /// <summary>
    /// Backing field for Value, assigned only from inside this assembly, while outside code can
    /// only read it.
    /// </summary>
    internal Models.IVariableValue value;


    public readonly string Name;
    public readonly CMS.Framework.Variable.VariableInfo Tag;
    public readonly CMS.Framework.Variable.VariableConfig.InnerVariableConfig InnerConfig;

    public Models.IVariableValue Value { get => value; }

    internal InnerVariableBox(string name, CMS.Framework.Variable.VariableInfo tag)
    {
        Name = name;
        Tag = tag;
        // The inner configuration is read once here, so later changes to the tag's configuration
        // do not reach this box.
        InnerConfig = tag.GetConfig<CMS.Framework.Variable.VariableConfig.InnerVariableConfig>();
    }
}

public class SiotReceivedEntity
{
    [JsonPropertyName("body")]
    public SiotReceivedBody Body { get; set; }
}

public class SiotReceivedBody
{
    [JsonPropertyName("tagDatas")]
    public Dictionary<string, SiotTagValue> TagDatas { get; set; }
    [JsonPropertyName("timestamp")]
    public string TimestampUTC { get; set; }
}


public class SiotTagValue
{
    [JsonPropertyName("data")]
    public string Data { get; set; }
    [JsonPropertyName("quality")]
    public SiotTagDataQuality Quality { get; set; }
}
