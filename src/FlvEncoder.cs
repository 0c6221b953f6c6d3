/*
 * Builds and runs a DirectShow filter graph that reads a WMV file, decodes its audio and video
 * streams, passes the audio through an MP3 encoder, and feeds both into an encoder filter whose
 * output goes to a file-writing sink at the FLV path. Start assembles and runs the graph and keeps
 * only its IMediaControl in con, which TotalDuration and Completed use to report progress. Graph
 * events are posted to the given window as WM_GRAPHNOTIFY, and that window must call
 * ProcessGraphNotify. On the Complete event the graph is released and the Complete handlers fire.
 */
using System;
using System.Runtime.InteropServices;
using DirectShowLib;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

namespace ScreencastRecorder {
    class FlvEncoder {
		public delegate void FlvEncoderComplete();
		/// <summary>
		/// The Synchronized accessors lock the instance, so concurrent subscribers cannot lose each
		/// other's Combine or Remove.
		/// </summary>
		public event FlvEncoderComplete Complete {
			[ MethodImplAttribute( MethodImplOptions.Synchronized ) ]
			add { completeHandlers = ( FlvEncoderComplete )Delegate.Combine( completeHandlers, value ); }
			[ MethodImplAttribute( MethodImplOptions.Synchronized ) ]
			remove { completeHandlers = ( FlvEncoderComplete )Delegate.Remove( completeHandlers, value ); }
		}
        /// <summary>
        /// 0x8000 is WM_APP, so this is WM_APP + 1, an application-private message id.
        /// </summary>
        internal const int WM_GRAPHNOTIFY = 0x8000 + 1;
		private FlvEncoderComplete completeHandlers;
        private string wmvFileName;
        private string flvFileName;
        private IntPtr winHandle;
        /// <summary>
        /// Holds the running graph from Start until EndEncoding sets it back to null.
        /// </summary>
        private IMediaControl con;
        /// <summary>
        /// Filled by GetDuration in Start, in IMediaSeeking's default 100-nanosecond units.
        /// </summary>
        public long dur = 0;
       
        public FlvEncoder(string wmvFileName, string flvFileName, IntPtr winHandle) {
            this.wmvFileName = wmvFileName;
            this.flvFileName = flvFileName;
            this.winHandle = winHandle;
        }
            

        
        enum FilterType { flv, mp3, dmp };
        public long TotalDuration {
            get {
                return dur;
            }
        }
        /// <summary>
        /// Position in the same units as TotalDuration, so Completed / TotalDuration gives the
        /// fraction done. It is valid only between Start and completion, because it casts con.
        /// </summary>
        public long Completed {
            get {
                IMediaSeeking media = (IMediaSeeking)con;
                long pos;
                media.GetCurrentPosition(out pos);
                return pos;
            }
        }
        /// <summary>
        /// Drains every queued event without blocking, since the timeout is 0; a nonzero hr means
        /// the queue is empty and ends the loop.
        /// </summary>
        public void ProcessGraphNotify() {
            IMediaEventEx ev = (IMediaEventEx)this.con;
            DirectShowLib.EventCode evcode;
            int param1, param2;
            int hr = ev.GetEvent(out evcode, out param1, out param2, 0);
            while (hr==0) {
                // Event parameters are freed before evcode is checked, which is safe because the
                // check uses only the code.
                hr = ev.FreeEventParams(evcode, param1, param2);
                // Matches the enum name, not its numeric value. It breaks right after EndEncoding
                // because con is null by then.
                if (evcode.ToString() == "Complete") {
                    EndEncoding();
                    break;
                }
                try {
                    hr = ev.GetEvent(out evcode, out param1, out param2, 0);
                } catch (Exception) {
                    break;
                }
            }
        }
        /// <summary>
        /// The graph is released and finalizers are run before Complete is raised, so the output
        /// file is closed when handlers run; at least one handler must be attached, or
        /// completeHandlers is null.
        /// </summary>
        private void EndEncoding() {
            Marshal.ReleaseComObject(this.con);
            // Clearing con means Completed and ProcessGraphNotify can no longer be used on this
            // instance.
            con = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();
            completeHandlers();
        }
        
        /// <summary>
        /// Reports creation failures with message boxes instead of throwing, and returns null. When
        /// an exception occurs, retFilter is still null, so both boxes appear one after the other.
        /// </summary>
        private IBaseFilter FilterFactory(FilterType ftype) {
            IBaseFilter retFilter = null;
            try {
                switch (ftype) {
                    case FilterType.flv:
                        retFilter = GetFlvEncoder();
                        break;
                    case FilterType.mp3:
                        retFilter = GetMp3Encoder();
                        break;
                    case FilterType.dmp: retFilter = GetDump(); break;

                }
            } catch (Exception ex) {
                MessageBox.Show("Could not create:  " + ftype.ToString() + Environment.NewLine + ex.Message);
            }

            if (retFilter == null) {
                MessageBox.Show("no exception but got null for " + ftype.ToString());
            }
            return retFilter;
        }
        

        /// <summary>
        /// Every filter is added before any pins are connected. The two decoders bypass
        /// FilterFactory, so a failure there throws out of Start.
        /// </summary>
        public void Start() {


            IGraphBuilder pGraph = (IGraphBuilder)new FilterGraph();

            IBaseFilter wmvSource;
            pGraph.AddSourceFilter(this.wmvFileName, "inFile", out wmvSource);

            IBaseFilter mp3Enc, flvEnc, dmp, wmaAudioDec, wmvVideoDec;
            mp3Enc = FilterFactory(FilterType.mp3);
            flvEnc = FilterFactory(FilterType.flv);

            dmp = FilterFactory(FilterType.dmp);
            wmaAudioDec = GetWMAudioDec();
            wmvVideoDec = GetWMVideoDec();


            pGraph.AddFilter(flvEnc, "flv");
            pGraph.AddFilter(mp3Enc, "mp3");
            pGraph.AddFilter(wmaAudioDec, "wma");
            pGraph.AddFilter(dmp, "dmp");
            pGraph.AddFilter(wmvVideoDec, "wmaVideo");


            AMMediaType mt = new AMMediaType();
            mt.formatType = FormatType.Null;
            mt.formatSize = 4096;
            mt.sampleSize = 4096;
            mt.majorType = DirectShowLib.FormatType.MpegStreams;
            mt.temporalCompression = true;


            //*****************
            IPin wmvAudioPin = FilterPinUtil.GetPinByKeyword(wmvSource, "Audio");
            IPin wmaAudioInPin = DsFindPin.ByName(wmaAudioDec, "in0");
            pGraph.Connect(wmvAudioPin, wmaAudioInPin);

            //************  WMA audio
            IPin wmaOut = FilterPinUtil.GetPinByKeyword(wmaAudioDec, "out");
            IPin mp3In = FilterPinUtil.GetPinByKeyword(mp3Enc, "In");
            pGraph.Connect(wmaOut, mp3In);
            // The encoder's audio input is found by "mp3" and its video input by "b24".
            IPin flvIn = FilterPinUtil.GetPinByKeyword(flvEnc, "mp3");
            IPin mp3Out = FilterPinUtil.GetPinByKeyword(mp3Enc, "out");
            pGraph.Connect(mp3Out, flvIn);
            //**********



            IPin wmvVideoPin = FilterPinUtil.GetPinByKeyword(wmvSource, "Video");
            IPin wmvVideoInPin = FilterPinUtil.GetPinByKeyword(wmvVideoDec, "in");


            pGraph.Connect(wmvVideoPin, wmvVideoInPin);
            IPin flvInVideo = FilterPinUtil.GetPinByKeyword(flvEnc, "b24");
            IPin wmvVideoOut = FilterPinUtil.GetPinByKeyword(wmvVideoDec, "out");

            pGraph.Connect(wmvVideoOut, flvInVideo);

            IPin flvOut = FilterPinUtil.GetPinByKeyword(flvEnc, "out");
            IPin dmpIn = FilterPinUtil.GetPinByKeyword(dmp, "input");
            pGraph.Connect(flvOut, dmpIn);

            // dmp must implement IFileSinkFilter. The target name is set after connecting and
            // before Run.
            IFileSinkFilter writer = (IFileSinkFilter)dmp;
            writer.SetFileName(this.flvFileName, null);


            IMediaEventEx evts = (IMediaEventEx)pGraph;

            // The window receives WM_GRAPHNOTIFY with an lParam of zero for each event.
            evts.SetNotifyWindow(winHandle, WM_GRAPHNOTIFY, IntPtr.Zero);
            ((IMediaFilter)pGraph).SetSyncSource(null);
            con = (DirectShowLib.IMediaControl)pGraph;

            con.Run();
            IMediaSeeking seek = (IMediaSeeking)pGraph;
            // The duration is read after Run, so TotalDuration stays 0 until Start returns.
            seek.GetDuration(out this.dur);
            // This drops only the local reference; the graph stays alive through con.
            pGraph = null;
        }

        /// <summary>
        /// The DMO wrapper exposes the DMO with this CLSID and category as a DirectShow filter.
        /// </summary>
        private static IBaseFilter GetWMVideoDec() {
            IDMOWrapperFilter dmo = (IDMOWrapperFilter)(new DirectShowLib.DMOWrapperFilter());
            dmo.Init(new Guid("7BAFB3B1-D8F4-4279-9253-27DA423108DE"), DMOCategory.VideoDecoder);

            return (IBaseFilter)dmo;
        }
        private static IBaseFilter GetMp3Encoder() {
            Type comType = Type.GetTypeFromCLSID(new Guid("{B8D27088-FF5F-4B7C-98DC-0E91A1696286}"));
            return (IBaseFilter)Activator.CreateInstance(comType);
        }

        private static IBaseFilter GetWMAudioDec() {
            IDMOWrapperFilter dmo = (IDMOWrapperFilter)(new DirectShowLib.DMOWrapperFilter());
            dmo.Init(new Guid("2EEB4ADF-4578-4D10-BCA7-BB955F56320A"), DMOCategory.AudioDecoder);

            return (IBaseFilter)dmo;
        }

        private static IBaseFilter GetFlvEncoder() {
            return ((IBaseFilter)Activator.CreateInstance(Type.GetTypeFromCLSID(Win32.IFlvEncFilter)));
        }
        private static IBaseFilter GetDump() {
            return ((IBaseFilter)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("{36a5f770-fe4c-11ce-a8ed-00aa002feab5}"))));
        }

    }
}
