using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

/// <summary>
/// broadcast the message to every connected client.
/// </summary>
public sealed class WebSocketBroadcaster
{
    /// <summary>
    /// All actively connected Sockets
    /// </summary>
    public static List<ClientSocket> Connections = new List<ClientSocket>();

    /// <summary>
    /// Checks to see if we have any clients
    /// </summary>
    /// <returns>True if open connections, false if not</returns>
    public static bool HasConnections()
    {
        // container needs to be locked when enumerating
        lock (WebSocketBroadcaster.Connections)
        {
            return WebSocketBroadcaster.Connections.Count > 0;
        }
    }

    /// <summary>
    /// Adds the socket.
    /// </summary>
    /// <param name="connection">The socket.</param>
    public static void AddConnection(ClientSocket connection)
    {
        // container needs to be locked when enumerating
        lock (WebSocketBroadcaster.Connections)
        {
            WebSocketBroadcaster.Connections.Add(connection);
        }
    }

    /// <summary>
    /// Removes the socket.
    /// </summary>
    /// <param name="connection">The socket.</param>
    public static void RemoveConnection(ClientSocket connection)
    {
        // container needs to be locked when enumerating
        lock (WebSocketBroadcaster.Connections)
        {
            WebSocketBroadcaster.Connections.Remove(connection);
        }
    }

    /// <summary>
    /// Sends the message to all sockets.
    /// </summary>
    /// <param name="text">The message.</param>
    public static async Task BroadcastTextAsync(string text)
    {
        // Null or empty text is never sent.
        if (!string.IsNullOrEmpty(text))
        {
            ClientSocket[] socketsArray;
            // container needs to be locked when copying
            lock (WebSocketBroadcaster.Connections)
            {
                // Sending works on a copy taken under the lock, so sockets may connect or
                // disconnect during the awaits without disturbing the enumeration.
                socketsArray = WebSocketBroadcaster.Connections.ToArray();
            }
            var messageBytes = Encoding.UTF8.GetBytes(text);

            foreach (var connection in socketsArray)
            {
                // Sends run one after another, so a slow client delays the rest. An exception from
                // one send ends the broadcast for the remaining clients.
                await connection.SendText(messageBytes, true);
            }
        }
    }
}
