using System;

namespace BrireRen.Talvovio.Messaging.SDT
{
    /// <summary>
    /// A container of fields in order. Add* appends a field; Get* and GetNext read the next one.
    /// Most integer types travel in a wider signed .NET type (INT8 as Int16, UINT32 as Int64).
    /// </summary>
    public interface IStreamContainer : ISDTContainer
    {
        void AddBool(bool value);
        void AddUInt8(byte value);
        void AddInt8(short value);
        void AddUInt16(int value);
        void AddInt16(short value);
        void AddUInt32(long value);
        void AddInt32(int value);
        void AddInt64(long value);
        void AddUInt64(long value);
        void AddChar(char value);
        void AddFloat(float value);
        void AddDouble(Double value);
        void AddString(String value);
        void AddDestination(IDestination destination);
        void AddByteArray(byte[] values);
        void AddNull();
        void AddSmfMsg(ISmfMessage message);
        void AddUnknownField(IUnknownSDTField unknownField);
        void AddSDTContainer(ISDTContainer container);
        bool GetBool();
        byte GetUInt8();
        short GetInt8();
        int GetUInt16();
        short GetInt16();
        long GetUInt32();
        int GetInt32();
        long GetInt64();
        long GetUInt64();
        char GetChar();
        float GetFloat();
        double GetDouble();
        String GetString();
        IDestination GetDestination();
        byte[] GetByteArray();
        void GetNull();
        ISmfMessage GetSmfMsg();
        ISDTField GetNext();
        IMapContainer GetMap();
        IStreamContainer GetStream();
        IMapContainer CreateMap();
        IStreamContainer CreateStream();
    }
}
