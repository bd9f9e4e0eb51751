/*
 * Runs a caller's work delegate on a new background thread and delivers the result, or the
 * exception it threw, to a completion delegate. Run records the calling synchronization context
 * before it starts the thread. The completion is posted to that context when one exists, and
 * otherwise runs on the worker thread. The busy flag is cleared before the completion runs.
 */
using System;
using System.Threading;

namespace MediaSuite.Core
{
    public delegate object BackgroundThreadDoWork(BackgroundThread sender, object argument);

    public delegate void BackgroundThreadCompleted(object result, bool canceled, Exception error);

    /// <summary>
    /// Runs DoWork on a thread of its own and hands the result, or the exception, to Completed on
    /// the synchronization context that called Run, once IsBusy is false again.
    /// </summary>
    public class BackgroundThread
    {
        private readonly string m_name;
        private volatile bool m_isBusy;

        public BackgroundThreadDoWork DoWork { get; set; }
        public BackgroundThreadCompleted Completed { get; set; }

        public BackgroundThread(string name)
        {
            this.m_name = name;
        }

        public bool IsBusy
        {
            get
            {
                return this.m_isBusy;
            }
        }

        /// <summary>
        /// Ignored while a run is in progress.
        /// </summary>
        public void Run(object argument = null)
        {
            // A Run made while busy returns at once without queuing anything, so its argument is
            // lost.
            if (this.m_isBusy)
            {
                return;
            }
            this.m_isBusy = true;
            // This is read on the calling thread, because inside the lambda Current belongs to the
            // new thread, which has no context set.
            SynchronizationContext context = SynchronizationContext.Current;
            Thread thread = new Thread(() =>
            {
                object result = null;
                Exception error = null;
                try
                {
                    if (this.DoWork != null)
                    {
                        result = this.DoWork(this, argument);
                    }
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                // The flag is cleared before Completed runs, so a completion handler can start
                // another Run. The canceled argument passed below is always false.
                this.m_isBusy = false;
                BackgroundThreadCompleted completed = this.Completed;
                if (completed == null)
                {
                    return;
                }
                if (context != null)
                {
                    context.Post(state => completed(result, false, error), null);
                }
                else
                {
                    completed(result, false, error);
                }
            });
            // A background thread does not keep the process alive once the foreground threads end.
            thread.IsBackground = true;
            thread.Name = this.m_name;
            thread.Start();
        }
    }
}
