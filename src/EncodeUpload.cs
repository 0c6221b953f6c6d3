using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Windows.Forms;
using static ScreencastRecorder.Persistence;

namespace ScreencastRecorder
{
    /// <summary>
    /// Encodes a cast to FLV, gives it a new header whose onMetaData holds its duration, size and
    /// key frames, and then saves it to a file the user picks or uploads it to the website. Ends
    /// with DialogResult OK once saved or uploaded, otherwise Cancel.
    /// </summary>
    public partial class EncodeUpload : Form
    {
        private ScreenCast sc;
        private bool save;
        private String flvFile = Path.GetTempFileName();
        private FlvEncoder enc;
        private ProgressBarUpdater encodeProgress;

        public EncodeUpload(ScreenCast sc, bool save)
        {
            // The title first, so that the designer's ClientSize allows for the caption it adds.
            Text = (save ? "Saving " : "Uploading ") + sc.Title;
            InitializeComponent();
            this.sc = sc;
            this.save = save;
        }

        private void EncodeUpload_Load(object sender, EventArgs e)
        {
            enc = new FlvEncoder(sc.FileName, flvFile, Handle);
            enc.Complete += new FlvEncoder.FlvEncoderComplete(enc_Complete);
            enc.Start();
            encodeProgress = new ProgressBarUpdater(pbProgress, lElapsed, lEstimate, lRemaining, enc.TotalDuration);
            tmProgress.Start();
        }

        private void tmProgress_Tick(object sender, EventArgs e)
        {
            encodeProgress.UpdateProgress(enc.Completed);
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == FlvEncoder.WM_GRAPHNOTIFY)
                enc.ProcessGraphNotify();

            base.WndProc(ref m);
        }

        private void enc_Complete()
        {
            tmProgress.Stop();

            MemoryStream data;
            MemoryStream hdr = WriteHeader(out data);
            File.Delete(flvFile);

            DialogResult = save ? SaveFlv(hdr, data) : UploadFlv(hdr, data);
        }

        /// <summary>
        /// Reads the encoded FLV and writes its new header. data is the FLV's tags after its own
        /// header and script tag; the key frame positions in the new header point at the same tags
        /// when data follows it.
        /// </summary>
        private MemoryStream WriteHeader(out MemoryStream data)
        {
            byte[] flv = File.ReadAllBytes(flvFile);
            // The file header and the first previous-tag size are 13 bytes; the script tag adds its
            // 11-byte tag header, its 24-bit data size and a previous-tag size.
            int dataStart = 13 + 11 + ((flv[14] << 16) | (flv[15] << 8) | flv[16]) + 4;
            data = new MemoryStream(flv, dataStart, flv.Length - dataStart);

            FlvFileReader ff = new FlvFileReader(new MemoryStream(flv));
            ff.ReadFlv(true);
            ff.CloseFile();
            NameValueCollection v = ff.Values;

            // The last tag starts its previous-tag size, taken from the file's last 4 bytes, before
            // them; its timestamp is 24 bits and an upper 8.
            int last = flv.Length - 4 - ((flv[flv.Length - 4] << 24) | (flv[flv.Length - 3] << 16) | (flv[flv.Length - 2] << 8) | flv[flv.Length - 1]);

            MetaDataValue md = new MetaDataValue();
            md.duration = MetaNumber(v, "duration");
            md.lasttimestamp = ((flv[last + 7] << 24) | (flv[last + 4] << 16) | (flv[last + 5] << 8) | flv[last + 6]) / 1000.0;
            md.keyframes = ff.KeyFrames;
            md.lastkeyframetimestamp = md.keyframes.Count > 0 ? md.keyframes[md.keyframes.Count - 1].pts / 1000.0 : 0;
            md.width = ff.VideoSize.Width;
            md.height = ff.VideoSize.Height;
            md.framerate = MetaNumber(v, "framerate");
            md.videodatarate = MetaNumber(v, "videodatarate");
            md.audiodatarate = MetaNumber(v, "audiodatarate");
            md.videocodecid = MetaNumber(v, "videocodecid");
            md.audiocodecid = MetaNumber(v, "audiocodecid");
            md.creationdate = DateTime.Now.ToString("ddd MMM dd HH:mm:ss yyyy");
            md.filesize = data.Length;

            MemoryStream hdr = new MemoryStream();
            new FlvHdrWriter(hdr, md).Write();

            // Each key frame position is a NUMBER at dataPosition: its type byte, then 8 bytes.
            // The reader's position is the byte after the tag type.
            foreach (FrameInfo fi in md.keyframes)
            {
                byte[] pos = BitConverter.GetBytes(DoubleConverter.av_dbl2int(fi.fileLoc - 1 - dataStart + hdr.Length));
                Array.Reverse(pos);
                hdr.Seek(fi.dataPosition + 1, SeekOrigin.Begin);
                hdr.Write(pos, 0, pos.Length);
            }

            hdr.Position = 0;
            return hdr;
        }

        private static double MetaNumber(NameValueCollection v, String name)
        {
            String s = v["flv.onMetaData." + name + "."];
            return s == null ? 0 : double.Parse(s);
        }

        private DialogResult SaveFlv(MemoryStream hdr, MemoryStream data)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.InitialDirectory = Persistor.SaveDir;
            sfd.Filter = "Flash video (*.flv)|*.flv";

            if (sfd.ShowDialog(this) != DialogResult.OK)
                return DialogResult.Cancel;

            Persistor.SaveDir = Path.GetDirectoryName(sfd.FileName);

            using (FileStream fs = File.Create(sfd.FileName))
            {
                hdr.WriteTo(fs);
                data.WriteTo(fs);
            }

            return DialogResult.OK;
        }

        private DialogResult UploadFlv(MemoryStream hdr, MemoryStream data)
        {
            Website w = new Website();
            ProgressBarUpdater uploadProgress = new ProgressBarUpdater(pbProgress, lElapsed, lEstimate, lRemaining, hdr.Length + data.Length);
            w.UploadTick += new Website.UploadTickHandler(uploadProgress.UpdateProgress);

            List<Stream> streams = new List<Stream>();
            streams.Add(hdr);
            streams.Add(data);

            String uploadId = w.UploadChunkedFile(streams, Persistor.UserName, Persistor.Hash, Persistor.Token);
            String screencastId = w.FinalizeUpload(Persistor.UserName, Persistor.Hash, Persistor.Token,
                uploadId, sc.Title, sc.Description);

            return screencastId != null ? DialogResult.OK : DialogResult.Cancel;
        }
    }
}
