// Stand-in for the DirectShowLib interop library and for DirectShow itself, which only Windows has.
// It holds the types that FlvEncoder, FilterPinUtil and FlvFilter use, and managed objects behind
// them: the filter graph, the DMO wrapper and the FLV encoder, MP3 encoder and file writer that
// FlvEncoder creates from their CLSIDs. They are reached through mono's COM interop, as on Windows
// (libole32.so, built from ole32.c, hands CoCreateInstance to Factory below). Running the graph
// hands the work to ffmpeg: the source file becomes the file writer's file, as FLV with flashsv
// video and mp3 audio where the source has audio.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Imitates only the DirectShowLib members the encoder code calls: marshalling types, COM
    /// interfaces and pin lookups, with managed Graph and Filter objects standing behind the CLSIDs
    /// and Graph passing the conversion and its progress to ffmpeg and ffprobe.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    sealed class ModuleInitializerAttribute : Attribute { }
}

namespace DirectShowLib
{
    public enum PinDirection { Input, Output }

    public enum PinConnectedStatus { Unconnected, Connected }

    public enum EventCode { Complete = 0x01 }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct PinInfo
    {
        [MarshalAs(UnmanagedType.Interface)] public IBaseFilter filter;
        public PinDirection dir;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string name;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct FilterInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string achName;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class AMMediaType
    {
        public Guid majorType;
        public bool temporalCompression;
        public int sampleSize;
        public Guid formatType;
        public int formatSize;
    }

    public static class FormatType
    {
        public static readonly Guid Null = Guid.Empty;
        public static readonly Guid MpegStreams = new Guid("05589f83-c356-11ce-bf01-00aa0055595a");
    }

    public static class DMOCategory
    {
        public static readonly Guid AudioDecoder = new Guid("57f2db8b-e6bb-4513-9d43-dcd2a6593125");
        public static readonly Guid VideoDecoder = new Guid("4a69b442-28be-4991-969c-b500adf5d8a8");
    }

    [ComImport, Guid("56a86897-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IReferenceClock { }

    [ComImport, Guid("56a86899-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaFilter
    {
        [PreserveSig] int SetSyncSource([MarshalAs(UnmanagedType.Interface)] IReferenceClock clock);
    }

    /// <summary>
    /// Declares only the methods used here, out of DirectShow's vtable order, unlike DirectShowLib,
    /// whose interfaces list every method in order.
    /// </summary>
    [ComImport, Guid("56a86895-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBaseFilter
    {
        [PreserveSig] int EnumPins([MarshalAs(UnmanagedType.Interface)] out IEnumPins ppEnum);
        [PreserveSig] int QueryFilterInfo(out FilterInfo pInfo);
    }

    [ComImport, Guid("56a86892-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumPins
    {
        [PreserveSig] int Next(int cPins, [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 0)] IPin[] ppPins, out int pcFetched);
    }

    [ComImport, Guid("56a86891-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPin
    {
        [PreserveSig] int ConnectedTo([MarshalAs(UnmanagedType.Interface)] out IPin ppPin);
        [PreserveSig] int QueryPinInfo(out PinInfo pInfo);
    }

    [ComImport, Guid("a2104830-7c70-11cf-8bce-00aa00a3f1a6"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFileSinkFilter
    {
        [PreserveSig] int SetFileName([MarshalAs(UnmanagedType.LPWStr)] string pszFileName, [In] AMMediaType pmt);
    }

    [ComImport, Guid("52d6f586-9f0f-4824-8fc8-e32ca04930c2"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDMOWrapperFilter
    {
        [PreserveSig] int Init([In, MarshalAs(UnmanagedType.LPStruct)] Guid clsidDMO, [In, MarshalAs(UnmanagedType.LPStruct)] Guid catDMO);
    }

    [ComImport, Guid("56a868a9-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IGraphBuilder
    {
        [PreserveSig] int AddFilter([MarshalAs(UnmanagedType.Interface)] IBaseFilter pFilter, [MarshalAs(UnmanagedType.LPWStr)] string pName);
        [PreserveSig] int Connect([MarshalAs(UnmanagedType.Interface)] IPin ppinOut, [MarshalAs(UnmanagedType.Interface)] IPin ppinIn);
        [PreserveSig] int AddSourceFilter([MarshalAs(UnmanagedType.LPWStr)] string lpcwstrFileName, [MarshalAs(UnmanagedType.LPWStr)] string lpcwstrFilterName, [MarshalAs(UnmanagedType.Interface)] out IBaseFilter ppFilter);
    }

    [ComImport, Guid("56a868b1-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaControl
    {
        [PreserveSig] int Run();
    }

    [ComImport, Guid("56a868c0-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaEventEx
    {
        [PreserveSig] int GetEvent(out EventCode lEventCode, out int lParam1, out int lParam2, int msTimeout);
        [PreserveSig] int FreeEventParams(EventCode lEvCode, int lParam1, int lParam2);
        [PreserveSig] int SetNotifyWindow(IntPtr hwnd, int lMsg, IntPtr lInstanceData);
    }

    [ComImport, Guid("36b73880-c2c8-11cf-8b46-00805f6cef60"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaSeeking
    {
        [PreserveSig] int GetDuration(out long pDuration);
        [PreserveSig] int GetCurrentPosition(out long pCurrent);
    }

    [ComImport, Guid("e436ebb3-524f-11ce-9f53-0020af0ba770")]
    public class FilterGraph { }

    [ComImport, Guid("94297043-bd82-4dfd-b0de-8177739c6d20")]
    public class DMOWrapperFilter { }

    public static class DsError
    {
        public static void ThrowExceptionForHR(int hr)
        {
            // DirectShowLib first looks up DirectShow's error text for the message; this stub
            // throws the plain exception Marshal maps the HRESULT to.
            if (hr < 0)
                Marshal.ThrowExceptionForHR(hr);
        }
    }

    public static class DsUtils
    {
        public static void FreePinInfo(PinInfo pinInfo)
        {
            // Releases only a real COM wrapper, so the stub's own managed filters are left alone;
            // DirectShowLib releases any non-null filter.
            if (pinInfo.filter != null && Marshal.IsComObject(pinInfo.filter))
                Marshal.ReleaseComObject(pinInfo.filter);
        }
    }

    public static class DsFindPin
    {
        public static IPin ByName(IBaseFilter filter, string name)
        {
            return Find(filter, p => Info(p).name == name);
        }

        public static IPin ByDirection(IBaseFilter filter, PinDirection dir, int index)
        {
            return Find(filter, p => Info(p).dir == dir && index-- == 0);
        }

        public static IPin ByConnectionStatus(IBaseFilter filter, PinConnectedStatus status, int index)
        {
            return Find(filter, p =>
            {
                IPin peer;
                p.ConnectedTo(out peer);
                return (peer == null) == (status == PinConnectedStatus.Unconnected) && index-- == 0;
            });
        }

        static PinInfo Info(IPin pin)
        {
            PinInfo info;
            pin.QueryPinInfo(out info);
            return info;
        }

        static IPin Find(IBaseFilter filter, Func<IPin, bool> match)
        {
            IEnumPins pins;
            filter.EnumPins(out pins);
            IPin[] one = new IPin[1];
            int fetched;
            while (pins.Next(1, one, out fetched) == 0 && fetched == 1)
                if (match(one[0]))
                    return one[0];
            return null;
        }
    }

    /// <summary>Makes the stand-in objects for the CLSIDs that mono hands to CoCreateInstance.</summary>
    static class Factory
    {
        delegate int Creator(ref Guid clsid, out IntPtr ppv);

        static readonly Creator creator = Create; // kept alive while native code holds it

        [DllImport("ole32.dll")]
        static extern void SetCoCreator(Creator c);

        /// <summary>Runs when this assembly is first used, before any of its COM classes is made.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Register()
        {
            SetCoCreator(creator);
        }

        static int Create(ref Guid clsid, out IntPtr ppv)
        {
            object made = Make(clsid.ToString().ToLowerInvariant());
            ppv = made == null ? IntPtr.Zero : Marshal.GetIUnknownForObject(made);
            return made == null ? unchecked((int)0x80040154) : 0; // REGDB_E_CLASSNOTREG
        }

        static object Make(string clsid)
        {
            switch (clsid)
            {
                case "e436ebb3-524f-11ce-9f53-0020af0ba770": return new Graph();
                case "94297043-bd82-4dfd-b0de-8177739c6d20": return new Filter("in0", "out0");     // DMO wrapper
                case "1f53ad56-2c45-11dc-8314-0800200c9a66": return new Filter("mp3 b24", "out"); // FLV encoder
                case "b8d27088-ff5f-4b7c-98dc-0e91a1696286": return new Filter("In", "Out");      // MP3 encoder
                case "36a5f770-fe4c-11ce-a8ed-00aa002feab5": return new Filter("input", "");      // file writer
                default: return null;
            }
        }
    }

    [ComVisible(true)]
    public class Pin : IPin
    {
        internal IPin peer;
        readonly IBaseFilter owner;
        readonly PinDirection dir;
        readonly string name;

        internal Pin(IBaseFilter owner, PinDirection dir, string name)
        {
            this.owner = owner;
            this.dir = dir;
            this.name = name;
        }

        public int ConnectedTo(out IPin ppPin)
        {
            ppPin = peer;
            return peer == null ? unchecked((int)0x80040209) : 0; // VFW_E_NOT_CONNECTED
        }

        public int QueryPinInfo(out PinInfo pInfo)
        {
            pInfo = new PinInfo { filter = owner, dir = dir, name = name };
            return 0;
        }
    }

    [ComVisible(true)]
    public class PinEnumerator : IEnumPins
    {
        readonly List<Pin> pins;
        int next;

        internal PinEnumerator(List<Pin> pins)
        {
            this.pins = pins;
        }

        public int Next(int cPins, IPin[] ppPins, out int pcFetched)
        {
            pcFetched = 0;
            while (pcFetched < cPins && next < pins.Count)
                ppPins[pcFetched++] = pins[next++];
            return pcFetched == cPins ? 0 : 1;
        }
    }

    /// <summary>A filter of named input and output pins; the file writer keeps its file name.</summary>
    [ComVisible(true)]
    public class Filter : IBaseFilter, IFileSinkFilter, IDMOWrapperFilter
    {
        internal readonly List<Pin> Pins = new List<Pin>();
        internal string FileName;

        internal Filter(string inputs, string outputs)
        {
            foreach (string n in inputs.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                Pins.Add(new Pin(this, PinDirection.Input, n));
            foreach (string n in outputs.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                Pins.Add(new Pin(this, PinDirection.Output, n));
        }

        public int EnumPins(out IEnumPins ppEnum)
        {
            ppEnum = new PinEnumerator(Pins);
            return 0;
        }

        public int QueryFilterInfo(out FilterInfo pInfo)
        {
            pInfo = new FilterInfo { achName = FileName ?? "" };
            return 0;
        }

        public int SetFileName(string pszFileName, AMMediaType pmt)
        {
            FileName = pszFileName;
            return 0;
        }

        public int Init(Guid clsidDMO, Guid catDMO)
        {
            return 0;
        }
    }

    /// <summary>The filter graph: Run hands the conversion to ffmpeg and, when ffmpeg ends, queues
    /// EventCode.Complete and posts the notify message to the window given to SetNotifyWindow.</summary>
    [ComVisible(true)]
    public class Graph : IGraphBuilder, IMediaControl, IMediaEventEx, IMediaSeeking, IMediaFilter
    {
        readonly List<IBaseFilter> filters = new List<IBaseFilter>();
        readonly Queue<EventCode> events = new Queue<EventCode>();
        string source;
        IntPtr window;
        int message;
        long position, duration;

        public int AddFilter(IBaseFilter pFilter, string pName)
        {
            filters.Add(pFilter);
            return 0;
        }

        /// <summary>
        /// Whatever the file, the source gets the same two output pins, Video and Audio, and is not
        /// put in the filter list; in DirectShow the source joins the graph and its pins depend on
        /// the file's format.
        /// </summary>
        public int AddSourceFilter(string lpcwstrFileName, string lpcwstrFilterName, out IBaseFilter ppFilter)
        {
            source = lpcwstrFileName;
            ppFilter = new Filter("", "Video Audio");
            return 0;
        }

        /// <summary>
        /// Links the two pins directly, with no check of direction or format; DirectShow's Connect
        /// negotiates a media type and may add filters in between.
        /// </summary>
        public int Connect(IPin ppinOut, IPin ppinIn)
        {
            ((Pin)ppinOut).peer = ppinIn;
            ((Pin)ppinIn).peer = ppinOut;
            return 0;
        }

        public int SetSyncSource(IReferenceClock clock)
        {
            return 0;
        }

        /// <summary>
        /// lInstanceData is dropped and the posted message carries zeros, whereas DirectShow sends
        /// lInstanceData as the message's lParam.
        /// </summary>
        public int SetNotifyWindow(IntPtr hwnd, int lMsg, IntPtr lInstanceData)
        {
            window = hwnd;
            message = lMsg;
            return 0;
        }

        public int Run()
        {
            // Filters and connections do not shape the ffmpeg command: the output is the first
            // file name set on an added filter, and First throws if none has one. Progress comes
            // as microseconds, times 10 into 100-ns units: out_time_us=2500000 gives 25000000.
            string target = filters.OfType<Filter>().Select(f => f.FileName).First(n => n != null);
            Process ffmpeg = new Process();
            ffmpeg.StartInfo = new ProcessStartInfo("ffmpeg", "-nostdin -y -v error -progress pipe:1 -i \"" + source
                + "\" -c:v flashsv -c:a libmp3lame -ar 44100 -f flv \"" + target + "\"")
            { UseShellExecute = false, RedirectStandardOutput = true };
            ffmpeg.EnableRaisingEvents = true;
            ffmpeg.OutputDataReceived += (s, e) =>
            {
                long us;
                if (e.Data != null && e.Data.StartsWith("out_time_us=") && long.TryParse(e.Data.Substring(12), out us))
                    position = us * 10;
            };
            ffmpeg.Exited += (s, e) =>
            {
                lock (events)
                    events.Enqueue(EventCode.Complete);
                PostMessage(window, message);
            };
            ffmpeg.Start();
            ffmpeg.BeginOutputReadLine();
            return 0;
        }

        /// <summary>
        /// Runs ffprobe on each call and scales its seconds by 1e7, so 12.5 gives 125000000; an
        /// unreadable source throws instead of returning an error code.
        /// </summary>
        public int GetDuration(out long pDuration)
        {
            ProcessStartInfo probe = new ProcessStartInfo("ffprobe", "-v error -show_entries format=duration -of csv=p=0 \"" + source + "\"")
            { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process p = Process.Start(probe))
                pDuration = duration = (long)(double.Parse(p.StandardOutput.ReadToEnd().Trim(), CultureInfo.InvariantCulture) * 1e7);
            return 0;
        }

        public int GetCurrentPosition(out long pCurrent)
        {
            // Capped by the last GetDuration result, so it stays 0 until GetDuration has run.
            pCurrent = Math.Min(position, duration);
            return 0;
        }

        /// <summary>
        /// msTimeout is ignored: this never waits, unlike DirectShow.
        /// </summary>
        public int GetEvent(out EventCode lEventCode, out int lParam1, out int lParam2, int msTimeout)
        {
            lParam1 = lParam2 = 0;
            lock (events)
            {
                lEventCode = events.Count > 0 ? events.Dequeue() : 0;
                return lEventCode != 0 ? 0 : unchecked((int)0x80004004); // E_ABORT: no event
            }
        }

        public int FreeEventParams(EventCode lEvCode, int lParam1, int lParam2)
        {
            return 0;
        }

        /// <summary>Windows Forms under mono delivers a posted message to the window's WndProc on its
        /// own thread through the internal XplatUI.PostMessage.</summary>
        static void PostMessage(IntPtr hwnd, int msg)
        {
            Type xplat = typeof(System.Windows.Forms.Form).Assembly.GetType("System.Windows.Forms.XplatUI");
            MethodInfo post = xplat.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .First(m => m.Name == "PostMessage" && m.GetParameters().Length == 4);
            Type msgType = post.GetParameters()[1].ParameterType;
            post.Invoke(null, new object[] { hwnd, Enum.ToObject(msgType, msg), IntPtr.Zero, IntPtr.Zero });
        }
    }
}
