/*
 * Pairs a top-level window's handle with its title and wraps the Win32 calls that read its bounds,
 * move it and restore it.
 */
using System;
using System.Threading;

namespace ScreencastRecorder
{
    public class Window
    {
        public string Title;
        public IntPtr Handle;

        public Window(string title, IntPtr handle)
        {
            Title = title;
            Handle = handle;
        }

        public Window() { }

        public override string ToString()
        {
            return Title;
        }

        /// <summary>
        /// This checks only for a non-zero handle, not whether the window still exists.
        /// </summary>
        public bool isValid
        {
            get
            {
                return Handle != IntPtr.Zero;
            }
        }

        public System.Drawing.Rectangle Location
        {
            get
            {
                Rect winLoc = new Rect();
                Win32.GetWindowRect(Handle, ref winLoc);
                // Edges are converted to a size: Rect(10, 20, 110, 220) becomes Rectangle(10, 20,
                // 100, 200).
                return new System.Drawing.Rectangle(winLoc.Left, winLoc.Top, winLoc.Right - winLoc.Left, winLoc.Bottom - winLoc.Top);
            }
        }

        /// <summary>
        /// The bounds are polled up to 10 times at 50 ms intervals, about half a second in all.
        /// MovedOnly means the position matched but the size did not.
        /// </summary>
        public SetLocResults SetWindowLocation(System.Drawing.Rectangle value)
        {
            Win32.MoveWin(Handle, value.X, value.Y, value.Width, value.Height, true);
            for (int i = 0; i < 10; i++)
            {
                Thread.Sleep(50);
                if (this.Location.Equals(value))
                {
                    return SetLocResults.Sucess;
                }
            }

            System.Drawing.Rectangle r2 = this.Location;
            if (r2.X == value.X && r2.Y == value.Y)
                return SetLocResults.MovedOnly;

            return SetLocResults.Failed; //Nothing improved after trying to do it.
        }

        public void PullToFront()
        {
            // SW_SHOWNORMAL activates the window and restores it from a minimized or maximized
            // state.
            Win32.ShowWindow(Handle, Win32.SW_SHOWNORMAL);
        }
    }
}
