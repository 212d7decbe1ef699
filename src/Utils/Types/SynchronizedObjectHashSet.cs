using System.Collections.Generic;

namespace BrireRen.Talvovio.Utils.Types
{
    /// <summary>
    /// A thread-safe set of objects. Its owners keep in it the objects whose delegates native code
    /// may still call, so that they stay reachable until removed.
    /// </summary>
    internal class SynchronizedObjectHashSet
    {
        private readonly HashSet<object> m_set = new HashSet<object>();

        public bool Add(object item)
        {
            lock (m_set)
            {
                return m_set.Add(item);
            }
        }

        public bool Remove(object item)
        {
            lock (m_set)
            {
                return m_set.Remove(item);
            }
        }

        public void Clear()
        {
            lock (m_set)
            {
                m_set.Clear();
            }
        }
    }
}
