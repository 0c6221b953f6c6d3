/*
 * Plain bag of recording values that FlvHdrWriter writes into the onMetaData tag, along with the
 * keyframe list whose FrameInfo entries supply file positions and timestamps.
 */
using System;
using System.Collections.Generic;

namespace ScreencastRecorder
{
	/// <summary>
	/// Summary description for MetaData.
	/// </summary>
	public class MetaDataValue
	{
		#region public properties and methods.

		public double duration;
		public double lasttimestamp;     // Last timestamp.
		public double lastkeyframetimestamp;
		public double width;
		public double height;
		public double videodatarate;   // will be updated.
		public double audiodatarate;
		public double framerate;       // average recording framerate.
		/// <summary>
		/// FlvHdrWriter adds its output stream's length to this when patching the header.
		/// </summary>
		public double filesize;        // original file size.
		public double videosize = 0;
		public double audiosize = 0;
		public double datasize;
		public string creationdate = "unknown";
		public string metadatacreator = "MIRINIARec V1.0";
		public DateTime metadatadate = DateTime.Today;
		public double audiocodecid;
		public double videocodecid;
		public double audiodelay = 0;
		public bool canSeekToEnd;
		/// <summary>
		/// No initializer; it must be assigned before FlvHdrWriter.Write runs.
		/// </summary>
		public List<FrameInfo> keyframes;

		#endregion
	}
}
