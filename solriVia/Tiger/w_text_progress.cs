/*
 * Builds a read-only text window that polls on a 300 ms UI timer. On each tick it copies either
 * the log written by the worker or the current Result value into the text box. Once the worker
 * thread is gone, it stops the timer and sets DialogResult to OK, which closes a modal dialog. Tag
 * and sFunc must be set before the form loads, because OnLoad reads them only once.
 */
using System;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Jalmevik.Forest.Tiger
{
    /// <summary>
    /// 传输进度窗口，两种用法:
    /// sFunc 已设置时，在新线程里调用 sFunc(Tag, 日志)，显示其写入的日志，结束后关闭;
    /// 否则 Tag 是 xdic，"Process" 为传输线程，"Result" 为当前进度，线程结束后关闭。
    /// </summary>
    public class w_text_progress : Form
    {
        public Func<object, object, object> sFunc = null;

        private readonly TextBox textBox1 = new TextBox();
        private readonly System.Windows.Forms.Timer timer1 = new System.Windows.Forms.Timer();
        private readonly StringBuilder isb_log = new StringBuilder();
        private Thread ith_work = null;

        public w_text_progress()
        {
            this.Text = "传输进度";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ClientSize = new System.Drawing.Size(480, 300);
            textBox1.Dock = DockStyle.Fill;
            textBox1.Multiline = true;
            textBox1.ReadOnly = true;
            textBox1.ScrollBars = ScrollBars.Vertical;
            this.Controls.Add(textBox1);
            timer1.Interval = 300;
            timer1.Tick += timer1_Tick;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (sFunc != null)
            {
                object lo_parm = this.Tag;
                // The lambda captures lo_parm, which was read on the UI thread, so the worker
                // never touches the form's Tag. The worker gets isb_log to append its log to.
                ith_work = new Thread(() => sFunc(lo_parm, isb_log));
                ith_work.IsBackground = true;
                ith_work.Start();
            }
            else
            {
                // If Tag is not an xdic or holds no Thread under "Process", ith_work stays null
                // and the first tick closes the window.
                ith_work = (this.Tag as g.xdic)?["Process"] as Thread;
            }
            timer1.Start();
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            if (sFunc != null)
            {
                // The worker must lock isb_log while it appends, because StringBuilder is not
                // thread-safe; this lock only guards the read.
                lock (isb_log) textBox1.Text = isb_log.ToString();
            }
            else
            {
                textBox1.Text = Convert.ToString((this.Tag as g.xdic)?["Result"]);
            }
            // The text is refreshed before this check, so the final output is still shown on the
            // tick that closes the window.
            if (ith_work == null || !ith_work.IsAlive)
            {
                timer1.Stop();
                this.DialogResult = DialogResult.OK;
            }
        }
    }
}
