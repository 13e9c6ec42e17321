/*
 * Shows cluster server output in a four-tab window and sends typed commands back to a server. When
 * the window loads, a one-second dispatcher timer starts. Each tick drains the client's per-server
 * output queues into the matching tab's log. It also hides the tabs whose server id has no queue.
 * Closing the window stops the timer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace FRStack
{
    public sealed partial class SpotsWindow : Window
    {
        /// <summary>
        /// Character cap per log. For example, 8190 characters plus a 10-character line and a
        /// two-character newline give 8202, so the first 10 characters are cut and 8192 remain.
        /// </summary>
        private const int MaxLogLength = 8192;
        /// <summary>
        /// Tabs exist only for ids 0 to 3. A queue with any other id gets no log and is skipped
        /// without being drained.
        /// </summary>
        private const int TabCount = 4;

        private DispatcherTimer timer;

        public SpotsWindow()
        {
            InitializeComponent();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            StopTimer();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            StartTimer();
        }

        private void StartTimer()
        {
            timer = new DispatcherTimer();
            // The tick runs on the dispatcher thread, so RefreshSpots can touch the controls
            // directly.
            timer.Tick += (sender, e) => RefreshSpots();
            timer.Interval = new TimeSpan(0, 0, 1);
            timer.Start();
        }

        private void RefreshSpots()
        {
            // With no enabled servers, the tick returns early and leaves every tab and log
            // untouched.
            if (!ClusterClient.HasEnabledServers())
                return;

            Dictionary<int, ConcurrentQueue<string>> queues = ClusterClient.GetInstance().GetOutputQueues();
            int[] ids = queues?.Keys?.ToArray();

            foreach (int id in ids)
            {
                TextBlock log = null;
                ConcurrentQueue<string> queue = ClusterClient.GetInstance().GetOutputQueues()[id];
                switch (id)
                {
                    case 0:
                        log = firstLog;
                        ShowTab(firstTab);
                        break;
                    case 1:
                        log = secondLog;
                        ShowTab(secondTab);
                        break;
                    case 2:
                        log = thirdLog;
                        ShowTab(thirdTab);
                        break;
                    case 3:
                        log = fourthLog;
                        ShowTab(fourthTab);
                        break;
                }

                if (log == null)
                    continue;

                string line;
                while (queue.TryDequeue(out line))
                {
                    // The whole text is rebuilt for each dequeued line. Trimming from the front
                    // keeps the newest output.
                    StringBuilder text = new StringBuilder(log.Text);
                    text.AppendLine(line);
                    int excess = text.Length - MaxLogLength;
                    if (excess > 0)
                        text.Remove(0, excess);
                    log.Text = text.ToString();
                }
            }

            // Starts at the last tab and drops to the smallest id that has a queue. For example,
            // ids {1, 3} give 1.
            int firstVisible = TabCount - 1;
            for (int index = 0; index < TabCount; index++)
            {
                if (ids.Contains(index))
                {
                    if (index < firstVisible)
                        firstVisible = index;
                    continue;
                }

                switch (index)
                {
                    case 0:
                        firstTab.Visibility = Visibility.Collapsed;
                        break;
                    case 1:
                        secondTab.Visibility = Visibility.Collapsed;
                        break;
                    case 2:
                        thirdTab.Visibility = Visibility.Collapsed;
                        break;
                    case 3:
                        fourthTab.Visibility = Visibility.Collapsed;
                        break;
                }
            }

            // If the selected tab was just collapsed, selection moves to the first tab that still
            // has a queue.
            if (spotTabs.SelectedIndex >= 0)
            {
                TabItem selected = spotTabs.Items.GetItemAt(spotTabs.SelectedIndex) as TabItem;
                if (selected.Visibility == Visibility.Collapsed)
                    spotTabs.SelectedIndex = firstVisible;
            }
        }

        private static void ShowTab(TabItem tab)
        {
            if (!tab.IsVisible)
                tab.Visibility = Visibility.Visible;
        }

        private void StopTimer()
        {
            if (timer != null)
                timer.Stop();
            // Clearing the field lets StopTimer run again without touching a stopped timer.
            timer = null;
        }

        private void SendButton_Click(object sender, RoutedEventArgs e)
        {
            // The box is cleared before sending. Because exceptions are swallowed, a failed send
            // leaves no trace and the command is gone.
            string command = commandBox.Text;
            commandBox.Text = string.Empty;
            try
            {
                // The tab index doubles as the server index, matching how RefreshSpots maps queue
                // ids to tabs.
                int server = spotTabs.SelectedIndex;
                ClusterClient.GetInstance().SendLine(server, true, command);
            }
            catch
            {
            }
        }
    }
}
