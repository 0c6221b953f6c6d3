using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.IO;
using System.Xml.XPath;
using System.Text;
using System.Runtime.CompilerServices;

namespace ScreencastRecorder
{
	/// <summary>
	/// Uploads flv streams to the server.
	/// </summary>
	internal class FlvUploader
	{
		#region events and handlers
		public delegate void UploadTickHandler(FlvUploader uploaderObject);
		public event UploadTickHandler UploadTick;
		private void OnUploadTick()
		{
			if (UploadTick != null)
			{
				UploadTick(this);
			}
		}
		#endregion

		#region properties and methods

		/// <summary>
		/// Uploads the two streams to flvserve
		/// </summary>
		/// <param name="values">name/value pairs</param>
		/// <param name="hdr">flv header stream</param>
		/// <param name="data">flv data stream</param>
		/// <returns></returns>
		public string UpLoadFlv(NameValueCollection values, Stream hdr, Stream data)
		{
			// Both streams are rewound, so a stream that was just written is sent from its start.
			hdr.Seek(0, SeekOrigin.Begin);
			data.Seek(0, SeekOrigin.Begin);

			// upload the streams.
			List<Stream> streamList = new List<Stream>(2);
			streamList.Add(hdr);
			streamList.Add(data);
			CookieContainer cookies = new CookieContainer();
			// A new cookie container is used for each upload, so no cookies carry over between
			// calls.
			return UploadFileEx(streamList, "http://upload.example/clients/upfile", null, values, cookies);
		}

		/// <summary>
		/// UploadFileEx modified to work with multiple input streams.
		/// </summary>
		/// <param name="streams"></param>
		/// <param name="url"></param>
		/// <param name="contenttype"></param>
		/// <param name="querystring"></param>
		/// <param name="cookies"></param>
		/// <returns></returns>
		public string UploadFileEx(List<Stream> streams, string url, string contenttype, NameValueCollection querystring, CookieContainer cookies) 
		{
			string inFile = "inFile";
			// inFile is a literal here, so this fallback never runs.
			if ((inFile == null) || (inFile.Length == 0)) 
			{
				inFile = "file";
			}

			if ((contenttype == null) || (contenttype.Length == 0)) 
			{
				contenttype = "application/octet-stream";
			}

			string qsStr = "";

			Uri uri=new Uri(url+qsStr);

			// The boundary is taken from the current tick count in hex, so it changes from one
			// request to the next.
			string boundary = "----------" + DateTime.Now.Ticks.ToString("x");
			HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(uri);
			webrequest.CookieContainer = cookies;
			webrequest.ContentType = "multipart/form-data; boundary=" + boundary;
			webrequest.Method = "POST";

			// Build up the post message header
			StringBuilder sb = new StringBuilder();
			sb.Append("--");
			sb.Append(boundary);
			sb.Append("\r\n");

			if (querystring != null)
			{
				// Each form field ends with a boundary line, and the file part then reuses the
				// last boundary line as its opening.
				foreach (string key in querystring.Keys)
				{
					sb.Append("Content-Disposition: form-data; name=\"");
					sb.Append(key);
					sb.Append("\"");
					sb.Append("\r\n");
					sb.Append("\r\n");
					sb.Append(querystring.Get(key));
					sb.Append("\r\n");
					sb.Append("--");
					sb.Append(boundary);
					sb.Append("\r\n");
				}
			}

			sb.Append("Content-Disposition: form-data; name=\"");
			sb.Append(inFile);
			sb.Append("\"; filename=\"");

			// set the file name to some arbitrary value.
			Random r = new Random();
			// The file name is file plus a random number from 10000 to 89999, followed by .flv.
			string salt = ((int) (((r.NextDouble() * 80000.0)) + 10000)).ToString();
			sb.Append("file" + salt + ".flv");

			sb.Append("\"");
			sb.Append("\r\n");
			sb.Append("Content-Type: ");
			sb.Append(contenttype);
			sb.Append("\r\n");
			sb.Append("\r\n");

			string postHeader = sb.ToString();
			byte[] postHeaderBytes = Encoding.UTF8.GetBytes(postHeader);

			// Build the trailing boundary string as a byte array
			byte[] boundaryBytes = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");

			// calculate content-length.
			long contentLength = postHeaderBytes.Length + boundaryBytes.Length;
			foreach(Stream s in streams)
			{
				contentLength += s.Length;
			}

			webrequest.ContentLength = contentLength;

			// get the http stream from our web request.
			using (Stream reqStream = webrequest.GetRequestStream())
			{
				reqStream.Write(postHeaderBytes, 0, postHeaderBytes.Length);

				// calculate total bytes to be sent so we can update 
				// progress bar.
				foreach(Stream s in streams)
				{
					// totalSize and currentSent are never reset, so they keep growing when one
					// uploader is used more than once.
					totalSize += s.Length;
				}

				// send our data.
				foreach(Stream inputStream in streams)
				{
					// The buffer holds at most 4096 bytes and is smaller for short streams; an empty
					// stream gives a zero-length buffer, and Read then returns 0 at once.
					byte[] buffer = new Byte[Math.Min(ByteArraySize, (int)inputStream.Length)];
					int bytesRead = 0;
					int count = 0;

					while( (bytesRead = inputStream.Read(buffer, 0, buffer.Length)) != 0)
					{
						reqStream.Write(buffer, 0, bytesRead);
						currentSent += bytesRead;

						// UploadTick is raised on the first chunk and then on every fifth chunk, with
						// one last tick after all the data.
						if (count % 5 == 0)
						{
							OnUploadTick();
						}
						count++;
					}
				}
				OnUploadTick();

				reqStream.Write(boundaryBytes, 0, boundaryBytes.Length);
			}

			// Get the response.
			using (WebResponse webresponse = webrequest.GetResponse())
			{
				Stream webstream = webresponse.GetResponseStream();
				StreamReader responseReader = new StreamReader(webstream);
				// Returns the server's reply text, which is XML.
				return responseReader.ReadToEnd();
			}
		}

		/// <summary>
		/// handles the details of uploading chunks.
		/// </summary>
		/// <param name="chunks">streams to upload.</param>
		/// <param name="url">destination url</param>
		/// <param name="contenttype">type of input streams</param>
		/// <param name="querystring">name/value pairs</param>
		/// <param name="cookies">http cookies</param>
		/// <returns>xml response.</returns>
		public string UploadChunks(List<Stream> streams, string url, string contenttype, NameValueCollection querystring, CookieContainer cookies) 
		{
			// hopefully this wont get used.
			string inFile = "inFile";
			if ((inFile == null) || (inFile.Length == 0)) 
			{
				inFile = "file";
			}

			if ((contenttype == null) || (contenttype.Length == 0)) 
			{
				contenttype = "application/octet-stream";
			}

			string qsStr = "";

			Uri uri=new Uri(url+qsStr);

			string boundary = "----------" + DateTime.Now.Ticks.ToString("x");
			HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(uri);
			webrequest.CookieContainer = cookies;
			webrequest.ContentType = "multipart/form-data; boundary=" + boundary;
			webrequest.Method = "POST";

			// Build up the post message header
			StringBuilder sb = new StringBuilder();
			sb.Append("--");
			sb.Append(boundary);
			sb.Append("\r\n");

			if (querystring != null)
			{
				foreach (string key in querystring.Keys)
				{
					sb.Append("Content-Disposition: form-data; name=\"");
					sb.Append(key);
					sb.Append("\"");
					sb.Append("\r\n");
					sb.Append("\r\n");
					sb.Append(querystring.Get(key));
					sb.Append("\r\n");
					sb.Append("--");
					sb.Append(boundary);
					sb.Append("\r\n");
				}
			}

			sb.Append("Content-Disposition: form-data; name=\"");
			sb.Append(inFile);
			sb.Append("\"; filename=\"");

			// set the file name to some arbitrary value.
			Random r = new Random();
			string salt = ((int) (((r.NextDouble() * 80000.0)) + 10000)).ToString();
			sb.Append("file" + salt + ".flv");

			sb.Append("\"");
			sb.Append("\r\n");
			sb.Append("Content-Type: ");
			sb.Append(contenttype);
			sb.Append("\r\n");
			sb.Append("\r\n");

			string postHeader = sb.ToString();
			byte[] postHeaderBytes = Encoding.UTF8.GetBytes(postHeader);

			// Build the trailing boundary string as a byte array
			byte[] boundaryBytes = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");

			// calculate content-length.
			long contentLength = postHeaderBytes.Length + boundaryBytes.Length;
			foreach(Stream s in streams)
			{
				contentLength += s.Length;
			}

			webrequest.ContentLength = contentLength;

			// get the http stream from our web request.
			using (Stream reqStream = webrequest.GetRequestStream())
			{
				reqStream.Write(postHeaderBytes, 0, postHeaderBytes.Length);

				// calculate total bytes to be sent so we can update 
				// progress bar.
				foreach(Stream s in streams)
				{
					totalSize += s.Length;
				}

				// send our data.
				foreach(Stream inputStream in streams)
				{
					byte[] buffer = new Byte[Math.Min(ByteArraySize, (int)inputStream.Length)];
					int bytesRead = 0;
					int count = 0;

					while( (bytesRead = inputStream.Read(buffer, 0, buffer.Length)) != 0)
					{
						reqStream.Write(buffer, 0, bytesRead);
						currentSent += bytesRead;

						if (count % 5 == 0)
						{
							OnUploadTick();
						}
						count++;
					}
				}
				OnUploadTick();

				reqStream.Write(boundaryBytes, 0, boundaryBytes.Length);
			}

			// Get the response.
			using (WebResponse webresponse = webrequest.GetResponse())
			{
				Stream webstream = webresponse.GetResponseStream();
				StreamReader responseReader = new StreamReader(webstream);
				return responseReader.ReadToEnd();
			}
		}

		/// <summary>
		/// Asks the server for an upload id tied to the user and the total size.
		/// </summary>
		private string GetUploadId(string username, string id, string token, long totalSize)
		{
			Website w = new Website();
			return w.GetUploadId(username, id, token, totalSize);
		}

		/// <summary>
		/// Return range of bytes read and sent downstream
		/// </summary>
		public long TotalSize
		{
			get { return totalSize; }
		}

		/// <summary>
		/// Total number of bytes which followed through.
		/// </summary>
		public long TotalSent
		{
			get { return currentSent; }
		}

		#endregion

		#region fields
		private const int ByteArraySize = 4096;
		private long totalSize = 0;
		private long currentSent = 0;
		#endregion
	}
}
