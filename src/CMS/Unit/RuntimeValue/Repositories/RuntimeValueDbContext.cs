using System.Text.Json;
using CMS.Unit.RuntimeValue.Models.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace CMS.Unit.RuntimeValue.Repositories;

/// <summary>
/// The saved exit values (<see cref="VarData"/>); the Id is the variable's, and the client values are
/// stored as JSON text.
/// </summary>
public class RuntimeValueDbContext(DbContextOptions<RuntimeValueDbContext> options) : DbContext(options)
{
    /// <summary>The saved exit values.</summary>
    public DbSet<VarData> VarData => Set<VarData>();

    /// <inheritdoc/>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        var entity = modelBuilder.Entity<VarData>();
        entity.Property(x => x.Id).ValueGeneratedNever();
        entity.Property(x => x.ExitClientValue).HasConversion(
            x => JsonSerializer.Serialize(x, JsonSerializerOptions.Default),
            x => JsonSerializer.Deserialize<Dictionary<string, string?>>(x, JsonSerializerOptions.Default),
            new ValueComparer<Dictionary<string, string?>?>(
                (a, b) => JsonSerializer.Serialize(a, JsonSerializerOptions.Default) == JsonSerializer.Serialize(b, JsonSerializerOptions.Default),
                x => JsonSerializer.Serialize(x, JsonSerializerOptions.Default).GetHashCode(),
                x => x == null ? null : new Dictionary<string, string?>(x)));
    }
}
