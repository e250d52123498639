using System.Collections.Concurrent;

namespace CMS.Unit.RuntimeValue;

/// <summary>
/// The connected clients.
/// </summary>
public class ClientInfoService
{
    private readonly ConcurrentDictionary<string, ClientInfo> clients = new();

    /// <summary>Raised when a client is registered.</summary>
    public event EventHandler<ClientChangedEventArgs>? ClientAdded;

    /// <summary>Every registered client.</summary>
    public IReadOnlyList<ClientInfo> GetAllClientInfo() => clients.Values.ToList();

    /// <summary>Registers a connected client and raises <see cref="ClientAdded"/>.</summary>
    public void Add(ClientInfo info)
    {
        if (clients.TryAdd(info.Id, info))
        {
            ClientAdded?.Invoke(this, new ClientChangedEventArgs(info));
        }
    }
}

/// <summary>
/// A connected client.
/// </summary>
public record ClientInfo(string Id);

/// <summary>
/// The client a change is about.
/// </summary>
public class ClientChangedEventArgs(ClientInfo info) : EventArgs
{
    /// <summary>The client.</summary>
    public ClientInfo Info { get; } = info;
}
