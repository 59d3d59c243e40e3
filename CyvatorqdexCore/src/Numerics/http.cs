using System.Collections.Generic;

using Cyvator.qdex.Core.Communications;
using Unity;

namespace Cyvator.qdex.Core.Numerics
{
  /// <summary>
  /// Implements the interface to http clients.
  /// </summary>
  public static class http
  {
    /// <summary>
    /// Keeps a list of all currently instantiated clients.
    /// </summary>
    private static List<IQRestClient> clients = new List<IQRestClient>();

    /// <summary>
    /// Creates a new client.
    /// </summary>
    public static IQRestClient createClient()
    {
      // The client comes from the container, so the registration decides the concrete type. Each
      // client created here is recorded so that destroyAllClients can dispose it later.
      IQRestClient client = QContext.Container.Resolve<IQRestClient>();

      // The client list is static and shared by all callers, so every access to it locks on the
      // list itself.
      lock (clients)
        clients.Add(client);

      return client;
    }

    /// <summary>
    /// Creates a new object content in a multipart http call.
    /// </summary>
    public static QHttpContent createObjectContent(IQTabularData value, string name = null, string fileName = null)
    {
      return new QHttpContent(value, name, fileName);
    }

    /// <summary>
    /// Creates a new byte content in a multipart http call.
    /// </summary>
    public static QHttpContent createByteContent(byte[] value, string name = null, string fileName = null)
    {
      return new QHttpContent(value, name, fileName);
    }

    /// <summary>
    /// Creates a new string content in a multipart http call.
    /// </summary>
    public static QHttpContent createStringContent(string value, string name = null, string fileName = null)
    {
      return new QHttpContent(value, name, fileName);
    }

    /// <summary>
    /// Destroys a client; all resources are freed up.
    /// </summary>
    public static void destroyClient(IQRestClient client)
    {
      if (client != null)
      {
        // The client is removed under the lock before it is disposed, so a later destroyAllClients
        // does not dispose it a second time.
        lock (clients)
          clients.Remove(client);

        client.Dispose();
        client = null;
      }
    }

    /// <summary>
    /// Destroys all clients.
    /// </summary>
    public static void destroyAllClients()
    {
      lock (clients)
      {
        // Disposal runs inside the lock, so a concurrent createClient waits until every client is
        // disposed and the list is empty.
        foreach (IQRestClient client in clients)
          client.Dispose();
        clients.Clear();
      }
    }
  }
}
