// The host application's part: composes the unit with a service collection, loads a cell's variables,
// writes through the root adapter and saves the exit values to a SQLite file (a second run starts
// from them).
using Ao.Lang;
using CMS.Framework.Expression;
using CMS.Framework.Expression.Abstractions;
using CMS.Framework.Variable;
using CMS.Framework.Variable.VariableConfig;
using CMS.Unit.RuntimeValue;
using CMS.Unit.RuntimeValue.Abstractions;
using CMS.Unit.RuntimeValue.Models;
using CMS.Unit.RuntimeValue.Models.Entities;
using CMS.Unit.RuntimeValue.Repositories;
using CMS.Unit.Variable.Abstractions;
using CMS.Unit.Variable.Models.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SiotServer;
using WELDEREX.Unit.RuntimeValue;

// Builds one variable row. Config is typed as object, so each kind hands in its own config class.
// Id is what saved exit-value rows are matched on; Runs is read back by Id 3 below.
VarTag Tag(int id, string name, VariableDataType type, VariableType kind, object config) => new() { Id = id, Name = name, DataType = type, Type = kind, Config = config };
// Eight variables covering inner, system, expression, IO mapping and Siot kinds. Limit is the one
// given a read-only mode, and Setpoint is the one name the SiotServerStandIn is built with.
var tags = new List<VarTag>
{
    Tag(1, "Speed", VariableDataType.Int32, VariableType.Inner, new InnerVariableConfig { InitType = InitValueType.User, SetValue = "100", ReadWriteMode = ReadWriteMode.Readwrite }),
    Tag(2, "Limit", VariableDataType.Int32, VariableType.Inner, new InnerVariableConfig { InitType = InitValueType.User, SetValue = "200", ReadWriteMode = ReadWriteMode.Redaonly }),
    Tag(3, "Runs", VariableDataType.Int32, VariableType.Inner, new InnerVariableConfig { InitType = InitValueType.BackgroundHisValue, ReadWriteMode = ReadWriteMode.Readwrite }),
    Tag(4, "Mode", VariableDataType.String, VariableType.System, new InnerVariableConfig { ReadWriteMode = ReadWriteMode.Readwrite }),
    Tag(5, "SpeedX2", VariableDataType.Int32, VariableType.ExpressionVariable, new ExpressionVariableConfig { Expression = "Speed * 2" }),
    Tag(6, "SpeedDelta", VariableDataType.Int32, VariableType.ExpressionVariable, new ExpressionVariableConfig { Expression = "DIFFLAST(\"Speed\")" }),
    Tag(7, "SpeedPoint", VariableDataType.Int32, VariableType.IoVariable, new MappingVariableConfig { MappingVariable = "Speed", ReadWriteMode = ReadWriteMode.Normal }),
    Tag(8, "Setpoint", VariableDataType.Int16, VariableType.Siot, new IOVariableConfig { ReadWriteMode = ReadWriteMode.Input, Zoom = 0.1, Digit = 1, ReadWriteRule = ReadWriteRule.RoundToZero }),
};

// SiotServerStandIn is registered as an instance, and ISiotRemote resolves to that same object, so
// what is written to it shows in server.Tags. The DbContext and repository are scoped, so code
// outside a scope must open one, as Saved does.
var services = new ServiceCollection()
    .AddLogging(x => x.AddConsole().SetMinimumLevel(LogLevel.Warning))
    .AddSingleton<IVariableDataCachePool, VariableDataCachePool>()
    .AddSingleton(sp => sp.GetRequiredService<IVariableDataCachePool>().Default)
    .AddSingleton<IVariableDataSnapshotCache>(new VariableDataSnapshotCache(100))
    .AddSingleton<ClientInfoService>()
    .AddSingleton<IExpressionFunctionProvider, SnapshotCacheFunctionProvider>()
    .AddSingleton<IExpressionInterpreter, ExpressionInterpreter>()
    .AddSingleton<IVariableQueryService>(new VariableQueryService(tags))
    .AddSingleton(new SiotServerStandIn(["Setpoint"]))
    .AddSingleton<ISiotRemote>(sp => sp.GetRequiredService<SiotServerStandIn>())
    .AddDbContext<RuntimeValueDbContext>(x => x.UseSqlite("Data Source=runtime-values.db"))
    .AddScoped<IVarDataRepository, VarDataRepository<RuntimeValueDbContext>>()
    .AddSingleton<VariableTypeDeterminer>()
    .BuildServiceProvider();

// Reads every saved exit-value row in its own scope. EnsureCreated makes the SQLite file and
// schema when they are missing, and ToArray pulls the rows out untracked before the scope disposes
// the context.
VarData[] Saved()
{
    using var scope = services.CreateScope();
    var db = scope.ServiceProvider.GetRequiredService<RuntimeValueDbContext>();
    db.Database.EnsureCreated();
    return db.VarData.AsNoTracking().ToArray();
}

var pool = services.GetRequiredService<IVariableDataCachePool>();
var server = services.GetRequiredService<SiotServerStandIn>();
var root = services.GetRequiredService<VariableTypeDeterminer>();
// These texts are used only to word the range error of the refused Siot write. AddJsonFile is not
// marked optional here, so a missing Langs/en-US.json file fails at Build.
var texts = new LanguageRoot(new ConfigurationBuilder().AddJsonFile(Path.Combine(AppContext.BaseDirectory, "Langs", "en-US.json")).Build());
services.GetRequiredService<ClientInfoService>().Add(new ClientInfo("panel-1"));

// Shows each loaded name in order, with its value and quality taken from the Default cache only. A
// name with nothing in that cache prints (none).
void PrintValues(string title)
{
    Console.WriteLine(title);
    foreach (var name in root.AllTags.Keys.Order())
    {
        var value = pool.Default.Raws.GetValueOrDefault(name);
        Console.WriteLine($"  {name,-11}= {value?.Value ?? "(none)",-8} {value?.DataQuality}");
    }
    Console.WriteLine($"  IoT server holds: {string.Join(", ", server.Tags.Select(x => $"{x.Key}={x.Value ?? "(none)"}"))}");
}

// Sends one name through the root adapter, then prints the merged code and each name's quality.
// Content is assumed non-null.
async Task Write(string title, string name, object value)
{
    var result = await root.WriteVariableAsync(new Dictionary<string, object?> { [name] = value });
    Console.WriteLine($"{title}: {name} = {value} -> {result.Code} {string.Join(", ", result.Content!.Select(x => $"{x.Key}:{x.Value}"))}");
}

var saved = Saved();
Console.WriteLine(saved.Length == 0 ? "No saved exit values: first run." : $"Saved exit values: {string.Join(", ", saved.Select(x => $"#{x.Id}={x.ExitValue}"))}");
// The rows read before LoadAsync are handed to it, so the load starts from the last run's exit
// values.
await root.LoadAsync(new VariableTypeDeterminerLoadParams(tags, saved));
PrintValues($"Loaded {root.AllTags.Count} variables:");

// The run counter goes on from the value the last run saved.
var runs = root.ToValue("Runs", saved.FirstOrDefault(x => x.Id == 3)?.ExitValue ?? "0") as int? ?? 0;
// When the saved text gives no int, the count starts from 0. A first run writes 1, and a run after
// a saved 1 writes 2.
await Write("Count the run", "Runs", runs + 1);
await Write("Write inner", "Speed", 120);
await Write("Write IO point", "SpeedPoint", 150);
await Write("Write SIOT", "Setpoint", 12.34);
await Write("Write system", "Mode", "auto");
PrintValues("After the writes:");

await Write("Refused (read-only)", "Limit", 1);
// Written directly rather than through Write so that CheckResults can be reached. Indexing it with
// Setpoint assumes the write returned a check for that name; its Min and Max word the message.
var illegal = await root.WriteVariableAsync(new Dictionary<string, object?> { ["Setpoint"] = 5000 });
var check = illegal.CheckResults!["Setpoint"];
Console.WriteLine($"Illegal SIOT write: Setpoint = 5000 -> {illegal.Content!["Setpoint"]}: {SiotWriterError.GetErrorString(texts, VariableDataType.Int16, check.Min?.ToString()!, check.Max?.ToString()!)}");

// Per the root adapter's contract, unloading saves the exit values. Saved then reads them back,
// and the next run loads them.
await root.UnloadAsync();
Console.WriteLine($"Unloaded; saved exit values: {string.Join(", ", Saved().Select(x => $"#{x.Id}={x.ExitValue}"))}");
