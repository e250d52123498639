// Stand-in for the outside library CMS.Framework.Expression (the interpreter), which no package registry
// serves. It hands parsing and running on to DynamicExpresso.Core.
using System.Globalization;
using System.Text.RegularExpressions;
using CMS.Framework.Expression.Abstractions;
using DynamicExpresso;

namespace CMS.Framework.Expression;

/// <summary>
/// Interprets expressions over variables. The function contexts of the providers are reached under
/// each provider's name (<c>snapshot.DIFFLAST("A")</c>), the built-in functions under <c>this</c>.
/// </summary>
public class ExpressionInterpreter(IEnumerable<IExpressionFunctionProvider> providers) : IExpressionInterpreter
{
    /// <summary>A call: an optional owner and a dot, a name, then an opening bracket.</summary>
    private static readonly Regex CallRegex = new(@"(?<![\w.])(?:(?<owner>[A-Za-z_]\w*)\s*\.\s*)?(?<name>[A-Za-z_]\w*)\s*\(", RegexOptions.Compiled);
    private static readonly Regex StringRegex = new(@"""(?:[^""\\]|\\.)*""", RegexOptions.Compiled);

    private readonly IExpressionFunctionProvider[] providers = providers.ToArray();
    private readonly ExpressionFunctions builtIns = new();

    /// <inheritdoc/>
    public string PrepareExpression(string expression, IServiceProvider serviceProvider)
    {
        // From the last call back, so the positions of the calls before it stay valid.
        foreach (var call in FindCalls(expression).Where(x => x.Owner is null).Reverse())
        {
            var provider = providers.FirstOrDefault(p => p.GetFunctionContext().GetType().GetMethods().Any(m => m.Name == call.Name));
            if (provider is null) continue;
            var segment = expression[call.Start..call.End];
            expression = expression[..call.Start] + provider.PrepareFunction(call.Name, segment, serviceProvider) + expression[call.NameEnd..];
        }
        return expression;
    }

    /// <inheritdoc/>
    public IReadOnlyList<string> DetectParameter(string expression, IServiceProvider serviceProvider)
    {
        var tags = FindCalls(expression)
            .SelectMany(call => providers.Where(p => p.Name == call.Owner)
                .SelectMany(p => p.DetectFunctionParameter(call.Name, expression[call.Start..call.End], serviceProvider)));
        return CreateInterpreter().DetectIdentifiers(expression).UnknownIdentifiers.Concat(tags).Distinct().ToList();
    }

    /// <inheritdoc/>
    public IExpression Build(string expression, Type returnType, params ExpressionParameter[] parameters)
    {
        var lambda = CreateInterpreter().Parse(expression, returnType, parameters.Select(x => new Parameter(x.Name, x.Type)).ToArray());
        return new BuiltExpression(expression, lambda);
    }

    private Interpreter CreateInterpreter()
    {
        var interpreter = new Interpreter();
        foreach (var provider in providers)
        {
            interpreter.SetVariable(provider.Name, provider.GetFunctionContext());
        }
        return interpreter.SetVariable("this", builtIns);
    }

    /// <summary>The calls in an expression, string literals left out: owner, name, where the call starts, where its name ends and where it ends.</summary>
    private static IEnumerable<(string? Owner, string Name, int Start, int NameEnd, int End)> FindCalls(string expression)
    {
        var masked = StringRegex.Replace(expression, m => new string(' ', m.Length));
        foreach (Match match in CallRegex.Matches(masked))
        {
            var depth = 0;
            var end = match.Index + match.Length - 1;
            for (; end < masked.Length; end++)
            {
                if (masked[end] == '(') depth++;
                else if (masked[end] == ')' && --depth == 0) break;
            }
            var owner = match.Groups["owner"];
            var name = match.Groups["name"];
            yield return (owner.Success ? owner.Value : null, name.Value, match.Index, name.Index + name.Length, Math.Min(end + 1, masked.Length));
        }
    }

    /// <summary>An expression parsed by DynamicExpresso; arguments are converted to the declared types.</summary>
    private sealed class BuiltExpression(string source, Lambda lambda) : IExpression
    {
        public string Source { get; } = source;

        public object? Execute(params ExpressionParameter[] parameters)
        {
            var values = lambda.DeclaredParameters
                .Select(d => ToType(parameters.FirstOrDefault(p => p.Name == d.Name)?.Value, d.Type))
                .ToArray();
            return lambda.Invoke(values);
        }

        private static object? ToType(object? value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            return value is null || target.IsInstanceOfType(value) ? value : Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }
}

/// <summary>
/// The built-in functions, reached as <c>this.NAME(...)</c>.
/// </summary>
public class ExpressionFunctions
{
    /// <summary>Truncates a value to the 15 significant digits a double holds.</summary>
    public decimal? TRUNC(decimal? value)
    {
        if (value is not decimal v || v == 0) return value;
        var digits = 14 - (int)Math.Floor(Math.Log10((double)Math.Abs(v)));
        if (digits >= 0) return Math.Round(v, Math.Min(digits, 28), MidpointRounding.ToZero);
        var scale = (decimal)Math.Pow(10, -digits);
        return Math.Truncate(v / scale) * scale;
    }
}
