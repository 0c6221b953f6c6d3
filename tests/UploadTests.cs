/*
 * Tests screencast uploads through the Website client and the main form, and the two helpers
 * behind chunked sends. The UI scenarios run inside Ui.Run, and their results are read back from
 * Ui.SiteData: the uploads folder and the site log. The chunked test calls UploadChunkedFile and
 * then FinalizeUpload, passing the upload id from the first call to the second. Persistor settings
 * are assigned before Ui.Main is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;
using static ScreencastRecorder.Persistence;

namespace ScreencastRecorder.Tests
{
    public class UploadTests
    {
        static string Uploaded(string screencastId, string extension)
        {
            // Uploads are named by the id that FinalizeUpload returns plus an extension: the .flv
            // holds the bytes and the .txt holds the title and description.
            return Path.Combine(Ui.SiteData, "uploads", screencastId + extension);
        }

        /// <summary>The bytes of a file, with the creation date of its header blanked.</summary>
        static string WithoutDate(string file)
        {
            // Latin-1 maps each byte to one char, so the regex works on raw bytes; Singleline lets
            // the dot also match newline bytes inside the 24 characters after the marker.
            return Regex.Replace(Encoding.GetEncoding("iso-8859-1").GetString(File.ReadAllBytes(file)), "creationdate\x02\0\x18.{24}", "creationdate", RegexOptions.Singleline);
        }

        [Fact]
        public void TwoStreamsGoUpInChunksAndTheSiteJoinsThemBack()
        {
            Ui.Run(() =>
            {
                string name = Ui.Account();
                Website w = new Website();
                // The client id serves as the hash that Login, the upload and the finalize calls
                // all take.
                Persistor.Hash = w.GetClientId();
                string token = w.Login(name, "secret", Persistor.Hash);
                // Fixed seeds give repeatable 150 KB and 90 KB buffers, so the joined file shows
                // whether the order and the boundary between the streams survived.
                byte[] header = new byte[150 * 1024], data = new byte[90 * 1024];
                new Random(1).NextBytes(header);
                new Random(2).NextBytes(data);
                long sent = 0;
                // UploadTick reports a running total; its last value must equal both lengths
                // summed, 153600 + 92160 = 245760.
                w.UploadTick += s => sent = s;
                // The log may already hold earlier chunk requests, so only the difference after
                // the upload is checked.
                int chunks = ChunkRequests();

                string uploadId = w.UploadChunkedFile(new List<Stream> { new MemoryStream(header), new MemoryStream(data) }, name, Persistor.Hash, token);
                string id = w.FinalizeUpload(name, Persistor.Hash, token, uploadId, "Two streams", "Joined");

                Assert.Equal(header.Concat(data), File.ReadAllBytes(Uploaded(id, ".flv")));
                Assert.Equal("Two streams\nJoined\n", File.ReadAllText(Uploaded(id, ".txt")));
                Assert.Equal(header.Length + data.Length, sent);
                // At least two requests show that the 240 KB went up split rather than in one
                // piece.
                Assert.True(ChunkRequests() - chunks >= 2);
            });
        }

        /// <summary>How many chunks the site stand-in has been sent, from its log.</summary>
        static int ChunkRequests()
        {
            // FileShare.ReadWrite lets the log be opened while another holder still has write
            // access to it.
            using (StreamReader log = new StreamReader(new FileStream(Path.Combine(Ui.SiteData, "site.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return Regex.Matches(log.ReadToEnd(), "POST /clients/uploadchunk").Count;
        }

        [Fact]
        public void UploadWhileLoggedOutLogsInFirstAndSendsWhatSaveWrites()
        {
            Ui.Run(() =>
            {
                string wmv = Ui.Wmv(20);
                string name = Ui.Account();
                // UnsavedFiles is a semicolon-terminated list; one entry gives the single cast
                // that Single expects.
                Persistor.UnsavedFiles = wmv + ";";
                Persistor.SaveDir = Directory.CreateDirectory(Path.Combine(Ui.Temp, Guid.NewGuid().ToString())).FullName;
                MainForm main = Ui.Main();
                ScreenCast sc = Ui.Casts(main).Single();
                sc.Title = "Uploaded";
                sc.Description = "From the test";

                Ui.SaveAs("saved.flv");
                Ui.ClickCell(main, "Save", 0);
                // Clearing Saved here means the later assert shows that the upload itself marks
                // the cast saved.
                sc.Saved = false;
                string uploads = Path.Combine(Ui.SiteData, "uploads");
                // Counted first, since the folder may already hold files or may not exist yet.
                int before = Directory.Exists(uploads) ? Directory.GetFiles(uploads).Length : 0;

                // Expect is set up before the click that raises the login dialog.
                Ui.Expect<Login>(l => Ui.Fill(l, name, "secret"));
                Ui.ClickCell(main, "Upload", 0);

                Assert.True(sc.Saved);
                Assert.Equal(before + 2, Directory.GetFiles(uploads).Length);
                string flv = Directory.GetFiles(uploads, "*.flv").OrderBy(File.GetLastWriteTimeUtc).Last();
                // Both files are compared without their creation date, so only the rest of the
                // bytes must match.
                Assert.Equal(WithoutDate(Path.Combine(Persistor.SaveDir, "saved.flv")), WithoutDate(flv));
                Assert.Equal("Uploaded\nFrom the test\n", File.ReadAllText(Path.ChangeExtension(flv, ".txt")));
            }, 90);
        }

        [Fact]
        public void UploadWithATokenTheSiteRefusesAsksForTheLoginFirst()
        {
            Ui.Run(() =>
            {
                Persistor.UserName = Ui.Account();
                Persistor.Hash = new Website().GetClientId();
                // The site rejects this token, so the upload asks for a login; cancelling it must
                // leave the cast unsaved and the stored token empty.
                Persistor.Token = "refused";
                Persistor.UnsavedFiles = Ui.Wmv(1) + ";";
                MainForm main = Ui.Main();
                Ui.Expect<Login>(l => Ui.Press(l, "Cancel"));
                Ui.ClickCell(main, "Upload", 0);

                Assert.False(Ui.Casts(main).Single().Saved);
                Assert.Equal("", Persistor.Token);
            });
        }

        [Fact]
        public void TheChunkSizeFollowsTheSlowestOfTheLastFiveRates()
        {
            RateKeeper rates = new RateKeeper();
            // 1000 bytes over about 0.2 s is about 5000 per second; the lower bound allows the
            // sleep to overrun.
            rates.Start(1000);
            Thread.Sleep(200);
            rates.End();
            Assert.InRange(rates.SlowestRate, 3000, 5000);
            // Each pass checks the rate, then records a fast round of 1000 bytes in 20 ms. The
            // slow rate stays the slowest until the fifth fast round pushes it out of the window.
            for (int i = 0; i < 5; i++)
            {
                Assert.InRange(rates.SlowestRate, 3000, 5000);
                rates.Start(1000);
                Thread.Sleep(20);
                rates.End();
            }
            Assert.InRange(rates.SlowestRate, 10000, 50000);
        }

        [Fact]
        public void StreamsToBytesReadsAcrossItsStreamsToTheEnd()
        {
            // A 3-byte stream and a 2-byte stream read as one 5-byte sequence.
            StreamsToBytes bytes = new StreamsToBytes(new List<Stream> { new MemoryStream(new byte[] { 1, 2, 3 }), new MemoryStream(new byte[] { 4, 5 }) });
            byte[] buffer = new byte[4];
            Assert.Equal(5, bytes.Length);

            Assert.Equal(4, bytes.ReadBytes(ref buffer, 4));
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, buffer);
            Assert.Equal(1, bytes.LengthRemaining);
            Assert.False(bytes.EOS);

            // Only one byte is left, so the read returns 1 and sets EOS; a further read returns 0.
            Assert.Equal(1, bytes.ReadBytes(ref buffer, 4));
            Assert.Equal(5, buffer[0]);
            Assert.True(bytes.EOS);
            Assert.Equal(0, bytes.ReadBytes(ref buffer, 4));
        }
    }
}
