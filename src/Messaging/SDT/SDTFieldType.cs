namespace BrireRen.Talvovio.Messaging.SDT
{
    /// <summary>
    /// The type of a container field. The native side reports field types with these numbers
    /// (SDTField_Struct.type), in the order of SDTMapContainerImpl's Add methods:
    /// 0 BOOL, 1 UINT8, 2 INT8, 3 UINT16, 4 INT16, 5 UINT32, 6 INT32, 7 INT64, 8 UINT64, 9 WCHAR,
    /// 10 FLOAT, 11 DOUBLE, 12 STRING, 13 DESTINATION, 14 BYTEARRAY, 15 NULL, 16 SMF_MESSAGE,
    /// 17 UNKNOWN, 18 MAP, 19 STREAM.
    /// </summary>
    public enum SDTFieldType
    {
        BOOL = 0,
        UINT8 = 1,
        INT8 = 2,
        UINT16 = 3,
        INT16 = 4,
        UINT32 = 5,
        INT32 = 6,
        INT64 = 7,
        UINT64 = 8,
        WCHAR = 9,
        FLOAT = 10,
        DOUBLE = 11,
        STRING = 12,
        DESTINATION = 13,
        BYTEARRAY = 14,
        NULL = 15,
        SMF_MESSAGE = 16,
        UNKNOWN = 17,
        MAP = 18,
        STREAM = 19
    }
}
