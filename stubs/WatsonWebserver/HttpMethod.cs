// Stand-in for the WatsonWebserver NuGet package: see Server.cs.

namespace WatsonWebserver
{
    /// <summary>
    /// The HTTP methods a route can be added for.
    /// </summary>
    public enum HttpMethod
    {
        GET,
        HEAD,
        PUT,
        POST,
        DELETE,
        PATCH,
        OPTIONS,
        TRACE,
        CONNECT
    }
}
