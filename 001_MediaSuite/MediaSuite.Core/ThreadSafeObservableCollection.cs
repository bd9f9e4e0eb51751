using System.Collections.ObjectModel;
using System.Threading;

namespace MediaSuite.Core
{
    /// <summary>
    /// An observable collection that may be changed from any thread; each change runs on the
    /// synchronization context it was made on, so its events reach the bound views there.
    /// </summary>
    public class ThreadSafeObservableCollection<T> : ObservableCollection<T>
    {
        private readonly SynchronizationContext m_context = SynchronizationContext.Current;

        private void OnOwnerThread(SendOrPostCallback change)
        {
            if (this.m_context == null || this.m_context == SynchronizationContext.Current)
            {
                change(null);
            }
            else
            {
                this.m_context.Send(change, null);
            }
        }

        protected override void InsertItem(int index, T item)
        {
            this.OnOwnerThread(state => base.InsertItem(index, item));
        }

        protected override void RemoveItem(int index)
        {
            this.OnOwnerThread(state => base.RemoveItem(index));
        }

        protected override void SetItem(int index, T item)
        {
            this.OnOwnerThread(state => base.SetItem(index, item));
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            this.OnOwnerThread(state => base.MoveItem(oldIndex, newIndex));
        }

        protected override void ClearItems()
        {
            this.OnOwnerThread(state => base.ClearItems());
        }
    }
}
