/*
 * Declares a single-method contract for showing a preview of a named file.
 */
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Security.Cryptography;
using System.Net.Sockets;



namespace ScreencastRecorder
{
    public interface IPreviewCreator
    {
        void ShowPreview(string filename);
    }
}
