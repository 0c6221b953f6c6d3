/*
 * Talks to the video website over HTTPS. Most public calls fill a name/value collection, send it
 * to a path under the selected site's host, and read the reply into a MiriniaResponse subtype
 * whose fields become the return value. Those requests go through DoComs or DoSecureComs into
 * Coms, which reports failures in a message box instead of throwing. Coms then calls RespondToCom,
 * which shows server messages, opens URLs, records errors or exits the process. For an upload,
 * GetUploadId registers the total size, UploadChunkedFile sends the data in adaptive chunks
 * through UploadChunkEx, and FinalizeUpload takes the returned upload id to obtain the screencast
 * id. Progress leaves the class through the UploadTick event.
 */
using System;
using System.IO;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Diagnostics;
using System.Windows.Forms;
using System.Collections.Generic;

namespace ScreencastRecorder
{
    class Website
    {
        /// <summary>
        /// This separates the parts of the failure message that Coms shows.
        /// </summary>
        private readonly string DblNewLine = Environment.NewLine + Environment.NewLine;
        /// <summary>
        /// These hosts are indexed by the numeric value of whichSite. Scheme and path are added
        /// wherever SiteUrl is used.
        /// </summary>
        private readonly string[] SiteUrls = { "alpha.videohost.example", "videohost.example" };
        private Sites whichSite = Sites.Prod;
        /// <summary>
        /// Only RespondToCom writes this, and only when a reply carries an error. An earlier error
        /// therefore stays visible through later calls that report none.
        /// </summary>
        private string mLastError;

        public Website()
		{	}
        /// <summary>
        /// This is the size of each block written to the request stream in UploadChunkEx, and the
        /// starting capacity of its form-header builder.
        /// </summary>
        private const int ByteArraySize = 4096;
		
		//Gets the last error message from a com.
		public string LastError { get { return mLastError; } }
		
		//Delegate to define the uploader notifier event.
        public delegate void UploadTickHandler(Int64 Completed);
		
		//UploadTick Event Handler.
        public event UploadTickHandler UploadTick;
		
		//Handles a single upload tick and returns it to the calling method.
        private void uploader_UploadTick(FlvUploader uploaderObject)
        {
            OnUploadTick(uploaderObject.TotalSent);
        }
		
		//Passes the total bytes sent to anyone handling the event.
        private void OnUploadTick(Int64 TotalSent)
        {
            // UploadTick is null when nothing has subscribed, and invoking it then would throw.
            if (UploadTick != null)
            {
                UploadTick(TotalSent);
            }
        }
        /// <summary>
        /// The uploader's tick is relayed through uploader_UploadTick to this class's UploadTick.
        /// The reply string is read into a MiriniaUpload and acted on. No try/catch wraps these
        /// steps, unlike the Coms path, so exceptions from the upload or from parsing reach the
        /// caller.
        /// </summary>
        public MiriniaUpload UploadFlvStreams(MemoryStream hdrOut, FileStream infile, NameValueCollection values)
        {
            FlvUploader uploader = new FlvUploader();
            uploader.UploadTick += new ScreencastRecorder.FlvUploader.UploadTickHandler(uploader_UploadTick);
            string res = uploader.UpLoadFlv(values, hdrOut, infile);
            MiriniaUpload miriniaUpload = new MiriniaUpload();
            Communications.ResponseXmlToObject(miriniaUpload, res);
            RespondToCom(miriniaUpload);
            return miriniaUpload;
        }

        /// <summary>
        /// Sends the upload id with the title and description. It returns the screencast id only
        /// when the reply's Status is exactly "Ok", and null otherwise, including when Coms caught
        /// a failure.
        /// </summary>
        public string FinalizeUpload(string username, string id, string token, string uploadId, string title, string description)
        {
            MiriniaFinalize mirinia = new MiriniaFinalize();
            NameValueCollection values = new NameValueCollection(3);
            values["Username"] = username;
            values["Id"] = id;
            values["Token"] = token;
            values["UploadId"] = uploadId;
            values["Title"] = title;
            values["Description"] = description;

            this.DoComs("clients/finalize", mirinia, values);

            if (mirinia.Status == "Ok")
            {
                return mirinia.ScreencastId;
            }

            return null;
        }

        /// <summary>
        /// The total byte count is sent under both Length and TotalSize. The result is whatever Id
        /// the reply set, or null if none was set.
        /// </summary>
        public string GetUploadId(string username, string id, string token, Int64 length)
        {
            MiriniaUploadId uploadIdObj = new MiriniaUploadId();
            NameValueCollection values = new NameValueCollection(3);
            values["Length"] = length.ToString();
            values["Username"] = username;
            values["Id"] = id;
            values["Token"] = token;
            values["TotalSize"] = length.ToString();
            this.DoComs("clients/createupload", uploadIdObj, values);
            return uploadIdObj.Id;
        }
        /// <summary>
        /// The whole reply object is returned, so the caller reads Pass and Id itself.
        /// </summary>
        public MiriniaQuickPass GetQuickLogin(string username, string id, string token)
        {
            MiriniaQuickPass mirinia = new MiriniaQuickPass();
            NameValueCollection values = new NameValueCollection(3);
            values["Username"] = username;
            values["Id"] = id;
            values["Token"] = token;
            this.DoComs("clients/quicklogin", mirinia, values);
            return mirinia;
        }
        /// <summary>
        /// The path ends in a slash, unlike the other request paths.
        /// </summary>
        public bool VerifyPd(string username, string id, string token)
        {
            MiriniaVerifyPd miriniaVerifyPd = new MiriniaVerifyPd();
            NameValueCollection values = new NameValueCollection(3);
            values["Username"] = username;
            values["Id"] = id;
            values["Token"] = token;
            this.DoComs("clients/verifypd/", miriniaVerifyPd, values);
            return miriniaVerifyPd.VerifySuceeded;
        }

        /// <summary>
        /// Only the version is sent; no credentials are included.
        /// </summary>
        public bool CheckIn(string version)
        {
            MiriniaCheckin miriniaCheckin = new MiriniaCheckin();
            NameValueCollection values = new NameValueCollection(1);
            values["version"] = version;
            this.DoComs("clients/checkin", miriniaCheckin, values);
            return miriniaCheckin.StatusOk;
        }

        /// <summary>
        /// The id goes into the path, and no form values are sent.
        /// </summary>
        public bool Verify(long id)
        {
            MiriniaVerify miriniaVerify = new MiriniaVerify();
            this.DoComs("clients/verify/" + id, miriniaVerify, null);
            return miriniaVerify.VerifySuceeded;
        }

        /// <summary>
        /// No values are sent. The new client id comes back in the Hash field.
        /// </summary>
        public string GetClientId()
        {
            MiriniaClientId miriniaId = new MiriniaClientId();
            DoComs("clients/create", miriniaId, null);

            return miriniaId.Hash;
        }

        /// <summary>
        /// There are three possible results. When the stored Persistor.Hash is empty, it returns ""
        /// without contacting the server. It returns the token when the reply set one, and null
        /// otherwise. The password is sent under the key "Pd".
        /// </summary>
        public string Login(string username, string password, string clientId)
        {
            NameValueCollection values = new NameValueCollection();

            if (Persistence.Persistor.Hash == "")
            {
                return "";
            }
            values["Id"] = clientId;
            values["Username"] = username;
            values["Pd"] = password;

            MiriniaLogin miriniaLogin = new MiriniaLogin();
            DoSecureComs("clients/enter", miriniaLogin, values);

            if (miriniaLogin.IsTokenSet)
            {
                return miriniaLogin.Token;
            }

            return null;
        }
        private void DoSecureComs(string url, MiriniaResponse obj, NameValueCollection values)
        {
            url = "https://" + SiteUrl + "/" + url;
            Coms(url, obj, values);
        }
        private void DoComs(string url, MiriniaResponse obj, NameValueCollection values)
        {
            url = "https://" + SiteUrl + "/" + url;
            Coms(url, obj, values);
        }
        /// <summary>
        /// Every exception is caught here, and RespondToCom is then skipped. The caller sees only
        /// what the object held when the failure occurred, so the public wrappers return null or
        /// false.
        /// </summary>
        private void Coms(string url, MiriniaResponse obj, NameValueCollection values)
        {
            try
            {
                Communications.MiriniaCom(url, obj, values);
                RespondToCom(obj);
            }
            catch (System.Exception e)
            {
                MessageBox.Show("Communications with website failed:" + DblNewLine + e.Message + DblNewLine + "You will not be able to perform that action at this time.");
            }
        }
        public Sites Site
        {
            get { return whichSite; }
            set { whichSite = value; }
        }
        private string SiteUrl
        {
            // The cast indexes a two-entry array, so any Sites value whose number is not 0 or 1
            // throws IndexOutOfRangeException.
            get { return SiteUrls[(int)whichSite]; }
        }
        /// <summary>
        /// The exit check runs last. MessageBox.Show blocks until the box is dismissed, so the user
        /// reads the server's message before the process ends.
        /// </summary>
        public void RespondToCom(MiriniaResponse res)
        {
            if (res.HasMessage)
            {
                MessageBox.Show(res.Message, "Message", MessageBoxButtons.OK);
            }
            if (res.HasUrl && res.Url.StartsWith("http://", StringComparison.Ordinal))
            {
                Shell.Open(res.Url);
            }
            if (res.MiriniaError != null)
            {
                mLastError = res.MiriniaError;
            }
            if (res.TerminateSet)
            {
                Environment.Exit(0);
            }
        }
        /// <summary>
        /// Builds a multipart/form-data body by hand: a boundary line, one part per query value, a
        /// file part header, lenToUpload raw bytes from rdr, and a closing boundary. It returns the
        /// raw reply text, and the caller parses it.
        /// </summary>
        public string UploadChunkEx(CompoundStreamReader rdr, NameValueCollection querystring, int lenToUpload)
        {
            string basePath = "/clients/uploadchunk";
            string fileParamName = "inFile";

            string httpMethod = "POST";
            string contentType = "application/octet-stream";

            // The boundary is the current tick count in hex behind ten dashes. It is unique per
            // call and must not occur in the uploaded data.
            string boundary = "----------" + DateTime.Now.Ticks.ToString("x");

            Uri url = new Uri("https://" + SiteUrl + basePath);

            HttpWebRequest hwRequest = (HttpWebRequest)WebRequest.Create(url);
            hwRequest.CookieContainer = new CookieContainer();
            hwRequest.ContentType = "multipart/form-data; boundary=" + boundary;
            hwRequest.Method = httpMethod;

            StringBuilder nvsBuilder = new StringBuilder(ByteArraySize);
            nvsBuilder.Append("--");
            nvsBuilder.Append(boundary);
            nvsBuilder.Append(Environment.NewLine);

            // Each field is followed by a boundary line, so the file part header can start
            // directly after the last one.
            if (querystring != null)
            {
                foreach (string key in querystring.Keys)
                {
                    nvsBuilder.Append("Content-Disposition: form-data; name=\"");
                    nvsBuilder.Append(key);
                    nvsBuilder.Append("\"");
                    nvsBuilder.Append(Environment.NewLine);
                    nvsBuilder.Append(Environment.NewLine);
                    nvsBuilder.Append(querystring.Get(key));
                    nvsBuilder.Append(Environment.NewLine);
                    nvsBuilder.Append("--");
                    nvsBuilder.Append(boundary);
                    nvsBuilder.Append(Environment.NewLine);
                }
            }

            nvsBuilder.Append("Content-Disposition: form-data; name=\"");
            nvsBuilder.Append(fileParamName);
            nvsBuilder.Append("\"; filename=\"");
            Random rand = new Random();
            // This yields a number from 10000 to 89999, so the file name varies from request to
            // request.
            string salt = ((int)((rand.NextDouble() * 80000) + 10000)).ToString();
            nvsBuilder.Append("file" + salt + ".flv");


            nvsBuilder.Append("\"");
            nvsBuilder.Append(Environment.NewLine);
            nvsBuilder.Append("Content-Type: ");
            nvsBuilder.Append(contentType);
            nvsBuilder.Append(Environment.NewLine);
            nvsBuilder.Append(Environment.NewLine);

            string nvsData = nvsBuilder.ToString();

            byte[] nvsBytes = Encoding.UTF8.GetBytes(nvsData);

            byte[] trailerBytes = Encoding.ASCII.GetBytes(Environment.NewLine + "--" + boundary + "--" + Environment.NewLine);

            // ContentLength is fixed before anything is written, so the header, data and trailer
            // bytes written below must total exactly contentLen.
            long contentLen = nvsBytes.Length + trailerBytes.Length + lenToUpload;

            hwRequest.ContentLength = contentLen;
            using (Stream requestStream = hwRequest.GetRequestStream())
            {
                requestStream.Write(nvsBytes, 0, nvsBytes.Length);
                // For example, lenToUpload 10000 gives chunkCount 2 and remainder 1808, so
                // chunkCount becomes 3 and the reads are 4096, 4096 and 1808 bytes.
                int chunkCount = lenToUpload / ByteArraySize;
                int lastChunkLen = lenToUpload % ByteArraySize;
                if (lastChunkLen != 0) chunkCount++;
                int uploadCountup = 0;
                byte[] chunkBytes = new byte[ByteArraySize];
                int thisChunk = 0;
                for (int i = 0; i < chunkCount; i++)
                {
                    if (i == chunkCount - 1 && lastChunkLen != 0)
                    {
                        thisChunk = lastChunkLen;
                    }
                    else
                    {
                        thisChunk = ByteArraySize;
                    }
                    int j = 0;
                    // Only the bytes actually delivered are written, which may be fewer than
                    // thisChunk.
                    int bytesRead = rdr.ReadBytes(ref chunkBytes, thisChunk);
                    requestStream.Write(chunkBytes, 0, bytesRead);
                    uploadCountup += bytesRead;
                    // j is reset to 0 on each pass, so this fires after every chunk. The value
                    // reported is the count of bytes consumed from rdr overall, not just in this
                    // request.
                    if (j % 10 == 0)
                    {
                        OnUploadTick(rdr.Length - rdr.LengthRemaining);
                    }
                    j++;
                }
                requestStream.Write(trailerBytes, 0, trailerBytes.Length);
            }

            using (WebResponse response = hwRequest.GetResponse())
            {
                Stream responseStream = response.GetResponseStream();
                StreamReader answerReader = new StreamReader(responseStream);
                return answerReader.ReadToEnd();
            }
        }


        /// <summary>
        /// Only the upload id is returned. Each chunk's status goes only to RespondToCom, and a
        /// status other than "Ok" does not stop the loop.
        /// </summary>
        public string UploadChunkedFile(List<Stream> streams, string username, string id, string token)
        {
            StreamsToBytes bytes = new StreamsToBytes(streams);
            string uploadId = this.GetUploadId(username, id, token, bytes.Length);
            // Without an id nothing is sent, and null is returned.
            if (uploadId == null) return null;
            RateKeeper rateKeeper = new RateKeeper();
            // The first chunk is 100 KiB. Later sizes come from the measured rate.
            int chunkSize = 100 * 1024;

            NameValueCollection qs = new NameValueCollection(3);
            qs["Username"] = username;
            qs["Id"] = id;
            qs["Token"] = token;
            qs["UploadId"] = uploadId;
            int index = 0;
            string resultstring = null;

            while (!bytes.EOS)
            {
                // The last chunk shrinks to what is left, so the final Length value can be smaller
                // than the others.
                if (chunkSize > bytes.LengthRemaining) chunkSize = (int)bytes.LengthRemaining;
                qs["Length"] = chunkSize.ToString();
                qs["Index"] = index.ToString();
                // The timing spans the whole request, reply included, and feeds SlowestRate below.
                rateKeeper.Start(chunkSize);
                resultstring = UploadChunkEx(bytes, qs, chunkSize);
                rateKeeper.End();
                MiriniaChunkUploadStatus status = new MiriniaChunkUploadStatus();
                Communications.ResponseXmlToObject(status, resultstring);
                this.RespondToCom(status);
                // The next chunk is three times the slowest measured rate, capped at 1,000,000.
                // For example, SlowestRate 50000 gives 150000, and 400000 gives 1200000, which is
                // cut to 1000000.
                chunkSize = (int)(rateKeeper.SlowestRate * 3);
                // A negative result is also replaced by the cap.
                if (chunkSize < 0) chunkSize = 1000000;
                if (chunkSize > 1000000) chunkSize = 1000000;
                index++;
            }

            return uploadId;
        }
    }
}
