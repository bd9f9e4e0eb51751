using System.Collections.Generic;

namespace MediaSuite.Core
{
    /// <summary>
    /// A list whose members take a lock, so several threads may share it.
    /// </summary>
    public class LockingList<T>
    {
        private readonly List<T> m_items = new List<T>();

        public void Add(T item)
        {
            lock (this.m_items)
            {
                this.m_items.Add(item);
            }
        }

        public bool Remove(T item)
        {
            lock (this.m_items)
            {
                return this.m_items.Remove(item);
            }
        }

        public T[] ToArray()
        {
            lock (this.m_items)
            {
                return this.m_items.ToArray();
            }
        }
    }
}
