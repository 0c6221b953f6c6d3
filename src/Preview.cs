using System;
using System.IO;

namespace ScreencastRecorder
{
    /// <summary>
    /// Opens a recording in the system's player, as the list's Preview link does: through a
    /// NAME.wmv copy, made once and deleted with the recording.
    /// </summary>
    public class Preview
    {
        private String fileName;

        public Preview(String fileName)
        {
            this.fileName = fileName;
        }

        public void Show()
        {
            if (!File.Exists(fileName + ".wmv"))
                File.Copy(fileName, fileName + ".wmv");

            Shell.Open(fileName + ".wmv");
        }
    }
}
