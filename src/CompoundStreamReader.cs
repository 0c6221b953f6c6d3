/*
 * Declares a read contract: end-of-stream flag, total and remaining length, and block reads into a
 * caller's buffer.
 */
namespace ScreencastRecorder
{
    interface CompoundStreamReader
    {
        bool EOS
        {
            get;
        }

        long Length
        {
            get;
        }

        int ReadBytes(ref byte[] outBuf, int bytesToRead);

        long LengthRemaining
        {
            get;
        }
    }
}
