using System;
using System.Windows.Forms;

namespace FRStack.Views
{
    /// <summary>
    /// Debug switch: while set, MeterBroadcaster also shows each S-meter JSON message in the
    /// DataDumpForm.
    /// </summary>
    public static class DataDumpSwitch
    {
        public static bool DumpInfoMessages;
    }

    /// <summary>
    /// Debug window listing the messages handed to EmitMessage; one instance, opened on first use.
    /// </summary>
    public sealed class DataDumpForm : Form
    {
        private static DataDumpForm window;
        private readonly TextBox log = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill };

        private DataDumpForm()
        {
            Text = nameof(DataDumpForm);
            Controls.Add(log);
        }

        public static DataDumpForm GetWindow()
        {
            if (window == null || window.IsDisposed)
            {
                window = new DataDumpForm();
                window.Show();
            }
            return window;
        }

        public void EmitMessage(string message)
        {
            if (InvokeRequired)
                BeginInvoke(new Action<string>(EmitMessage), message);
            else
                log.AppendText(message + Environment.NewLine);
        }
    }
}
