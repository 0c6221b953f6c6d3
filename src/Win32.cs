/*
 * Declares user32 and ole32 entry points and constants for finding, moving and showing top-level
 * windows and for obtaining COM objects. GetWindows runs EnumWindows synchronously. For each
 * top-level window, an innerCallBack instance keeps it only if its style has both the border and
 * visible bits and its title is non-empty, and returns the result as Window objects. The COM
 * declarations follow the Windows signatures, so a class object can be fetched through
 * CoGetClassObject and asked through IClassFactory to create an instance.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace ScreencastRecorder
{
    public class Win32
    {
        /// <summary>
        /// nCmdShow takes SW_ values such as SW_SHOWNORMAL or SW_SHOW below.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        /// <summary>
        /// This is the index passed to GetWindowLongA to read a window's style bits.
        /// </summary>
        public static readonly Int32 GWL_STYLE = -16;
        private static readonly UInt32 WS_VISIBLE = 0x10000000;
        private static readonly UInt32 WS_BORDER = 0x00800000;
        /// <summary>
        /// A window qualifies only when both bits are set, not just one of them.
        /// </summary>
        private static readonly UInt32 TARGETWINDOW = (WS_BORDER | WS_VISIBLE);
        public static readonly int SW_SHOWNORMAL = 1;
        public static readonly int SW_SHOW = 5;
        public static Guid IFlvEncFilter = new Guid("{1F53AD56-2C45-11DC-8314-0800200C9A66}");
        /// <summary>
        /// This is the standard interface id of IUnknown.
        /// </summary>
        public static Guid IUnknown = new Guid("{00000000-0000-0000-C000-000000000046}");
        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        public static extern int SetFocus(IntPtr hwnd);
        [DllImport("user32.dll")]
        private static extern UInt32 GetWindowLongA(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll")]
        private static extern int EnumWindows(EnumWindowsCallback lpEnumFunc, int lParam);
        [DllImport("user32.dll")]
        public static extern void GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);
        /// <summary>
        /// Fills rect with the window's bounds in screen coordinates. The IntPtr return carries the
        /// Win32 BOOL.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr GetWindowRect(IntPtr hWnd, ref Rect rect);
        /// <summary>
        /// The HRESULT is returned as a uint, with 0 meaning success. The created object arrives
        /// through the out parameter.
        /// </summary>
        [DllImport("ole32.Dll")]
        public static extern uint CoCreateInstance(ref Guid clsid,
                [MarshalAs(UnmanagedType.IUnknown)] object inner,
                        uint context, ref Guid uuid,
                       [MarshalAs(UnmanagedType.IUnknown)] out object
                               rReturnedComObject);
        /// <summary>
        /// This uses the standard IClassFactory interface id. With PreserveSig, each method returns
        /// its HRESULT as an int instead of throwing.
        /// </summary>
        [ComImport]
        [Guid("00000001-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IClassFactory
        {
            [MethodImpl(MethodImplOptions.PreserveSig)]
            int CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            int LockServer(bool fLock);
        }
        /// <summary>
        /// These flag values match the Windows CLSCTX constants. The combinations work out to
        /// INPROC 0x3, SERVER 0x15 and ALL 0x17.
        /// </summary>
        [Flags]
        public enum CLSCTX : uint
        {
            CLSCTX_INPROC_SERVER = 0x1,
            CLSCTX_INPROC_HANDLER = 0x2,
            CLSCTX_LOCAL_SERVER = 0x4,
            CLSCTX_INPROC_SERVER16 = 0x8,
            CLSCTX_REMOTE_SERVER = 0x10,
            CLSCTX_INPROC_HANDLER16 = 0x20,
            CLSCTX_RESERVED1 = 0x40,
            CLSCTX_RESERVED2 = 0x80,
            CLSCTX_RESERVED3 = 0x100,
            CLSCTX_RESERVED4 = 0x200,
            CLSCTX_NO_CODE_DOWNLOAD = 0x400,
            CLSCTX_RESERVED5 = 0x800,
            CLSCTX_NO_CUSTOM_MARSHAL = 0x1000,
            CLSCTX_ENABLE_CODE_DOWNLOAD = 0x2000,
            CLSCTX_NO_FAILURE_LOG = 0x4000,
            CLSCTX_DISABLE_AAA = 0x8000,
            CLSCTX_ENABLE_AAA = 0x10000,
            CLSCTX_FROM_DEFAULT_CONTEXT = 0x20000,
            CLSCTX_INPROC = CLSCTX_INPROC_SERVER | CLSCTX_INPROC_HANDLER,
            CLSCTX_SERVER = CLSCTX_INPROC_SERVER | CLSCTX_LOCAL_SERVER | CLSCTX_REMOTE_SERVER,
            CLSCTX_ALL = CLSCTX_SERVER | CLSCTX_INPROC_HANDLER
        }
        /// <summary>
        /// With PreserveSig false, a failing HRESULT is raised as an exception instead of being
        /// returned. The class object comes back as an interface that the caller can cast to
        /// IClassFactory.
        /// </summary>
        [DllImport("ole32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public static extern object CoGetClassObject([In, MarshalAs(UnmanagedType.LPStruct)] Guid rclsid, Win32.CLSCTX dwClsContext, IntPtr pServerInfo, [In, MarshalAs(UnmanagedType.LPStruct)] Guid riid);
        [DllImport("User32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        private static extern bool MoveWindow(IntPtr hWnd, int x, int y, int cx, int cy, bool repaint);
        /// <summary>
        /// This is a public entry point to the private MoveWindow import. cx and cy are the width
        /// and height, not the right and bottom edges.
        /// </summary>
        public static bool MoveWin(IntPtr hWnd, int x, int y, int cx, int cy, bool repaint)
        {
            return Win32.MoveWindow(hWnd, x, y, cx, cy, repaint);
        }
        private delegate bool EnumWindowsCallback(IntPtr hwnd, int lParam);
        /// <summary>
        /// The list is complete when this returns, because EnumWindows makes every callback before
        /// returning.
        /// </summary>
        public static List<Window> GetWindows()
        {
            innerCallBack CB = new innerCallBack();
            EnumWindows(CB.Callback, 0);
            return CB.windows;
        }
        private const int DWM_TNP_VISIBLE = 0x8;
        private const int DWM_TNP_OPACITY = 0x4;
        private const int DWM_TNP_RECTDESTINATION = 0x1;
        public Win32() 
        {}

        /// <summary>
        /// The instance keeps its list across all callback invocations of one enumeration.
        /// </summary>
        class innerCallBack
        {
            public List<Window> windows;
            public innerCallBack()
            {
                windows = new List<Window>();
            }
            /// <summary>
            /// Returning true on every path keeps the enumeration going. The 200-character buffer
            /// limits stored titles to 199 characters.
            /// </summary>
            public bool Callback(IntPtr hwnd, int lParam)
            {
                if ((GetWindowLongA(hwnd, Win32.GWL_STYLE) & TARGETWINDOW) == TARGETWINDOW)
                {
                    StringBuilder sb = new StringBuilder(200);
                    GetWindowText(hwnd, sb, sb.Capacity);
                    Window w = new Window();
                    w.Handle = hwnd;
                    w.Title = sb.ToString();
                    // Untitled windows are dropped even when their style matches.
                    if (w.Title != "")
                    {
                        windows.Add(w);
                    }
                }
                return true;
            }
        }
    }

    /// <summary>
    /// The field order left, top, right, bottom mirrors the Win32 RECT layout, so the struct can be
    /// passed by ref to GetWindowRect.
    /// </summary>
    public struct Rect
    {
        public int Left;    // x position of upper-left corner
        public int Top;    // y position of upper-left corner
        public int Right;   // x position of lower-right corner
        public int Bottom;  // y position of lower-right corner
        internal Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }
}
