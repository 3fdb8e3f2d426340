/*
 * Exposes the base class's connections as a lazy sequence, with EnumerateBaseConnections pulling
 * each one from the base enumerator on demand.
 */
using System.Collections.Generic;

namespace Ixmeno.Network;

partial class NetworkMessenger
{
    #region IConnection members

    private IEnumerator<Connection> GetBaseEnumerator()
    {
        return base.GetEnumerator();
    }

    private IEnumerable<Connection> EnumerateBaseConnections()
    {
        var baseEnumerator = GetBaseEnumerator();
        while (baseEnumerator.MoveNext())
        {
            yield return baseEnumerator.Current;
        }
    }

    #endregion
}
