/*
 * Exposes the consumer ids carried by a native message as a read-only IList<long>. Ids are not
 * copied up front: each index access reads one id from the message through MAdapter. Enumeration,
 * Contains, IndexOf and CopyTo all go through the indexer, so every visited element costs one
 * native call. Every mutating member throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using BrireRen.Talvovio.Utils.Types;

namespace BrireRen.Talvovio.Messaging.Native
{
    // This class holds a list of consumer ids gotten from a message object
    // methods return unbox longs
    // this list is by default unsettable using set and is immutable.
    internal class ConsumerIdList : IList<long>
    {
        /// <summary>
        /// Fixed at construction. It stays 0 when the message pointer is zero, so the list is then
        /// empty and enumeration never reaches the indexer.
        /// </summary>
        private int m_count;
        private IntPtr m_opaqueMessagePtr = IntPtr.Zero; // not owned by this instance

        /// <summary>
        /// The count is taken as given; nothing here checks it against the message.
        /// </summary>
        public ConsumerIdList(IntPtr opaqueMessagePtr, int count)
        {
            if (opaqueMessagePtr != IntPtr.Zero)
            {
                this.m_opaqueMessagePtr = opaqueMessagePtr;
                this.m_count = count;
            }
        }

        public IEnumerator<long> GetEnumerator()
        {
            int count = this.Count;
            for (int i = 0; i < count; i++)
            {
                yield return this[i];
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public bool Contains(long item)
        {
            return !(this.IndexOf(item) == -1);
        }

        public void CopyTo(long[] array, int arrayIndex)
        {
            if (arrayIndex < 0)
            {
                throw new ArgumentOutOfRangeException("arrayIndex is < 0");
            }
            if (array == null)
            {
                throw new System.ArgumentNullException("array");
            }
            // Space check: with a 5-element array, arrayIndex 2 and Count 4, 5 - 2 = 3 < 4, so
            // this throws before anything is written.
            if (array.Length - arrayIndex < this.Count)
            {
                throw new ArgumentOutOfRangeException("Not enough available space in array");
            }
            for (int i = 0; i < this.Count; i++)
            {
                array[arrayIndex + i] = this[i];
            }
        }

        public int Count
        {
            get
            {
                return this.m_count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Linear scan that returns the first matching position, so with ids {7, 9, 7} IndexOf(7)
        /// is 0. Each step is a native lookup.
        /// </summary>
        public int IndexOf(long item)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i] == item)
                {
                    return i;
                }

            }
            return -1;
        }

        public long this[int index]
        {
            get
            {
                long consumerIdValue = 0;
                // No bounds check is made here; an out-of-range index is left to the native call,
                // whose return code decides the outcome.
                ReturnCode retcode = MAdapter.MMessageGetConsumerIdAt(this.m_opaqueMessagePtr, index, out consumerIdValue);
                if (ReturnCode.TALVOVIO_OK == retcode)
                {
                    return consumerIdValue;
                }
                // A non-OK code is passed to GuardAgainstNotOk together with the index. Should
                // that call return, the zero-initialised value is returned.
                Utilities.GuardAgainstNotOk(retcode, "Failed to get consumer id at " + index, true, null);
                return consumerIdValue;
            }

            set
            {
                throw new NotSupportedException("Not supported on ConsumerIdList");
            }
        }

        public void Add(long item)
        {
            throw new NotSupportedException("Not supported on ConsumerIdList");
        }

        public void Clear()
        {
            throw new NotSupportedException("Not supported on ConsumerIdList");
        }

        public bool Remove(long item)
        {
            throw new NotSupportedException("Not supported on ConsumerIdList");
        }

        public void Insert(int index, long item)
        {
            throw new NotSupportedException("Not supported on ConsumerIdList");
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException("Not supported on ConsumerIdList");
        }
    }
}
