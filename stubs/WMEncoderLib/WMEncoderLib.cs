// Stand-in for the Windows Media Encoder interop library (WMEncoderLib); the encoder itself is a
// Windows host program and capture device. It holds only what WmvScreenCap calls: a screen-capture
// video source cropped by margins, the archive file, Start, Pause, Stop, RunState and the two
// events. The capture is handed to ffmpeg: x11grab of the current DISPLAY, cropped, into the file
// as WMV (ASF, wmv2, with silent wmav2 audio, as these machines have no sound device). wmv2 needs
// even sizes, so an odd width or height loses its last pixel. Each stretch from Start to Pause is a
// segment of its own, and Stop joins them into the file.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

namespace WMEncoderLib
{
    public enum WMENC_ENCODER_STATE
    {
        WMENC_ENCODER_STARTING = 1,
        WMENC_ENCODER_RUNNING = 2,
        WMENC_ENCODER_PAUSED = 3,
        WMENC_ENCODER_STOPPING = 4,
        WMENC_ENCODER_STOPPED = 5
    }

    public enum WMENC_ARCHIVE_TYPE { WMENC_ARCHIVE_LOCAL = 1 }

    public enum WMENC_ARCHIVE_STATE { WMENC_ARCHIVE_RUNNING = 1, WMENC_ARCHIVE_PAUSED = 2, WMENC_ARCHIVE_STOPPED = 3 }

    public enum WMENC_SOURCE_TYPE { WMENC_AUDIO = 1, WMENC_VIDEO = 2 }

    public delegate void _IWMEncoderEvents_OnStateChangeEventHandler(WMENC_ENCODER_STATE enumState);

    public delegate void _IWMEncoderEvents_OnArchiveStateChangeEventHandler(WMENC_ARCHIVE_TYPE enumArchive, WMENC_ARCHIVE_STATE enumState);

    public interface IWMEncSourceGroupCollection
    {
        IWMEncSourceGroup Add(string bstrName);
    }

    public interface IWMEncSourceGroup
    {
        IWMEncSource AddSource(WMENC_SOURCE_TYPE enumType);
    }

    public interface IWMEncSource
    {
        void SetInput(string bstrInput, string bstrScheme, string bstrStreamName);
    }

    public interface IWMEncVideoSource2 : IWMEncSource
    {
        int CroppingLeftMargin { get; set; }
        int CroppingTopMargin { get; set; }
        int CroppingRightMargin { get; set; }
        int CroppingBottomMargin { get; set; }
    }

    public interface IWMEncFile
    {
        string LocalFileName { get; set; }
    }

    public class WMEncoder
    {
        readonly Settings settings = new Settings();
        readonly List<string> segments = new List<string>();
        Process ffmpeg;

        public event _IWMEncoderEvents_OnStateChangeEventHandler OnStateChange;
        public event _IWMEncoderEvents_OnArchiveStateChangeEventHandler OnArchiveStateChange;

        public WMENC_ENCODER_STATE RunState { get; private set; } = WMENC_ENCODER_STATE.WMENC_ENCODER_STOPPED;

        public IWMEncSourceGroupCollection SourceGroupCollection { get { return settings; } }

        public IWMEncFile File { get { return settings; } }

        /// <summary>Starts, or after Pause resumes, the capture.</summary>
        public void Start()
        {
            Settings s = settings;
            string segment = s.LocalFileName + "." + segments.Count + ".asf";
            ffmpeg = Process.Start(new ProcessStartInfo("ffmpeg", string.Format(CultureInfo.InvariantCulture,
                "-y -v error -f x11grab -framerate 10 -i {0} -f lavfi -i anullsrc=r=44100:cl=mono "
                + "-vf \"crop=trunc((iw-{1})/2)*2:trunc((ih-{2})/2)*2:{3}:{4}\" -c:v wmv2 -c:a wmav2 -shortest -f asf \"{5}\"",
                Environment.GetEnvironmentVariable("DISPLAY"), s.CroppingLeftMargin + s.CroppingRightMargin,
                s.CroppingTopMargin + s.CroppingBottomMargin, s.CroppingLeftMargin, s.CroppingTopMargin, segment))
            { UseShellExecute = false, RedirectStandardInput = true });
            segments.Add(segment);
            SetState(WMENC_ENCODER_STATE.WMENC_ENCODER_RUNNING, WMENC_ARCHIVE_STATE.WMENC_ARCHIVE_RUNNING);
        }

        public void Pause()
        {
            EndSegment();
            SetState(WMENC_ENCODER_STATE.WMENC_ENCODER_PAUSED, WMENC_ARCHIVE_STATE.WMENC_ARCHIVE_PAUSED);
        }

        public void Stop()
        {
            EndSegment();
            string list = settings.LocalFileName + ".txt";
            System.IO.File.WriteAllLines(list, segments.Select(f => "file '" + f.Replace("'", "'\\''") + "'"));
            Process.Start(new ProcessStartInfo("ffmpeg", "-y -v error -f concat -safe 0 -i \"" + list + "\" -c copy -f asf \""
                + settings.LocalFileName + "\"") { UseShellExecute = false }).WaitForExit();
            foreach (string f in segments.Concat(new[] { list }))
                System.IO.File.Delete(f);
            segments.Clear();
            SetState(WMENC_ENCODER_STATE.WMENC_ENCODER_STOPPED, WMENC_ARCHIVE_STATE.WMENC_ARCHIVE_STOPPED);
        }

        /// <summary>Ends the running segment the way a user ends ffmpeg: 'q' on its input.</summary>
        void EndSegment()
        {
            if (ffmpeg == null)
                return;
            ffmpeg.StandardInput.Write("q");
            ffmpeg.StandardInput.Flush();
            ffmpeg.WaitForExit();
            ffmpeg = null;
        }

        void SetState(WMENC_ENCODER_STATE state, WMENC_ARCHIVE_STATE archive)
        {
            RunState = state;
            OnStateChange?.Invoke(state);
            OnArchiveStateChange?.Invoke(WMENC_ARCHIVE_TYPE.WMENC_ARCHIVE_LOCAL, archive);
        }

        /// <summary>The source group, its screen-capture source and the archive file in one place,
        /// as this stand-in has one of each.</summary>
        class Settings : IWMEncSourceGroupCollection, IWMEncSourceGroup, IWMEncVideoSource2, IWMEncFile
        {
            public int CroppingLeftMargin { get; set; }
            public int CroppingTopMargin { get; set; }
            public int CroppingRightMargin { get; set; }
            public int CroppingBottomMargin { get; set; }
            public string LocalFileName { get; set; }

            public IWMEncSourceGroup Add(string bstrName)
            {
                return this;
            }

            public IWMEncSource AddSource(WMENC_SOURCE_TYPE enumType)
            {
                return this;
            }

            /// <summary>The screen of DISPLAY is the only source there is here.</summary>
            public void SetInput(string bstrInput, string bstrScheme, string bstrStreamName)
            {
            }
        }
    }
}
