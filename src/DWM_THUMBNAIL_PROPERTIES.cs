/*
 * Mirrors a native thumbnail-properties record field by field; sequential layout keeps the
 * declared order, and both flags marshal as 4-byte Win32 BOOL values.
 */
using System.Runtime.InteropServices;

namespace ScreencastRecorder
{
    //used as struct param for custom dll
    [StructLayout(LayoutKind.Sequential)]
    struct DWM_THUMBNAIL_PROPERTIES
    {
        public int dwFlags;
        public Rect rcDestination;
        public Rect rcSource;
        public byte opacity;
        [MarshalAs(UnmanagedType.Bool)]
        public bool fVisible;
        [MarshalAs(UnmanagedType.Bool)]
        public bool fSourceClientAreaOnly;
    }
}
