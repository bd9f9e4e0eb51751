/*
 * Wraps a Queue in one lock so that Count, Enqueue and Dequeue can be called from several threads.
 */
using System.Collections.Generic;

namespace MediaSuite.Core
{
    /// <summary>
    /// A first-in first-out queue that several threads may share.
    /// </summary>
    public class ExtendedQueue<T>
    {
        private readonly Queue<T> m_items = new Queue<T>();

        public int Count
        {
            get
            {
                lock (this.m_items)
                {
                    return this.m_items.Count;
                }
            }
        }

        public void Enqueue(T item)
        {
            lock (this.m_items)
            {
                this.m_items.Enqueue(item);
            }
        }

        public T Dequeue()
        {
            lock (this.m_items)
            {
                // Dequeue throws InvalidOperationException when the queue is empty. A Count check
                // made first is not atomic with this call when other threads also dequeue.
                return this.m_items.Dequeue();
            }
        }
    }
}
