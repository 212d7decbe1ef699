using System;
using System.Collections.Generic;
using System.Threading;

namespace BrireRen.Talvovio.Utils.Types
{
    /// <summary>
    /// A FIFO queue whose readers can wait for an item. Once closed, it takes no more items;
    /// readers still get what it holds, then null, or the exception it was closed with.
    /// </summary>
    internal class BlockingQueue<T> where T : class
    {
        private readonly Queue<T> m_queue = new Queue<T>();
        private readonly object m_lock = new object();
        private bool m_closed = false;
        private Exception m_closeException;

        public int Count
        {
            get
            {
                lock (m_lock)
                {
                    return m_queue.Count;
                }
            }
        }

        /// <summary>
        /// Throws InvalidOperationException once the queue is closed.
        /// </summary>
        public void Enqueue(T item)
        {
            lock (m_lock)
            {
                if (m_closed)
                {
                    throw new InvalidOperationException("Queue is closed");
                }
                m_queue.Enqueue(item);
                Monitor.PulseAll(m_lock);
            }
        }

        /// <summary>
        /// Waits up to timeoutMs (a negative value waits without limit) for an item, and throws
        /// QueueTimeoutException when none came.
        /// </summary>
        public T Dequeue(int timeoutMs)
        {
            lock (m_lock)
            {
                long deadline = Environment.TickCount64 + timeoutMs;
                while (m_queue.Count == 0)
                {
                    if (m_closed)
                    {
                        return ClosedAndEmpty();
                    }
                    int wait = Timeout.Infinite;
                    if (timeoutMs >= 0)
                    {
                        wait = (int)Math.Max(0, deadline - Environment.TickCount64);
                        if (wait == 0)
                        {
                            throw new QueueTimeoutException();
                        }
                    }
                    Monitor.Wait(m_lock, wait);
                }
                return m_queue.Dequeue();
            }
        }

        /// <summary>
        /// Returns null when the queue holds nothing.
        /// </summary>
        public T DequeueNoWait()
        {
            lock (m_lock)
            {
                if (m_queue.Count > 0)
                {
                    return m_queue.Dequeue();
                }
                return m_closed ? ClosedAndEmpty() : null;
            }
        }

        public bool HasMore()
        {
            lock (m_lock)
            {
                return m_queue.Count > 0;
            }
        }

        public void Close()
        {
            lock (m_lock)
            {
                m_closed = true;
                Monitor.PulseAll(m_lock);
            }
        }

        /// <summary>
        /// Readers that find the queue empty from now on get this exception thrown.
        /// </summary>
        public void Close(Exception closeException)
        {
            lock (m_lock)
            {
                m_closeException = closeException;
                m_closed = true;
                Monitor.PulseAll(m_lock);
            }
        }

        private T ClosedAndEmpty()
        {
            if (m_closeException != null)
            {
                throw m_closeException;
            }
            return null;
        }
    }
}
