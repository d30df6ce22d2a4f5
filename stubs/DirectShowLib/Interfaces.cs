// Stand-in for the DirectShowLib wrapper of DirectShow, which does not exist under Linux and Mono.
// This file declares only the interfaces, types and constants that the program calls; the filter
// graph and filters behind them are the stand-in's own code in the other files of this folder.
using System;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    public enum EventCode
    {
        Complete = 0x01,
        UserAbort = 0x02,
        ErrorAbort = 0x03,
        StepComplete = 0x24
    }

    public enum FilterState
    {
        Stopped,
        Paused,
        Running
    }

    public enum PinDirection
    {
        Input,
        Output
    }

    public enum OABool
    {
        False = 0,
        True = -1
    }

    [Flags]
    public enum WindowStyle
    {
        Child = 0x40000000,
        ClipSiblings = 0x04000000,
        ClipChildren = 0x02000000
    }

    [Flags]
    public enum AMFileSinkFlags
    {
        None = 0,
        OverWrite = 1
    }

    public static class MediaType
    {
        public static readonly Guid Video = new Guid("8bdd47f8-1a48-4d9c-bb23-0d49ab0848d4");
        public static readonly Guid Audio = new Guid("091bb88d-dff0-4bcf-8bda-1b6607ca7de9");
    }

    public static class MediaSubType
    {
        public static readonly Guid RGB24 = new Guid("4f5426d7-d57b-4775-b336-baa7d2f1d172");
        public static readonly Guid RGB32 = new Guid("bf562dd1-aadc-4ad3-82b1-a9b383a0eb8b");
        public static readonly Guid PCM = new Guid("718bde1a-1f47-41db-9956-f8a06f14622e");
    }

    public static class FormatType
    {
        public static readonly Guid VideoInfo = new Guid("0117da26-660e-45e1-a3af-4e98c43d31b6");
        public static readonly Guid WaveEx = new Guid("2434e132-90e9-4658-aca3-4a5784f4b426");
    }

    public static class FilterCategory
    {
        public static readonly Guid VideoCompressorCategory = new Guid("8d801758-db95-4617-b6f1-88a171565696");
        public static readonly Guid VideoInputDevice = new Guid("c6d4bde2-f4a1-49d2-8f96-7d412a3835bc");
        public static readonly Guid AudioInputDevice = new Guid("e951527e-32c1-43ad-93ba-36abf2bc76f3");
    }

    [StructLayout(LayoutKind.Sequential)]
    public class AMMediaType
    {
        public Guid majorType;
        public Guid subType;
        [MarshalAs(UnmanagedType.Bool)] public bool fixedSizeSamples;
        [MarshalAs(UnmanagedType.Bool)] public bool temporalCompression;
        public int sampleSize;
        public Guid formatType;
        public IntPtr unkPtr;
        public int formatSize;
        public IntPtr formatPtr;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class DsLong
    {
        private long Value;

        public DsLong(long value)
        {
            Value = value;
        }

        public long ToInt64()
        {
            return Value;
        }

        public static explicit operator DsLong(long value)
        {
            return new DsLong(value);
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DsRect
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public class BitmapInfoHeader
    {
        public int Size;
        public int Width;
        public int Height;
        public short Planes;
        public short BitCount;
        public int Compression;
        public int ImageSize;
        public int XPelsPerMeter;
        public int YPelsPerMeter;
        public int ClrUsed;
        public int ClrImportant;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class VideoInfoHeader
    {
        public DsRect SrcRect;
        public DsRect TargetRect;
        public int BitRate;
        public int BitErrorRate;
        public long AvgTimePerFrame;
        public BitmapInfoHeader BmiHeader = new BitmapInfoHeader();
    }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public class WaveFormatEx
    {
        public short wFormatTag;
        public short nChannels;
        public int nSamplesPerSec;
        public int nAvgBytesPerSec;
        public short nBlockAlign;
        public short wBitsPerSample;
        public short cbSize;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct PinInfo
    {
        [MarshalAs(UnmanagedType.Interface)] public IBaseFilter filter;
        public PinDirection dir;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string name;
    }

    [ComImport, Guid("00024b2d-0f06-4b4a-ac95-74a4b2491e8f"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IReferenceClock
    {
    }

    /// <summary>
    /// Only two methods are declared and IMediaFilter is not inherited, unlike DirectShowLib's
    /// IBaseFilter, which extends IMediaFilter and also declares pin enumeration, FindPin,
    /// JoinFilterGraph and QueryVendorInfo.
    /// </summary>
    [ComImport, Guid("56a86895-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBaseFilter
    {
        [PreserveSig] int GetClassID(out Guid pClassID);
        [PreserveSig] int QueryFilterInfo(out FilterInfo pInfo);
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct FilterInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string achName;
        [MarshalAs(UnmanagedType.Interface)] public IFilterGraph2 pGraph;
    }

    [ComImport, Guid("ce35e5a5-5424-4822-b715-d93f81e5b590"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumFilters
    {
        [PreserveSig] int Next([In] int cFilters, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] IBaseFilter[] ppFilter, [In] IntPtr pcFetched);
    }

    [ComImport, Guid("a7acb4ef-b2fb-48aa-9f39-0f2021fa2a5f"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPin
    {
        [PreserveSig] int ConnectedTo(out IPin ppPin);
        [PreserveSig] int Disconnect();
        [PreserveSig] int QueryPinInfo(out PinInfo pInfo);
    }

    /// <summary>
    /// A subset of the graph methods with no base interface, unlike DirectShowLib's IFilterGraph2,
    /// which inherits IGraphBuilder and IFilterGraph and adds further methods of its own.
    /// </summary>
    [ComImport, Guid("bfd654eb-ed74-4274-889e-837bf3711ad8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFilterGraph2
    {
        [PreserveSig] int AddFilter([In] IBaseFilter pFilter, [In, MarshalAs(UnmanagedType.LPWStr)] string pName);
        [PreserveSig] int RemoveFilter([In] IBaseFilter pFilter);
        [PreserveSig] int FindFilterByName([In, MarshalAs(UnmanagedType.LPWStr)] string pName, out IBaseFilter ppFilter);
        [PreserveSig] int Connect([In] IPin ppinOut, [In] IPin ppinIn);
        [PreserveSig] int Disconnect([In] IPin ppin);
        [PreserveSig] int RenderFile([In, MarshalAs(UnmanagedType.LPWStr)] string lpcwstrFile, [In, MarshalAs(UnmanagedType.LPWStr)] string lpcwstrPlayList);
        [PreserveSig] int AddSourceFilter([In, MarshalAs(UnmanagedType.LPWStr)] string lpcwstrFileName, [In, MarshalAs(UnmanagedType.LPWStr)] string lpcwstrFilterName, out IBaseFilter ppFilter);
        [PreserveSig] int EnumFilters(out IEnumFilters ppEnum);
    }

    [ComImport, Guid("ccb0cda8-d547-485d-91dd-179b029c3746"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICaptureGraphBuilder2
    {
        [PreserveSig] int SetFiltergraph([In] IFilterGraph2 pfg);
    }

    /// <summary>
    /// Pause and the other automation members are missing here, unlike DirectShowLib's
    /// IMediaControl, which declares them.
    /// </summary>
    [ComImport, Guid("19109edd-6d48-4416-a409-3a8ff7785caf"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaControl
    {
        [PreserveSig] int Run();
        [PreserveSig] int Stop();
        [PreserveSig] int GetState([In] int msTimeout, out FilterState pfs);
    }

    [ComImport, Guid("e2e263be-1987-42d5-97db-dbc8d50edfb7"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaEvent
    {
        [PreserveSig] int GetEvent(out EventCode lEventCode, out IntPtr lParam1, out IntPtr lParam2, [In] int msTimeout);
        [PreserveSig] int FreeEventParams([In] EventCode lEvCode, [In] IntPtr lParam1, [In] IntPtr lParam2);
    }

    [ComImport, Guid("873096dc-47de-4c6d-b74b-ba45c4f63bc6"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaEventSink
    {
        [PreserveSig] int Notify([In] EventCode evCode, [In] IntPtr EventParam1, [In] IntPtr EventParam2);
    }

    [ComImport, Guid("fc99116a-3e9d-4afc-80f0-5b4e4723e2ef"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaFilter
    {
        [PreserveSig] int SetSyncSource([In] IReferenceClock pClock);
    }

    [ComImport, Guid("435a5cb9-84be-49d5-bf99-073297ee1476"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVideoFrameStep
    {
        [PreserveSig] int Step([In] int dwFrames, [In, MarshalAs(UnmanagedType.IUnknown)] object pStepObject);
    }

    [ComImport, Guid("c967adea-02e5-468b-bb25-36cd5e983bb2"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVideoWindow
    {
        [PreserveSig] int put_Owner([In] IntPtr Owner);
        [PreserveSig] int put_WindowStyle([In] WindowStyle WindowStyle);
        [PreserveSig] int put_Visible([In] OABool Visible);
        [PreserveSig] int SetWindowPosition([In] int Left, [In] int Top, [In] int Width, [In] int Height);
        [PreserveSig] int put_MessageDrain([In] IntPtr Drain);
        [PreserveSig] int put_AutoShow([In] OABool AutoShow);
        [PreserveSig] int put_FullScreenMode([In] OABool FullScreenMode);
    }

    [ComImport, Guid("1d2db71e-ee27-455e-8791-e20efa8fe5d7"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFileSinkFilter
    {
        [PreserveSig] int SetFileName([In, MarshalAs(UnmanagedType.LPWStr)] string pszFileName, [In] AMMediaType pmt);
    }

    [ComImport, Guid("0bb8ae39-d812-45fe-977f-171114907713"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFileSinkFilter2
    {
        [PreserveSig] int SetMode([In] AMFileSinkFlags dwFlags);
    }

    [ComImport, Guid("a621ee4d-0543-4ff5-a8d6-5af67e813986"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAMStreamControl
    {
        [PreserveSig] int StopAt([In] DsLong ptStop, [In, MarshalAs(UnmanagedType.Bool)] bool bSendExtra, [In] int dwCookie);
    }

    [ComImport, Guid("332fefe5-ba32-4c3f-838a-84978aa27c3a"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAMStreamConfig
    {
        [PreserveSig] int SetFormat([In] AMMediaType pmt);
    }

    [ComImport, Guid("4be7aa5b-9d59-4918-a641-46c9a51fe6c2"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaSample
    {
        [PreserveSig] int GetPointer(out IntPtr ppBuffer);
        [PreserveSig] int GetSize();
        [PreserveSig] int GetTime(out long pTimeStart, out long pTimeEnd);
        [PreserveSig] int SetTime([In] DsLong pTimeStart, [In] DsLong pTimeEnd);
        [PreserveSig] int GetActualDataLength();
        [PreserveSig] int SetActualDataLength([In] int len);
    }

    [ComImport, Guid("7cfd6397-18fe-4ec5-839f-871e10a7519b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISampleGrabberCB
    {
        [PreserveSig] int SampleCB(double SampleTime, IMediaSample pSample);
        [PreserveSig] int BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen);
    }

    [ComImport, Guid("1908136d-2692-41b2-a25d-1ad613708948"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISampleGrabber
    {
        [PreserveSig] int SetBufferSamples([In, MarshalAs(UnmanagedType.Bool)] bool BufferThem);
        [PreserveSig] int SetMediaType([In] AMMediaType pType);
        [PreserveSig] int GetConnectedMediaType([Out] AMMediaType pType);
        [PreserveSig] int GetCurrentBuffer(ref int pBufferSize, IntPtr pBuffer);
        [PreserveSig] int SetCallback(ISampleGrabberCB pCallback, int WhichMethodToCallback);
    }

    /// <summary>
    /// Stand-in for a moniker: BindToObject creates the device's filter.
    /// </summary>
    public interface IMoniker
    {
        /// <summary>
        /// Takes plain objects for the bind context and left moniker, and the interface has no COM
        /// attributes and only this method, unlike
        /// System.Runtime.InteropServices.ComTypes.IMoniker, which takes IBindCtx and IMoniker and
        /// declares many more methods.
        /// </summary>
        void BindToObject(object pbc, object pmkToLeft, ref Guid riidResult, out object ppvResult);
    }
}

namespace DirectShowLib.DES
{
    [ComImport, Guid("fe22b5ae-35ab-49ac-8136-2b6cacde17b2"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaDet
    {
        [PreserveSig] int put_Filename([In, MarshalAs(UnmanagedType.BStr)] string newVal);
        [PreserveSig] int get_StreamLength(out double pVal);
        [PreserveSig] int get_FrameRate(out double pVal);
    }
}
