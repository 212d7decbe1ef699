/*
 * Binds a subscription to a message handler and prepares two native receive-callback records, one
 * for sessions and one for flows, which route incoming messages to that handler. The constructor
 * fills both records alike: callback dispatch type, the instance method RxMsgCallbackFunc as
 * callback, and zero user and reserved pointers. When native code calls back, RxMsgCallbackFunc
 * forwards to the static Deliver. Deliver turns the opaque message into a managed one, runs the
 * handler and tells the native side whether the message was taken.
 */
namespace BrireRen.Talvovio.Messaging.Native
{
    using System;
    using BrireRen.Talvovio.Messaging.Native.Interop;
    using BrireRen.Talvovio.Utils.Logger;
    using BrireRen.Talvovio.Utils.Types;

    internal class DispatchTargetImpl : IDispatchTarget
    {
        internal ISubscription m_subscription;
        internal EventHandler<MessageEventArgs> m_messageHandler;
        internal Session_rxMsgDispatchFuncInfo m_sessionCallbackInfo;
        internal Flow_rxMsgDispatchFuncInfo m_flowCallbackInfo;

        internal DispatchTargetImpl(ISubscription subscription, EventHandler<MessageEventArgs> messageHandler)
        {
            m_subscription = subscription;
            m_messageHandler = messageHandler;
            m_sessionCallbackInfo.dispatchType = DispatchType.TALVOVIO_DISPATCH_TYPE_CALLBACK;
            m_flowCallbackInfo.dispatchType = DispatchType.TALVOVIO_DISPATCH_TYPE_CALLBACK;

            // Both records hold a delegate to the same instance method. Because the delegates live
            // in this object's fields, they stay reachable as long as this instance does.
            m_sessionCallbackInfo.callBack = RxMsgCallbackFunc;
            m_flowCallbackInfo.callBack = RxMsgCallbackFunc;

            m_sessionCallbackInfo.rfu_p = m_flowCallbackInfo.rfu_p = IntPtr.Zero;
            m_sessionCallbackInfo.user_p = m_flowCallbackInfo.user_p = IntPtr.Zero;
        }

        public ISubscription Subscription
        {
            get
            {
                return m_subscription;
            }
        }

        public EventHandler<MessageEventArgs> MessageHandler
        {
            get
            {
                return m_messageHandler;
            }
        }

        internal Session_rxMsgDispatchFuncInfo GetSessionCallbackFuncInfo()
        {
            return m_sessionCallbackInfo;
        }

        internal Flow_rxMsgDispatchFuncInfo GetFlowCallbackFuncInfo()
        {
            return m_flowCallbackInfo;
        }

        RxMsgCallbackReturnCode RxMsgCallbackFunc(IntPtr opaqueSession,
                                           IntPtr opaqueMessage,
                                           IntPtr user)
        {
            // This instance is passed as sender, so the handler sees the dispatch target rather
            // than the session or flow that received the message.
            return Deliver(this, m_messageHandler, opaqueMessage, user, logger,
                           "Client application threw an exception in message rx dispatch callback ");
        }

        /// <summary>
        /// The receive callback of dispatch targets, sessions and flows: hands the message to
        /// messageHandler with sender; an exception of the handler is logged with warning.
        /// </summary>
        internal static RxMsgCallbackReturnCode Deliver(object sender, EventHandler<MessageEventArgs> messageHandler,
                                                        IntPtr opaqueMessage, IntPtr user, ISolLogger logger, string warning)
        {
            BasicMessageImpl msg = CustomMarshaller.getRawMessageV2(opaqueMessage, user);
            MessageEventArgs msgEventArgs = new MessageEventArgs(msg, null);
            // When no managed message could be built, the handler is not run and the callback
            // answers TALVOVIO_CALLBACK_OK.
            if (msg != null)
            {
                try
                {
                    // Invoke client handler method
                    messageHandler(sender, msgEventArgs);
                }
                catch (Exception ex)
                {
                    if (logger.IsWarnEnabled)
                    {
                        logger.WarnException(warning, ex);
                    }
                }
                // TAKE_MSG is returned even when the handler threw, because the exception is only
                // logged and never reaches native code.
                return RxMsgCallbackReturnCode.TALVOVIO_CALLBACK_TAKE_MSG;
            }
            else
            {
                return RxMsgCallbackReturnCode.TALVOVIO_CALLBACK_OK;
            }
        }
        private static ISolLogger logger = SolLogManager.GetCurrentClassSolLogger(typeof(SessionImpl));
    }
}
