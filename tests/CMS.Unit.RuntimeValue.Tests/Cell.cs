/*
 * Builds the unit's services the way the host wires them, over an in-memory SQLite database and
 * the in-memory SiotServerStandIn. It also gives tests shortcuts to load tags, write a name, read
 * the default cache and read back saved VarData rows. The tag factories give each VarTag a
 * process-wide increasing Id, so saved rows and seed rows can be matched to tags. A test
 * constructs a Cell, calls LoadAsync, then reads or writes. Dispose tears down the provider before
 * closing the connection.
 */
using CMS.Framework.Expression;
using CMS.Framework.Expression.Abstractions;
using CMS.Framework.Variable;
using CMS.Framework.Variable.VariableConfig;
using CMS.Unit.RuntimeValue.Abstractions;
using CMS.Unit.RuntimeValue.Models;
using CMS.Unit.RuntimeValue.Models.Entities;
using CMS.Unit.RuntimeValue.Repositories;
using CMS.Unit.Variable.Abstractions;
using CMS.Unit.Variable.Models.Entities;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using SiotServer;
using WELDEREX.Unit.RuntimeValue;

namespace CMS.Unit.RuntimeValue.Tests;

/// <summary>
/// A cell composed as the host composes it: real caches, interpreter, IoT server stand-in and the
/// VarData schema on an in-memory SQLite database.
/// </summary>
internal sealed class Cell : IDisposable
{
    /// <summary>
    /// An in-memory SQLite database exists only while its connection is open. This one connection
    /// is opened in the constructor and shared by every context; closing it would drop the schema
    /// and every row.
    /// </summary>
    private readonly SqliteConnection connection = new("DataSource=:memory:");
    private readonly IReadOnlyList<VarTag> tags;

    /// <summary>
    /// By default the IoT server knows exactly the tags of type Siot. The other constructor lets a
    /// test give the server a different list of names.
    /// </summary>
    public Cell(params VarTag[] tags) : this(tags, tags.Where(x => x.Type == VariableType.Siot).Select(x => x.Name))
    {
    }

    /// <summary>A cell whose IoT server knows the tags <paramref name="serverTags"/>.</summary>
    public Cell(VarTag[] tags, IEnumerable<string> serverTags)
    {
        this.tags = tags;
        connection.Open();
        // The pool's Default cache is registered as its own singleton, so code that asks for that
        // cache and code that goes through the pool share one instance. ISiotRemote resolves to
        // the same SiotServerStandIn singleton that Server returns, so tests can inspect
        // Server.Tags after a write.
        var services = new ServiceCollection()
            .AddSingleton(typeof(ILogger<>), typeof(NullLogger<>))
            .AddSingleton<IVariableDataCachePool, VariableDataCachePool>()
            .AddSingleton(sp => sp.GetRequiredService<IVariableDataCachePool>().Default)
            .AddSingleton<IVariableDataSnapshotCache>(new VariableDataSnapshotCache(100))
            .AddSingleton<ClientInfoService>()
            .AddSingleton<IExpressionFunctionProvider, SnapshotCacheFunctionProvider>()
            .AddSingleton<IExpressionInterpreter, ExpressionInterpreter>()
            .AddSingleton<IVariableQueryService>(new VariableQueryService(tags))
            .AddSingleton(new SiotServerStandIn(serverTags))
            .AddSingleton<ISiotRemote>(sp => sp.GetRequiredService<SiotServerStandIn>())
            .AddDbContext<RuntimeValueDbContext>(x => x.UseSqlite(connection))
            .AddScoped<IVarDataRepository, VarDataRepository<RuntimeValueDbContext>>()
            .AddSingleton<VariableTypeDeterminer>();
        Services = services.BuildServiceProvider();
        // The DbContext is scoped, so EnsureCreated runs inside a scope; it creates the VarData
        // schema once, on the shared connection.
        using var scope = Services.CreateScope();
        scope.ServiceProvider.GetRequiredService<RuntimeValueDbContext>().Database.EnsureCreated();
    }

    public ServiceProvider Services { get; }

    /// <summary>
    /// VariableTypeDeterminer is a singleton, so Root always returns the same instance, and
    /// LoadAsync can be repeated on it, as the reload test does.
    /// </summary>
    public VariableTypeDeterminer Root => Services.GetRequiredService<VariableTypeDeterminer>();

    public IVariableDataCachePool Pool => Services.GetRequiredService<IVariableDataCachePool>();

    public ClientInfoService Clients => Services.GetRequiredService<ClientInfoService>();

    public SiotServerStandIn Server => Services.GetRequiredService<SiotServerStandIn>();

    public IVariableDataSnapshotCache Snapshot => Services.GetRequiredService<IVariableDataSnapshotCache>();

    public async Task<VariableTypeDeterminer> LoadAsync(params VarData[] data)
    {
        // The VarData rows passed here, not the database, supply the saved exit values that
        // LastValue tags are seeded from.
        await Root.LoadAsync(new VariableTypeDeterminerLoadParams(tags, data));
        return Root;
    }

    /// <summary>The value the default cache holds for the name.</summary>
    public object? Cached(string name) => Pool.Default.Raws.GetValueOrDefault(name)?.Value;

    /// <summary>
    /// Wraps one name and value into the dictionary WriteVariableAsync takes; force is passed
    /// through unchanged.
    /// </summary>
    public Task<ReadWriteResult<IReadOnlyDictionary<string, DataQuality?>>> WriteAsync(string name, object? value, bool force = false)
        => Root.WriteVariableAsync(new Dictionary<string, object?> { [name] = value }, force: force);

    public async Task<VarData?> SavedAsync(int id)
    {
        using var scope = Services.CreateScope();
        // A fresh scope with AsNoTracking reads the row as stored by the unload, not an entity
        // tracked by another context. The result is null when no row has the id.
        return await scope.ServiceProvider.GetRequiredService<RuntimeValueDbContext>().VarData.AsNoTracking().SingleOrDefaultAsync(x => x.Id == id);
    }

    public void Dispose()
    {
        // The provider is disposed first so no context still uses the connection when it closes;
        // closing it discards the database.
        Services.Dispose();
        connection.Dispose();
    }

    /// <summary>
    /// Shared by all Cell instances and incremented with Interlocked, so tags built in different
    /// tests never share an Id; the third tag built in the process gets Id 3.
    /// </summary>
    private static int lastId;

    /// <summary>
    /// The defaults give a global, read-write inner tag seeded from setValue with
    /// InitValueType.User. kind lets tests build System tags with the same config type.
    /// </summary>
    public static VarTag Inner(string name, VariableDataType type, string? setValue, InitValueType init = InitValueType.User, ReadWriteMode mode = ReadWriteMode.Readwrite, VariableScopeType scope = VariableScopeType.Global, VariableType kind = VariableType.Inner)
        => Tag(name, type, kind, new InnerVariableConfig { InitType = init, SetValue = setValue, ReadWriteMode = mode }, scope);

    public static VarTag Expression(string name, VariableDataType type, string expression)
        => Tag(name, type, VariableType.ExpressionVariable, new ExpressionVariableConfig { Expression = expression });

    /// <summary>
    /// IO points are always Int32 and name their wired variable in MappingVariable. A null or empty
    /// name is accepted, so tests can build points the loader drops.
    /// </summary>
    public static VarTag Io(string name, string? wired, ReadWriteMode mode = ReadWriteMode.Normal)
        => Tag(name, VariableDataType.Int32, VariableType.IoVariable, new MappingVariableConfig { MappingVariable = wired, ReadWriteMode = mode });

    public static VarTag Siot(string name, VariableDataType type, IOVariableConfig? config)
        => Tag(name, type, VariableType.Siot, config);

    private static VarTag Tag(string name, VariableDataType type, VariableType kind, object? config, VariableScopeType scope = VariableScopeType.Global)
        => new() { Id = Interlocked.Increment(ref lastId), Name = name, DataType = type, Type = kind, ScopeType = scope, Config = config };
}
