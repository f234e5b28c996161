/*
 * A request that produces a WriteRequestPacket, sent through SendRequestAsync.
 */
using Selvinix.ISD.Diagnostic.Structures;

namespace Selvinix.ISD.Diagnostic.Requests
{
    public interface IWriteRequest : IRequest
    {
        WriteRequestPacket GetPacket();
    }
}
