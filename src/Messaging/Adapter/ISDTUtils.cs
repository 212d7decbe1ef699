/*
 * Declares the structured-data operations that SDTUtils forwards to: reading and writing a
 * message's text, reading or attaching its container, and creating map and stream containers,
 * either inside a message or standalone with a buffer size.
 */
using BrireRen.Talvovio.Messaging.SDT;

namespace BrireRen.Talvovio.Messaging.Adapter
{
    /// <summary>
    /// What SDTUtils forwards to; implemented by SDTUtilsImpl.
    /// </summary>
    internal interface ISDTUtils
    {
        string GetText(IMessage message);

        void SetText(IMessage message, string text);

        ISDTContainer GetContainer(IMessage message);

        IMapContainer CreateMap(IMessage message, int initialSize);

        IStreamContainer CreateStream(IMessage message, int initialSize);

        IStreamContainer CreateStream(int bufferSize);

        IMapContainer CreateMap(int bufferSize);

        void SetSDTContainer(IMessage msg, ISDTContainer container);

        SDKErrorInfo GetLastSDKErrorInfo();
    }
}
