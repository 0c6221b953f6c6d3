/*
 * Writes the FLV file header and then one script-data tag named onMetaData, built from a
 * MetaDataValue, to a stream, big-endian throughout. The tag's size and the filesize number are
 * unknown while writing, so their offsets are saved and Write seeks back to patch them. The stream
 * must therefore support Seek and Length, and it is left positioned after the patched filesize,
 * not at its end.
 */
using System;
using System.IO;

namespace ScreencastRecorder
{
	/// <summary>
	/// Writes an flv header to a stream.
	/// </summary>
	class FlvHdrWriter
	{
		#region constructors.
		/// <summary>
		/// md.keyframes must be non-null, because both keyframe arrays enumerate it.
		/// </summary>
		public FlvHdrWriter(Stream s, MetaDataValue md)
		{
			this.s = s;
			this.md = md;
		}
		#endregion

		public void Write()
		{
			PutString("FLV");
			PutByte(1);          // version
			// Flags byte 5 sets bit 0 (video) and bit 2 (audio).
			PutByte(5);          // only have audio and video.
			// 9 = "FLV" (3) + version (1) + flags (1) + this 4-byte field.
			PutUI32(9);          // Header size.
			PutUI32(0);          // Previous frame size.

			WriteMetaData();
		}

		#region private methods.
		private void WriteMetaData()
		{
			// 18 is the FLV tag type for script data.
			PutByte(18);    // script data block.

			posHdrLen = this.Position;
			PutUI24(0);     // length.
			PutUI24(0);     // timestamp
			PutUI32(0);     // timestamp extended and stream id.

			PutStringWithType("onMetaData");
			PutType(FlvBlockTypes.MIXEDARRAY);
			PutUI32(16);   // length of array.
			
			PutStringWithLen("duration");
			PutDouble(md.duration);
			PutStringWithLen("lasttimestamp");
			PutDouble(md.lasttimestamp);
			PutStringWithLen("lastkeyframetimestamp");
			PutDouble(md.lastkeyframetimestamp);
			PutStringWithLen("width");
			PutDouble(md.width);
			PutStringWithLen("height");
			PutDouble(md.height);
			PutStringWithLen("videodatarate");
			PutDouble(md.videodatarate);
			PutStringWithLen("audiodatarate");
			PutDouble(md.audiodatarate);
			PutStringWithLen("framerate");
			PutDouble(md.framerate);
			PutStringWithLen("creationdate");
			PutStringWithType(md.creationdate);
			PutStringWithLen("filesize");
			// Saved before PutDouble writes its type marker, so the patch rewrites the whole
			// number, marker included.
			posFileLen = s.Position;
			PutDouble(md.filesize);
			PutStringWithLen("metadatacreator");
			PutStringWithType(md.metadatacreator);
			PutStringWithLen("audiocodecid");
			PutDouble(md.audiocodecid);
			PutStringWithLen("videocodecid");
			PutDouble(md.videocodecid);
			PutStringWithLen("audiodelay");
			PutDouble(0.0);
			PutStringWithLen("canSeekToEnd");
			PutBool(true);
			PutStringWithLen("keyframes");
			WriteKeyFramesObject();
			// An empty name followed by the end marker closes the mixed array.
			PutStringWithLen("");
			PutType(FlvBlockTypes.END_OF_OBJECT);

			// Example: a 500-byte body leaves the position at posHdrLen + 510, so hdrLen is 500.
			long hdrLen = s.Position - posHdrLen - 10; // wrote 10 bytes at start of metadata block.

			// Trailing previous-tag size is the data plus the 11-byte tag header: 511 in that
			// example.
			PutUI32((uint)hdrLen + 11);

			s.Seek(posHdrLen, SeekOrigin.Begin);
			PutUI24((uint)hdrLen);
			s.Seek(posFileLen, SeekOrigin.Begin);
			// The stored filesize is md.filesize plus the stream's whole length, which includes
			// the header and metadata bytes just written; md.filesize itself is unchanged.
			PutDouble(md.filesize + s.Length);
		}

		private void WriteKeyFramesObject()
		{
			PutType(FlvBlockTypes.OBJECT);
			WriteFilePosArray();
			WritePtsArray();
			PutStringWithLen("");
			PutType(FlvBlockTypes.END_OF_OBJECT);
		}

		private void WriteFilePosArray()
		{
			PutStringWithLen("filepositions");
			PutType(FlvBlockTypes.ARRAY);
			PutUI32((uint)md.keyframes.Count);

			foreach(FrameInfo fi in md.keyframes)
			{
				// Records, on the shared FrameInfo, the offset of this keyframe's number (its type
				// marker).
				fi.dataPosition = s.Position;
				// write out....
				PutDouble(fi.fileLoc);
			}
		}

		private void WritePtsArray()
		{
			PutStringWithLen("times");
			PutType(FlvBlockTypes.ARRAY);
			PutUI32((uint)md.keyframes.Count);

			foreach(FrameInfo fi in md.keyframes)
			{
				PutDouble(fi.pts);
			}
		}

		private void PutBool(bool val)
		{
			PutType(FlvBlockTypes.BOOL);
			if (val)
			{
				PutByte(1);
			}
			else
			{
				PutByte(0);
			}
		}

		private void PutDate()
		{
			PutType(FlvBlockTypes.DATE);
			PutDouble(0.0);
			PutUI16(0);
		}
		private void PutDouble(double val)
		{
			PutType(FlvBlockTypes.NUMBER);
			// The 64-bit result goes out as 8 bytes, high 32 bits first.
			PutUI64(DoubleConverter.av_dbl2int(val));
		}

		private void PutUI64(ulong val)
		{
			PutUI32((uint) (val >> 32));
			PutUI32((uint) val);
		}

		private void PutStringWithType(string val)
		{
			PutType(FlvBlockTypes.STRING);
			PutStringWithLen(val);
		}

		private void PutStringWithLen(string val)
		{
			// The prefix is the character count cut to 16 bits; PutString writes one byte per
			// character, so the two counts agree.
			PutUI16((uint)val.Length);
			PutString(val);
		}

		private void PutType(FlvBlockTypes type)
		{
			s.WriteByte((byte) type);
		}
		private long Position
		{
			get
			{
				return s.Position;
			}
		}

		private void PutByte(byte b)
		{
			s.WriteByte(b);
		}

		private void PutByteArray(byte[] buf)
		{
			s.Write(buf, 0, buf.Length);
		}

		
		private void PutUI32(uint val)
		{
			byte[] b = new byte[4];
			b[0] = (byte) (val >> 24);
			b[1] = (byte) (val >> 16);
			b[2] = (byte) (val >> 8);
			b[3] = (byte) (val);
			s.Write(b, 0, 4);
		}

		/// <summary>
		/// The top byte of val is dropped: 0x01000005 is written as 00 00 05.
		/// </summary>
		private void PutUI24(uint val)
		{
			byte[] b = new byte[3];
			b[0] = (byte) (val >> 16);
			b[1] = (byte) (val >> 8);
			b[2] = (byte) (val);
			s.Write(b, 0, 3);
		}
		private void PutUI16(uint val)
		{
			byte[] b = new byte[2];
			b[0] = (byte) (val >> 8);
			b[1] = (byte) (val);
			s.Write(b, 0, 2);
		}
		
		private void PutString(string val)
		{
			foreach(char c in val)
			{
				// Each character keeps only its low 8 bits.
				PutByte((byte) c);
			}
		}

		#endregion

		Stream s;
		MetaDataValue md;
		long posHdrLen;
		long posFileLen;
	}
}
