/*
 * Treats a list of streams as one byte sequence, read in order from each stream's current
 * position. ReadBytes fills the caller's buffer across stream boundaries and moves currentStream
 * on whenever a stream is exhausted; EOS, Length and LengthRemaining all derive from that index
 * and the streams' Position and Length.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ScreencastRecorder
{

	/// <summary>
	/// Converts a series of input streams to bytes
	/// </summary>
	class StreamsToBytes : CompoundStreamReader
	{
		#region constructors
		/// <summary>
		/// Only the references are copied, so later changes to the passed list have no effect here.
		/// </summary>
		public StreamsToBytes(List<Stream> streams)
		{
			foreach(Stream s in streams)
			{
				this.streams.Add(s);
			}
		}
		#endregion

		#region public methods
		public long LengthRemaining
		{
			get
			{
				long sum = 0;
				for (int i=currentStream; i < streams.Count; i++)
				{
					Stream s = streams[i];
					sum += s.Length - s.Position;
				}
				return sum;
			}
		}

		public void AddStream(Stream s)
		{
			if (haveRead)
			{
				throw new Exception("Already have started reading.");
			}
			streams.Add(s);
		}

		public bool EOS
		{
			get 
			{
				if (currentStream >= streams.Count)
				{
					return true;
				}

				// An earlier stream at its end still reports false until ReadBytes moves past it.
				if ( (currentStream == streams.Count -1) && 
					(streams[currentStream].Position == streams[currentStream].Length) 
					)
				{
					return true;
				}
				return false;
			}
		}

		public long Length
		{
			get
			{
				long sum = 0;
				foreach(Stream s in streams)
				{
					sum += s.Length;
				}
				return sum;
			}
		}

		/// <summary>
		/// Fills outBuf from index 0. Example with streams of 3 and 5 bytes and a request for 6:
		/// the first read gives 3, the next returns 0 and advances, and 3 more come from the second
		/// stream, returning 6.
		/// </summary>
		public int ReadBytes(ref byte[] outBuf, int bytesToRead)
		{
			int bytesRead = 0;
			int     bytesToTransfer = bytesToRead;

			// no data available!
			if (EOS)
			{
				return 0;
			}

			int currentRead;
			do
			{
				currentRead = streams [currentStream].Read (outBuf, bytesRead, bytesToTransfer - bytesRead);
				bytesRead += currentRead;
	
				if ( (currentRead == 0) || (!streams[currentStream].CanRead) )
				{
					currentStream++;
					// Stops once the last stream is exhausted, so streams is never indexed past
					// its end and the result may be short.
					if ( currentStream == streams.Count )
					{
						break;
					}
				}
			} while (bytesRead < bytesToTransfer);

			return bytesRead;
		}
		#endregion

		#region fields
		private int currentStream = 0;
		private List<Stream> streams = new List<Stream>();
		private bool haveRead = false;
		#endregion
	}
}
