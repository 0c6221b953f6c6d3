using System;
using System.Diagnostics;

namespace ScreencastRecorder
{
    /// <summary>
    /// Opens a link or a file with the program the system has for it. Mono on Linux (6.6 and
    /// later) no longer hands Process.Start of a link or a document to xdg-open, so there it is
    /// called by name.
    /// </summary>
    static class Shell
    {
        public static void Open(String target)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                Process.Start("xdg-open", "\"" + target + "\"");
            else
                Process.Start(target);
        }
    }
}
