/*
 * Lists file kinds stored as ushort, numbered from 0 in declared order.
 */
namespace GatewayDataBase
{
    public enum GateWayFileTypes : ushort
    {
        OTHER,
        PLAYLIST,
        MPEG2,
        MPEG3,
        MPEG4,
        OGG,
        AAC,
        WAW,
        INFOFILE,
    }
}
