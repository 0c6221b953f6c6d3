namespace ScreencastRecorder
{
	/// <summary>
	/// Summary description for FrameInfo.
	/// </summary>
	public class FrameInfo
	{
		/// <summary>
		/// fileLoc is the byte offset of the keyframe; pts is its timestamp.
		/// </summary>
		public FrameInfo(long fileLoc, uint pts)
		{
			this.fileLoc = fileLoc;
			this.pts = pts;
		}

		public long fileLoc;
		public uint pts;
		public long dataPosition;
	}
}
