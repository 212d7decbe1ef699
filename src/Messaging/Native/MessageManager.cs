/*
 * Tags outgoing BasicMessageImpl instances with a long message id and maps that id to the caller's
 * correlation key, so the key can be looked up by id and later released. TagMsgAtomically assigns
 * the id and registers it in one step under m_mapLock; ReleaseMsg removes it.
 */
using System.Collections.Generic;
using BrireRen.Talvovio.Utils.Logger;

namespace BrireRen.Talvovio.Messaging.Native
{
   internal class MessageManager
   {

      

      private long m_nextMessageId = 0;
      private object m_mapLock = new object();
      private Dictionary<long, object> m_internalMap = new Dictionary<long, object>();
      internal static BasicMessageImpl CreateBasicMessage()
      {
         return new BasicMessageImpl();
      }

      internal object GetCorrelationKeyForMsgId(long internalMessageId)
      {
         lock (m_mapLock)
         {
            // Returns null both for an unknown id and for an id registered with a null key.
            if (!m_internalMap.ContainsKey(internalMessageId))
            {
               return null;
            }
            else
            {
               return m_internalMap[internalMessageId];
            }
         }
      }
      internal long TagMsgAtomically(BasicMessageImpl msg, object correlationKey)
      {
         lock (m_mapLock)
         {
            long messageId = NextId();
            msg.InternalMessageId = messageId;
            m_internalMap.Add(messageId, correlationKey);
            return messageId;
         }
      }

      /// <summary>
      /// An unknown id is logged as an error and otherwise ignored.
      /// </summary>
      internal void ReleaseMsg(long internalMessageId)
      {
         lock (m_mapLock)
         {
            object correlationKey;
            try
            {
               correlationKey = m_internalMap[internalMessageId];
            }
            catch (KeyNotFoundException e)
            {
               if (logger.IsErrorEnabled)
               {
                  logger.ErrorException("That's not expected", e);
               }
               return;
            }
            m_internalMap.Remove(internalMessageId);
         }
      }

      /// <summary>
      /// Post-increment, so the first id is 0; TagMsgAtomically calls it inside m_mapLock so each
      /// tagged message gets a distinct id.
      /// </summary>
      internal long NextId()
      {
         return m_nextMessageId++;
      }
      #region PrivateVariables

      private static readonly ISolLogger logger = SolLogManager.GetCurrentClassSolLogger(typeof(MessageManager));
      #endregion
   }
}
