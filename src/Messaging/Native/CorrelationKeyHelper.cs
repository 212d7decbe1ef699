/*
 * Maps nonzero uint correlation ids to caller-supplied correlation keys.
 * CreateAndRegisterCorrelation hands out the next id and stores the key.
 * GetCorrelationKeyAndRelease later reads the id back from a session event's Correlation pointer,
 * returns the stored key and removes the entry. All map access takes m_mapLock.
 */
using System;
using System.Collections.Generic;
using BrireRen.Talvovio.Messaging.Native.Interop;
using BrireRen.Talvovio.Utils.Logger;
using BrireRen.Talvovio.Utils.Types;

namespace BrireRen.Talvovio.Messaging.Native
{
   internal class CorrelationKeyHelper
   {
      

      /// <summary>
      /// Last id handed out; 0 means none yet and is never used as an id.
      /// </summary>
      private uint m_lastCorrelationId = 0;
      private object m_mapLock = new object();
      private Dictionary<uint, object> m_internalMap = new Dictionary<uint, object>();
      /// <summary>
      /// True only for a nonzero id paired with a code other than TALVOVIO_OK or
      /// TALVOVIO_IN_PROGRESS.
      /// </summary>
      internal static bool ShouldReleaseCorrelationKey(ReturnCode rc, uint correlationId)
      {
         if (correlationId == 0) return false;
         if (ReturnCode.TALVOVIO_OK == rc || ReturnCode.TALVOVIO_IN_PROGRESS == rc) return false;
         return true;
      }

      internal uint CreateAndRegisterCorrelation(object correlationKey)
      {
         uint id;
         lock (m_mapLock)
         {
            //The key must never be 0.
            if (m_lastCorrelationId == SessionImpl.MAX_DTE_UNSUBSCRIBE_CORRELATION_ID)
            {
               // Resetting to 0 lets the pre-increment restart at 1, so ids run 1 to
               // SessionImpl.MAX_DTE_UNSUBSCRIBE_CORRELATION_ID and wrap; Dictionary.Add throws
               // ArgumentException if a wrapped id is still registered.
               m_lastCorrelationId = 0;
            }
            m_internalMap.Add(++m_lastCorrelationId, correlationKey);
            id = m_lastCorrelationId;
         }
         return id;
      }

      /// <summary>
      /// An unknown id is logged as an error and otherwise ignored, so releasing the same id twice
      /// only logs.
      /// </summary>
      internal void Release(uint id)
      {
         lock (m_mapLock)
         {
            object correlationKey;
            try
            {
               correlationKey = m_internalMap[id];
            }
            catch (KeyNotFoundException e)
            {
               if (logger.IsErrorEnabled)
               {
                  logger.ErrorException("That's not expected", e);
               }
               return;
            }
            m_internalMap.Remove(id);
         }
      }
      internal object GetCorrelationKey(uint id)
      {
         lock(m_mapLock)
         {
            if(!m_internalMap.ContainsKey(id))
            {
               return null;
            }
            else
            {
               return m_internalMap[id];
            }
         }
      }

      /// <summary>
      /// The lock is held across lookup and release, and C# locks are reentrant, so the nested
      /// calls run without another thread touching the entry in between. Only the eight listed
      /// events look up an id; any other event returns null.
      /// </summary>
      internal object GetCorrelationKeyAndRelease(Session_EventCallbackInfo sessionEventCallback)
      {
         lock (m_mapLock)
         {
            var correlationKey = (object)null;
            switch (sessionEventCallback.SessionEvent)
            {
               case SessionEvent.SubscriptionError: //Event with error code
               case SessionEvent.TEUnsubscribeError: //Event with error code
               case SessionEvent.TEUnsubscribeOk:
               case SessionEvent.ProvisionError:
               case SessionEvent.ProvisionOk:
               case SessionEvent.SubscriptionOk:
               case SessionEvent.ModifyPropertyOk:
               case SessionEvent.ModifyPropertyFail:
                  if (sessionEventCallback.Correlation != IntPtr.Zero)
                  {

                     // The pointer carries the id itself: a Correlation value of 5 yields id 5, as
                     // returned earlier by CreateAndRegisterCorrelation.
                     uint correlationId = (uint)(int)sessionEventCallback.Correlation;
                     var correlationKeyCandidate = GetCorrelationKey(correlationId);
                     // A null candidate, whether the id is unknown or its key was null, leaves the
                     // map unchanged.
                     if (correlationKeyCandidate != null)
                     {

                        correlationKey = correlationKeyCandidate;
                        Release(correlationId);
                     }
                  }
                  break;
               case SessionEvent.CanSend:
                  break;
               case SessionEvent.Reconnecting:
                  break;
               case SessionEvent.Reconnected:
                  break;
               case SessionEvent.VirtualRouterNameChanged:
                  break;
            }
            return correlationKey;
         }
      }

      #region Private Variables
      private static readonly ISolLogger logger = SolLogManager.GetCurrentClassSolLogger(typeof(CorrelationKeyHelper));
      #endregion

   }
}
