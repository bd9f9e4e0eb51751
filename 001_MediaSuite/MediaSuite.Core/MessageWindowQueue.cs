/*
 * Queues text messages and shows them one at a time, each for three seconds, as small topmost
 * windows near the bottom-right of the work area. The queue and the window are touched only on the
 * dispatcher captured at construction. ShowMessage marshals its work there, and the timer ticks
 * there too. A non-null m_window means a message is showing, so new messages wait in the queue.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MediaSuite.Core
{
    /// <summary>
    /// Shows each message in a small window for a few seconds, one after another, without
    /// blocking the caller.
    /// </summary>
    public class MessageWindowQueue
    {
        private static readonly TimeSpan SHOW_TIME = TimeSpan.FromSeconds(3);

        /// <summary>
        /// The dispatcher is captured at construction, so the instance should be created on the UI
        /// thread that is to own the windows.
        /// </summary>
        private readonly Dispatcher m_dispatcher = Dispatcher.CurrentDispatcher;
        private readonly Queue<string> m_messages = new Queue<string>();
        private Window m_window;

        public void ShowMessage(string message)
        {
            this.m_dispatcher.BeginInvoke(new Action(() =>
            {
                this.m_messages.Enqueue(message);
                if (this.m_window == null)
                {
                    this.ShowNext();
                }
            }));
        }

        private void ShowNext()
        {
            // An empty queue clears m_window, which lets the next ShowMessage start the chain
            // again.
            if (this.m_messages.Count == 0)
            {
                this.m_window = null;
                return;
            }
            Rect area = SystemParameters.WorkArea;
            this.m_window = new Window
            {
                Content = new TextBlock { Text = this.m_messages.Dequeue(), Margin = new Thickness(12), TextWrapping = TextWrapping.Wrap },
                Width = 260,
                SizeToContent = SizeToContent.Height,
                WindowStyle = WindowStyle.ToolWindow,
                ResizeMode = ResizeMode.NoResize,
                ShowActivated = false,
                ShowInTaskbar = false,
                Topmost = true,
                WindowStartupLocation = WindowStartupLocation.Manual,
                Left = area.Right - 272,
                Top = area.Bottom - 100
            };
            this.m_window.Show();
            DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.Normal, this.m_dispatcher) { Interval = SHOW_TIME };
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                this.m_window.Close();
                // Each tick chains to the next message, so messages appear in the order they were
                // queued.
                this.ShowNext();
            };
            timer.Start();
        }
    }
}
