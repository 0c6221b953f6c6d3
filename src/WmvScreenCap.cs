using System;
using System.Drawing;
using WMEncoderLib;

namespace ScreencastRecorder 
{
	/// <summary>
	/// Encodes a screen cap stream into a WMV file
	/// </summary>
	internal class WmvScreenCap
	{
		#region Delegates and Events
		/// <summary>
		/// Raised from enc_OnStateChange when the encoder reports it has paused.
		/// </summary>
		public delegate void DelPaused();
		public event DelPaused Paused;
		private void OnPaused()
		{
			if (Paused != null)
			{
				Paused();
			}
		}

		public delegate void DelRecording();
		public event DelRecording Recording;
		private void OnRecording()
		{
			if (Recording != null)
			{
				Recording();
			}
		}

		public delegate void DelStopped();
		public event DelStopped Stopped;
		private void OnStopped()
		{
			if (Stopped != null)
			{
				Stopped();
			}
		}
		#endregion

		#region constructors.

		/// <summary>
		/// Prepares the encoder: a screen-capture source cropped to winLoc within screen, sent to
		/// fileName.
		/// </summary>
		public WmvScreenCap(string fileName, Rectangle screen, Rectangle winLoc)
		{
			this.fileName = fileName;
			this.screen = screen;
			this.winLoc = winLoc;

			enc = new WMEncoder();
			IWMEncVideoSource2 src = (IWMEncVideoSource2)enc.SourceGroupCollection.Add("SG_1").AddSource(WMENC_SOURCE_TYPE.WMENC_VIDEO);
			src.SetInput("ScreenCap://ScreenCapture1", "", "");
			src.CroppingLeftMargin = winLoc.Left - screen.Left;
			src.CroppingTopMargin = winLoc.Top - screen.Top;
			src.CroppingRightMargin = screen.Right - winLoc.Right;
			src.CroppingBottomMargin = screen.Bottom - winLoc.Bottom;
			enc.File.LocalFileName = fileName;
			enc.OnStateChange += new _IWMEncoderEvents_OnStateChangeEventHandler(enc_OnStateChange);
			enc.OnArchiveStateChange += new _IWMEncoderEvents_OnArchiveStateChangeEventHandler(enc_OnArchiveStateChange);
			readyToCap = true;
		}
		#endregion


		#region public properties and methods.

		/// <summary>
		/// Starts the recording the capture source
		/// </summary>
		public void Record()
		{
			// readyToCap is set once the constructor has prepared the encoder.
			if (!readyToCap)
			{
				throw new Exception("Not ready to record!");
			}
			enc.Start();			
		}

		/// <summary>
		/// True if the encoder is running
		/// </summary>
		public bool Running
		{
			get
			{
				// Running is false before an encoder exists, so it can be polled at any time.
				if (enc == null)
				{
					return false;
				}
				return enc.RunState == WMENC_ENCODER_STATE.WMENC_ENCODER_RUNNING;
			}
		}

		/// <summary>
		/// Pauses the encoder
		/// </summary>
		public void Pause()
		{
			// Pause and Stop call the encoder directly and fail while enc is null.
			enc.Pause();
		}

		/// <summary>
		/// Stops the encoder
		/// </summary>
		public void Stop()
		{
			enc.Stop();
		}

		#endregion

		private void enc_OnArchiveStateChange(WMEncoderLib.WMENC_ARCHIVE_TYPE enumArchive, WMEncoderLib.WMENC_ARCHIVE_STATE enumState)
		{
			
		}

		/// <summary>
		/// Maps encoder state changes onto the three events; all other states raise nothing.
		/// </summary>
		private void enc_OnStateChange(WMEncoderLib.WMENC_ENCODER_STATE enumState)
		{
			switch(enumState)
			{
				case WMENC_ENCODER_STATE.WMENC_ENCODER_PAUSED:
					OnPaused();
					break;
				case WMENC_ENCODER_STATE.WMENC_ENCODER_RUNNING:
					OnRecording();
					break;
				case WMENC_ENCODER_STATE.WMENC_ENCODER_STOPPED:
					OnStopped();
					break;
			}
		}

		private string fileName;

		private WMEncoderLib.WMEncoder enc;
		private Rectangle screen;
		private Rectangle winLoc;

		private bool readyToCap = false;		
	}
}
