// Stands in for the Silverlight runtime's socket policy setting; the BCL's own sockets do the work, and no
// policy is fetched here.
using System.Runtime.CompilerServices;

namespace System.Net.Sockets
{
    public enum SocketClientAccessPolicyProtocol
    {
        Tcp,
        Http
    }

    public static class SocketClientAccessPolicyExtensions
    {
        private static readonly ConditionalWeakTable<SocketAsyncEventArgs, object> Protocols =
            new ConditionalWeakTable<SocketAsyncEventArgs, object>();

        extension(SocketAsyncEventArgs args)
        {
            public SocketClientAccessPolicyProtocol SocketClientAccessPolicyProtocol
            {
                get
                {
                    object protocol;
                    return Protocols.TryGetValue(args, out protocol) ? (SocketClientAccessPolicyProtocol)protocol : SocketClientAccessPolicyProtocol.Tcp;
                }
                set { Protocols.AddOrUpdate(args, value); }
            }
        }
    }
}
