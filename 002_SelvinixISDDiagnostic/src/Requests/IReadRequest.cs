/*
 * A request that produces a ReadRequestPacket for the service's read methods.
 */
using Selvinix.ISD.Diagnostic.Structures;

namespace Selvinix.ISD.Diagnostic.Requests
{
    public interface IReadRequest : IRequest
    {
        ReadRequestPacket GetPacket();
    }
}
