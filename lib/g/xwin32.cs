/*
 * Delivers a window message by calling the control's own protected WndProc, instead of going
 * through the Win32 API.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace g
{
    public static class xwin32
    {
        public const int WM_SETREDRAW = 0x000B;

        /// <summary>
        /// 把消息同步交给窗口自己的消息处理函数, 返回其结果
        /// </summary>
        public static IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, IntPtr lParam)
        {
            Control c = Control.FromHandle(hWnd);
            // Only windows that belong to a WinForms Control in this process are reached; any
            // other handle gives IntPtr.Zero without any processing.
            if (c == null) return IntPtr.Zero;
            object[] args = { Message.Create(hWnd, msg, (IntPtr)wParam, lParam) };
            typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, args);
            // WndProc writes its Result into the Message held in the array, so the answer is read
            // back from args[0] after the call.
            return ((Message)args[0]).Result;
        }
    }
}
