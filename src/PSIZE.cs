/*
 * Pair of ints with sequential layout, marshalled as two consecutive 32-bit fields.
 */
using System.Runtime.InteropServices;

namespace ScreencastRecorder
{
    [StructLayout(LayoutKind.Sequential)]
    struct PSIZE
    {
        public int x;
        public int y;
    }
}
