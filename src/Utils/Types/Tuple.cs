/*
 * A mutable two-value pair in which each property reads and replaces its own field with no checks.
 */
using System;

namespace BrireRen.Talvovio.Utils.Types
{
    internal class Tuple<T, V>
    {
        private T _left;
        private V _right;

        /// <summary>
        /// Both values are stored as given, so null is accepted for reference types.
        /// </summary>
        public Tuple(T l, V r)
        {
            _left = l;_right = r;
        }

        /// <value>The key name.</value>
        public T Left
        {
            get
            {
                return _left;
            }
            set
            {
                _left = value;
            }
        }

        /// <value>The key value.</value>
        public V Right
        {
            get
            {
                return _right;
            }
            set
            {
                _right = value;
            }
        }
    }
}
