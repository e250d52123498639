// Stand-in for the outside library CMS.Framework.Expression (expression contracts), which no package
// registry serves. Only the members this unit calls.
namespace CMS.Framework.Expression
{
    /// <summary>A named, typed argument of an expression.</summary>
    public class ExpressionParameter(string name, Type type, object? value)
    {
        /// <summary>Name of the argument.</summary>
        public string Name { get; } = name;

        /// <summary>Type of the argument.</summary>
        public Type Type { get; } = type;

        /// <summary>Value of the argument.</summary>
        public object? Value { get; } = value;
    }

    /// <summary>A built expression.</summary>
    public interface IExpression
    {
        /// <summary>The expression text it was built from.</summary>
        string Source { get; }

        /// <summary>Runs the expression with the given arguments.</summary>
        object? Execute(params ExpressionParameter[] parameters);
    }
}

namespace CMS.Framework.Expression.Abstractions
{
    /// <summary>Prepares, inspects and builds expressions.</summary>
    public interface IExpressionInterpreter
    {
        /// <summary>Rewrites the calls of provider functions into their provider's form.</summary>
        string PrepareExpression(string expression, IServiceProvider serviceProvider);

        /// <summary>The variable names an expression reads, in order and once each.</summary>
        IReadOnlyList<string> DetectParameter(string expression, IServiceProvider serviceProvider);

        /// <summary>Builds an expression with a result of <paramref name="returnType"/>.</summary>
        IExpression Build(string expression, Type returnType, params ExpressionParameter[] parameters);
    }

    /// <summary>Provides a set of functions to expressions, under its <see cref="Name"/>.</summary>
    public interface IExpressionFunctionProvider
    {
        /// <summary>Name the function context is reached by.</summary>
        string Name { get; }

        /// <summary>The object whose methods are the functions.</summary>
        object GetFunctionContext();

        /// <summary>The variable names a call of a function reads.</summary>
        string[] DetectFunctionParameter(string funtion, string functionSegment, IServiceProvider serviceProvider);

        /// <summary>The name a call of a function is rewritten to.</summary>
        string PrepareFunction(string function, string functionSegment, IServiceProvider serviceProvider);
    }
}

namespace CMS.Framework.Expression.Attributes
{
    /// <summary>Describes an expression function.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class FunctionDescriptionAttribute(string type) : Attribute
    {
        /// <summary>The kind of function.</summary>
        public string Type { get; } = type;

        /// <summary>Whether the function is left out of listings.</summary>
        public bool Hidden { get; set; }

        /// <summary>What the function does.</summary>
        public string? Comment { get; set; }

        /// <summary>An example call.</summary>
        public string? Example { get; set; }
    }

    /// <summary>Describes a parameter of an expression function.</summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class ParameterDescriptionAttribute(string description) : Attribute
    {
        /// <summary>What the parameter is.</summary>
        public string Description { get; } = description;
    }
}
