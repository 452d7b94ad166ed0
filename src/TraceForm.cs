/*
 * Replaces Console.Out with a writer that passes each write to the previous writer and also
 * appends it to a shared buffer. A 500 ms WinForms timer, running on the UI thread, moves the
 * buffer into the text box. Writes may come from any thread, so both sides lock the same
 * StringBuilder. Closing by the user hides the window instead, so the redirect and the buffer stay
 * in place.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace ELRIVELLogger
{
    /// <summary>
    /// The trace window: shows what the program writes to Console from the moment it is made.
    /// Closing it by hand only hides it.
    /// </summary>
    public class TraceForm : Form
    {
        /// <summary>
        /// MaxLength 0 removes the TextBox length limit, so a long trace is not cut off.
        /// </summary>
        private TextBox traceText = new TextBox { Multiline = true, ReadOnly = true, MaxLength = 0, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill };
        private Timer flushTimer = new Timer { Interval = 500 };
        private StringBuilder pending = new StringBuilder();

        public TraceForm()
        {
            Text = "Trace";
            Width = 800;
            Height = 500;
            Controls.Add(traceText);
            // Only output written after this line reaches the window. The previous Console.Out
            // still receives everything.
            Console.SetOut(new TraceWriter(Console.Out, this));
            // Text written on any thread waits in pending until the timer puts it on the screen.
            flushTimer.Tick += (s, e) =>
            {
                lock (pending)
                {
                    traceText.AppendText(pending.ToString());
                    pending.Clear();
                }
            };
            flushTimer.Start();
        }

        public void OpenTrace()
        {
            Show();
            WindowState = FormWindowState.Normal;
            BringToFront();
        }

        public void HideTrace()
        {
            Hide();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Only a close by the user is cancelled; closes for any other reason go ahead.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnFormClosing(e);
        }

        private class TraceWriter : TextWriter
        {
            private TextWriter console;
            private TraceForm form;

            public TraceWriter(TextWriter console, TraceForm form)
            {
                this.console = console;
                this.form = form;
            }

            public override Encoding Encoding
            {
                get { return console.Encoding; }
            }

            public override void Write(char value)
            {
                // TextWriter's other write methods end in Write(char) by default, so they all
                // reach the buffer through Write(string).
                Write(value.ToString());
            }

            public override void Write(string value)
            {
                console.Write(value);
                lock (form.pending)
                {
                    form.pending.Append(value);
                }
            }
        }
    }
}
