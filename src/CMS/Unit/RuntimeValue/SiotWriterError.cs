/*
 * Builds the localized error text for a failed variable write, picking the message by data type.
 * Date, time and date-time types each get their own fixed message. Other types get a range message
 * formatted with the caller's bounds or, when both bounds are null, with the natural bounds of the
 * type. They fall back to a generic message when no complete pair of bounds is available.
 */
using Ao.Lang;

using CMS.Framework.Variable;

namespace CMS.Unit.RuntimeValue;

public static class SiotWriterError
{
    public static string GetErrorString(ILanguageRoot root, VariableDataType type, string minSize, string maxSize)
    {
        if (type == VariableDataType.Date)
        {
            return root["CMS.Plugin.RuntimeVariable:Errors:WriteVariableWithDate"];
        }
        if (type == VariableDataType.Time)
        {
            return root["CMS.Plugin.RuntimeVariable:Errors:WriteVariableWithTime"];
        }
        if (type == VariableDataType.DateTime)
        {
            return root["CMS.Plugin.RuntimeVariable:Errors:WriteVariableWithDateTime"];
        }
        // Natural bounds are filled in only when the caller passed neither bound; for example
        // Int16 with both null yields -32768 and 32767. If just one bound is given, nothing is
        // filled and the generic message is returned.
        if (minSize == null && maxSize == null)
        {
            switch (type)
            {
                case VariableDataType.Bool:
                    minSize = bool.FalseString;
                    maxSize = bool.TrueString;
                    break;
                case VariableDataType.Int8:
                    minSize = sbyte.MinValue.ToString();
                    maxSize = sbyte.MaxValue.ToString();
                    break;
                case VariableDataType.UInt8:
                    minSize = byte.MinValue.ToString();
                    maxSize = byte.MaxValue.ToString();
                    break;
                case VariableDataType.Int16:
                    minSize = short.MinValue.ToString();
                    maxSize = short.MaxValue.ToString();
                    break;
                case VariableDataType.UInt16:
                    minSize = ushort.MinValue.ToString();
                    maxSize = ushort.MaxValue.ToString();
                    break;
                case VariableDataType.Int32:
                    minSize = int.MinValue.ToString();
                    maxSize = int.MaxValue.ToString();
                    break;
                case VariableDataType.UInt32:
                    minSize = uint.MinValue.ToString();
                    maxSize = uint.MaxValue.ToString();
                    break;
                case VariableDataType.Int64:
                // String shares the Int64 bounds in this table.
                case VariableDataType.String:
                    minSize = long.MinValue.ToString();
                    maxSize = long.MaxValue.ToString();
                    break;
                case VariableDataType.UInt64:
                    minSize = ulong.MinValue.ToString();
                    maxSize = ulong.MaxValue.ToString();
                    break;
                case VariableDataType.Float:
                    // The float bounds are widened to double before formatting, so the text is the
                    // double form of the float limits.
                    minSize = ((double)float.MinValue).ToString();
                    maxSize = ((double)float.MaxValue).ToString();
                    break;
                case VariableDataType.Double:
                    minSize = double.MinValue.ToString();
                    maxSize = double.MaxValue.ToString();
                    break;
                // Types without a case leave both bounds null, which leads to the generic message
                // below.
                default:
                    break;
            }
        }
        if (minSize != null && maxSize != null)
        {
            // Both bounds are passed as arguments to the range entry of the language root.
            return root["CMS.Plugin.RuntimeVariable:Errors:WriteVariableWithRange", minSize, maxSize];
        }
        return root["CMS.Plugin.RuntimeVariable:Errors:WriteVariable"];
    }

}
