using Ixmeno.Logging;
using System;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace Ixmeno.Network;

partial class NetworkMessenger
{
    //matches [<host>]:<port>
    static readonly Regex IPV6_WITH_PORT_RE = new("^(\\[.+\\]):([^:]+)$", RegexOptions.Compiled);

    // matches <host>:<port>
    static readonly Regex HOST_WITH_PORT_RE = new("^([^:]+):([^:]+)$", RegexOptions.Compiled);

    /// <summary>
    /// Returns null instead of throwing when throwOnBindError is false. The caller then records
    /// port 0 for that address family.
    /// </summary>
    private static UdpClient? BindUdpClient(AddressFamily addressFamily, int port, bool throwOnBindError)
    {
        try
        {
            // Bind the UDP client.
            return new(port, addressFamily);
        }
        catch (Exception ex) when (!throwOnBindError)
        {
            // throwOnBindError is off, so log the exception and move on
            Logger.Log(ex.ToString());
            return null;
        }
    }
}
