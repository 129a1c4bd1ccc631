/*
 * Implemented by ArtistsType and Song to emit their records as byte lists.
 */
using System.Collections.Generic;

namespace GatewayDataBase
{
    public interface IGateWayByteStream
    {
        List<byte> ToGateWayByteStream();
    }
}
