/*
 * Shows information and error message boxes captioned with F.Title, which F.Init can replace at
 * startup.
 */
using System.Windows.Forms;

namespace Jalmevik.Forest
{
    /// <summary>
    /// 以应用程序标题显示的提示框
    /// </summary>
    public static class MsgBox
    {
        public static DialogResult Show(string as_text)
        {
            return MessageBox.Show(as_text, F.Title, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static DialogResult ShowError(string as_text)
        {
            return MessageBox.Show(as_text, F.Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// 应用程序初始化
    /// </summary>
    public static class F
    {
        /// <summary>
        /// 应用程序标题，未指定时为主程序名
        /// </summary>
        public static string Title = Application.ProductName;

        public static void Init(string as_title = null)
        {
            // A null or empty title keeps the product name. Visual styles must be enabled before
            // any control is created, so Init belongs at the very start of the program.
            if (!string.IsNullOrEmpty(as_title)) Title = as_title;
            Application.EnableVisualStyles();
        }
    }
}
