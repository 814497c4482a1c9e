/*
 * Shows message boxes titled with xapi.app_title: a Yes/No question that returns true only when
 * Yes is chosen, and an error box whose text is built with string.Format.
 */
using System.Windows.Forms;

namespace g
{
    public static class xmsgbox
    {
        public static bool show_question(string text)
        {
            return MessageBox.Show(text, xapi.app_title, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        public static void show_error(string format, params object[] args)
        {
            MessageBox.Show(string.Format(format, args), xapi.app_title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
