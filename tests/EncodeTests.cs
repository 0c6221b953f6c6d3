/*
 * Checks that saving turns an unsaved WMV into an FLV with flashsv video in the folder the
 * settings remember, with a metadata header that FlvFileReader reads back as the file's real
 * duration, size and key frame positions, and that cancelling the file dialog leaves the cast
 * unsaved. It also checks the double converters against IEEE 754 bits, and the reader's key frame
 * detection on an FLV made by ffmpeg, before and after its inter frames are marked disposable.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static ScreencastRecorder.Persistence;

namespace ScreencastRecorder.Tests
{
    public class EncodeTests
    {
        [Fact]
        public void SaveEncodesToAnFlvWithANewHeaderInTheRememberedFolder()
        {
            Ui.Run(() =>
            {
                // A 60-second test pattern with a sine tone, encoded as wmv2 and wmav2 in ASF, in
                // a file without an extension.
                string wmv = Ui.Ffmpeg("-f lavfi -i testsrc=size=320x240:rate=10 -f lavfi -i sine -t 60 -c:v wmv2 -c:a wmav2 -f asf", "");
                string folder = Directory.CreateDirectory(Path.Combine(Ui.Temp, Guid.NewGuid().ToString())).FullName;
                Persistor.UnsavedFiles = wmv + ";";
                // The file dialog is answered with a bare name, so the FLV must land in this
                // remembered folder.
                Persistor.SaveDir = folder;
                MainForm main = Ui.Main();
                EncodeUpload encode = null;
                // The step only keeps the encode window so its fields can be read after the click;
                // Ui.Run disposes forms only at the end.
                Ui.Expect<EncodeUpload>(eu => encode = eu);
                // Queued after the encode step, so the encode window must be showing before the
                // file dialog is answered.
                Ui.SaveAs("saved.flv");
                Ui.ClickCell(main, "Save", 0);

                string flv = Path.Combine(folder, "saved.flv");
                Assert.InRange(Ui.Get<ProgressBar>(encode, "pbProgress").Value, 1, 100);
                Assert.InRange(Ui.Get<Label>(encode, "lRemaining").Bottom, 1, encode.ClientSize.Height);
                // Saving clears the cast from the unsaved list, and the file named by the window's
                // flvFile field must be gone.
                Assert.Equal("", Persistor.UnsavedFiles);
                Assert.False(File.Exists(Ui.Get<string>(encode, "flvFile")));
                Assert.Equal("flashsv", Ui.Probe(flv, "stream=codec_name").Split('\n')[0]);
                Assert.InRange(double.Parse(Ui.Probe(flv, "format=duration"), CultureInfo.InvariantCulture), 59, 61);

                FlvFileReader reader = new FlvFileReader(flv);
                reader.ReadFlv(true);
                reader.CloseFile();
                // ReadFlv(true) fills Values with keys that join the metadata path with dots; the
                // filesize entry must equal the real length, so the header matches the finished
                // file.
                Assert.InRange(double.Parse(reader.Values["flv.onMetaData.duration."]), 59, 61);
                Assert.Equal("320", reader.Values["flv.onMetaData.width."]);
                Assert.Equal("240", reader.Values["flv.onMetaData.height."]);
                Assert.Equal(new FileInfo(flv).Length.ToString(), reader.Values["flv.onMetaData.filesize."]);
                // The new header's key frame positions are the file's key frame video tags.
                Assert.NotEmpty(reader.KeyFrames);
                // Key frame i's filepositions entry equals its fileLoc minus one, which the next
                // line shows is the start of the video tag.
                Assert.Equal(reader.KeyFrames.Select(k => k.fileLoc - 1), reader.KeyFrames.Select((k, i) =>
                    long.Parse(reader.Values["flv.onMetaData.keyframes.filepositions.[" + i + "]."])));
                // 9 is the FLV tag type of video, so fileLoc points one byte past the tag start.
                Assert.Equal(9, File.ReadAllBytes(flv)[reader.KeyFrames[0].fileLoc - 1]);
            }, 90);
        }

        [Fact]
        public void CancellingTheFileDialogLeavesTheCastUnsaved()
        {
            Ui.Run(() =>
            {
                string wmv = Ui.Wmv();
                Persistor.UnsavedFiles = wmv + ";";
                MainForm main = Ui.Main();
                Ui.SaveAs("", "Cancel");
                Ui.ClickCell(main, "Save", 0);

                Assert.False(Ui.Casts(main).Single().Saved);
                Assert.Equal(wmv + ";", Persistor.UnsavedFiles);
            });
        }

        [Theory]
        [InlineData(3.0)]
        [InlineData(123.456)]
        [InlineData(-0.75)]
        [InlineData(-3.0)]
        [InlineData(0.5)]
        [InlineData(2.0)]
        [InlineData(1024.0)]
        [InlineData(1e-5)]
        public void TheDoubleConvertersAgreeWithEachOtherAndWithIeee754(double value)
        {
            ulong bits = DoubleConverter.av_dbl2int(value);
            // The bits must match the runtime's own, including the sign bit for the negative
            // cases, and converting back must give the same value.
            Assert.Equal((ulong)BitConverter.DoubleToInt64Bits(value), bits);
            Assert.Equal(value, DoubleConverter.av_int2dbl(bits));
        }

        [Fact]
        public void TheReaderFindsTheKeyFramesSizeAndValuesOfAnFfmpegFlv()
        {
            // Three seconds at 10 frames per second with a key frame every 10 frames gives key
            // frames at 0, 1000 and 2000 ms.
            string flv = Ui.Ffmpeg("-f lavfi -i testsrc=size=160x120:rate=10 -t 3 -c:v flashsv -g 10 -f flv", ".flv");
            FlvFileReader reader = new FlvFileReader(flv);
            reader.ReadFlv(true);
            reader.CloseFile();

            Assert.Equal(new System.Drawing.Size(160, 120), reader.VideoSize);
            Assert.Equal("3", reader.Values["flv.onMetaData.duration."]);
            Assert.Equal(new uint[] { 0, 1000, 2000 }, reader.KeyFrames.Select(k => k.pts));
            byte[] bytes = File.ReadAllBytes(flv);
            Assert.All(reader.KeyFrames, k => Assert.Equal(9, bytes[k.fileLoc - 1]));

            // Inter frames marked disposable (frame type 3) are no key frames.
            for (int p = 13; p < bytes.Length; p += 15 + ((bytes[p + 1] << 16) | (bytes[p + 2] << 8) | bytes[p + 3]))
                if (bytes[p] == 9 && bytes[p + 11] == 0x23)
                    bytes[p + 11] = 0x33;
            // The loop walks the tags from byte 13, after the 9-byte header and the first 4-byte
            // previous tag size; each step skips the 11-byte tag header, the data whose 3-byte
            // size is read at p + 1, and the 4-byte trailing size. Video tags whose first data
            // byte is 0x23, frame type 2 in the high nibble, get frame type 3 with the codec
            // nibble kept.
            File.WriteAllBytes(flv, bytes);
            reader = new FlvFileReader(flv);
            reader.ReadFlv(true);
            reader.CloseFile();
            // The reader must still report only the three key frames.
            Assert.Equal(new uint[] { 0, 1000, 2000 }, reader.KeyFrames.Select(k => k.pts));
        }
    }
}
