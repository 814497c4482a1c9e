/*
 * A stack of reusable T instances guarded by a lock. Push returns an item to the pool and Pop
 * hands one out, creating a new T when the pool is empty. Push rejects null, so Pop never returns
 * null.
 */
using System;
using System.Collections.Generic;

namespace Json
{
    public class xpool<T> where T : new()
    {
        private Stack<T> _pool;

        public int Count { get { return _pool.Count; } }

        /// <summary>
        /// capacity only sizes the initial stack; the pool still grows past it.
        /// </summary>
        public xpool(int capacity)
        {
            _pool = new Stack<T>(capacity);
        }

        public void Clear()
        {
            lock (this)
            {
                _pool.Clear();
            }
        }

        public void Push(T item)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            lock (this)
            {
                _pool.Push(item);
            }
        }

        public T Pop()
        {
            lock (this)
            {
                try
                {
                    return _pool.Pop();
                }
                catch (InvalidOperationException)
                {
                    return new T();
                }
            }
        }
    }
}
