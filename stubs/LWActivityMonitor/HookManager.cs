// Stand-in for the global mouse/keyboard hook library that LogonForm uses to notice user activity.
// Instead of Win32 hooks it watches the input messages of the subscribing thread's message loop
// (Application.AddMessageFilter) and raises the same two events for clicks and typed characters.
using System;
using System.Windows.Forms;

namespace PRILETOR.LWActivityMonitor
{
    public static class HookManager
    {
        private const int WM_CHAR = 0x0102;
        private const int WM_LBUTTONUP = 0x0202;
        private const int WM_RBUTTONUP = 0x0205;
        private const int WM_MBUTTONUP = 0x0208;

        private static InputMessageFilter filter;

        /// <summary>Raised after a mouse button is released over a window of the application.</summary>
        public static event EventHandler<MouseEventExtArgs> MouseClickExt;

        /// <summary>Raised for each character typed into a window of the application.</summary>
        public static event KeyPressEventHandler KeyPress;

        /// <summary>
        /// Starts watching the input of the calling thread (the id of the native thread that runs
        /// the message loop). Calling it again while subscribed changes nothing.
        /// </summary>
        public static void SubscribeToEvents(int threadId)
        {
            if (filter == null)
            {
                filter = new InputMessageFilter();
                Application.AddMessageFilter(filter);
            }
        }

        private sealed class InputMessageFilter : IMessageFilter
        {
            public bool PreFilterMessage(ref Message m)
            {
                switch (m.Msg)
                {
                    case WM_LBUTTONUP:
                        RaiseMouseClick(MouseButtons.Left, m.LParam);
                        break;
                    case WM_RBUTTONUP:
                        RaiseMouseClick(MouseButtons.Right, m.LParam);
                        break;
                    case WM_MBUTTONUP:
                        RaiseMouseClick(MouseButtons.Middle, m.LParam);
                        break;
                    case WM_CHAR:
                        KeyPress?.Invoke(null, new KeyPressEventArgs((char)m.WParam.ToInt64()));
                        break;
                }
                // The message always goes on to its window.
                return false;
            }

            private static void RaiseMouseClick(MouseButtons button, IntPtr lParam)
            {
                // The low and high words of lParam are the client coordinates of the cursor.
                long position = lParam.ToInt64();
                MouseClickExt?.Invoke(null, new MouseEventExtArgs(button, 1, (short)(position & 0xFFFF), (short)((position >> 16) & 0xFFFF), 0));
            }
        }
    }

    /// <summary>Mouse event data of HookManager.MouseClickExt.</summary>
    public class MouseEventExtArgs : MouseEventArgs
    {
        public MouseEventExtArgs(MouseButtons buttons, int clicks, int x, int y, int delta)
            : base(buttons, clicks, x, y, delta)
        {
        }
    }
}
