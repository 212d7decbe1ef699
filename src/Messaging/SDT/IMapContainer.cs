using System;
using System.Collections.Generic;

namespace BrireRen.Talvovio.Messaging.SDT
{
    /// <summary>
    /// A container of named fields. Add* writes a field, Get* reads one by name (a missing name
    /// throws FieldNotFoundException), and GetNext walks the fields in order. Most integer types
    /// travel in a wider signed .NET type (INT8 as Int16, UINT32 as Int64, UINT64 as Int64).
    /// </summary>
    public interface IMapContainer : ISDTContainer
    {
        void DeleteField(string name);
        ISDTField GetField(string name);
        KeyValuePair<string, ISDTField> GetNext();
        void AddBool(string name, bool value);
        void AddUInt8(string name, byte value);
        void AddInt8(string name, Int16 value);
        void AddUInt16(string name, Int32 value);
        void AddInt16(string name, Int16 value);
        void AddUInt32(string name, Int64 value);
        void AddInt32(string name, Int32 value);
        void AddInt64(string name, Int64 value);
        void AddUInt64(string name, Int64 value);
        void AddChar(string name, char value);
        void AddFloat(string name, float value);
        void AddDouble(string name, double value);
        void AddString(string name, string value);
        void AddDestination(string name, IDestination destination);
        void AddByteArray(string name, byte[] values);
        void AddNull(string name);
        void AddSmfMsg(string name, ISmfMessage message);
        void AddUnknownField(string name, IUnknownSDTField unknownField);
        void AddSDTContainer(string name, ISDTContainer container);
        bool GetBool(string name);
        byte GetUInt8(string name);
        Int16 GetInt8(string name);
        Int32 GetUInt16(string name);
        Int16 GetInt16(string name);
        Int64 GetUInt32(string name);
        Int32 GetInt32(string name);
        Int64 GetInt64(string name);
        Int64 GetUInt64(string name);
        char GetChar(string name);
        float GetFloat(string name);
        double GetDouble(string name);
        string GetString(string name);
        IDestination GetDestination(string name);
        byte[] GetByteArray(string name);
        void GetNull(string name);
        ISmfMessage GetSmfMsg(string name);
        IMapContainer GetMap(string name);
        IStreamContainer GetStream(string name);
        IMapContainer CreateMap(string name);
        IStreamContainer CreateStream(string name);
    }
}
