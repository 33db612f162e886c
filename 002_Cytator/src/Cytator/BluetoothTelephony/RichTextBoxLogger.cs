/*
 * Formats each line on the caller's thread and queues the append on the box's UI thread with
 * BeginInvoke. The shared lock and disposed flag mean no append is queued once Dispose has
 * returned.
 */
using Cytator.BluetoothTelephony.Common.Logger;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Cytator.BluetoothTelephony
{
    /// <summary>
    /// Writes each message, with its time and source, into the window's log box; callable from any
    /// thread, as the box is written on its own.
    /// </summary>
    public class RichTextBoxLogger : ILogger
    {
        private readonly RichTextBox logBox;
        private readonly object lockObj = new object();
        private bool disposed;

        public RichTextBoxLogger(RichTextBox logBox)
        {
            this.logBox = logBox;
        }

        public void WriteInfo(string source, string message)
        {
            Write(source, message, Color.Black);
        }

        public void WriteDebug(string source, string message)
        {
            Write(source, message, Color.Gray);
        }

        public void WriteError(string source, string message, string stackTrace = "")
        {
            // A stack trace goes on its own line, and only when it is not the empty string.
            Write(source, message + (stackTrace != "" ? Environment.NewLine + stackTrace : ""), Color.Red);
        }

        private void Write(string source, string message, Color color)
        {
            // The timestamp is the time of the call, not the time the box shows it.
            string line = DateTime.Now.ToString("HH:mm:ss") + " " + source + ": " + message + Environment.NewLine;
            lock (lockObj)
            {
                // Writes after Dispose are silently dropped.
                if (!disposed)
                    logBox.BeginInvoke((Action)(() => logBox.AppendText(line, color)));
            }
        }

        public void Dispose()
        {
            lock (lockObj)
                disposed = true;
        }
    }
}
