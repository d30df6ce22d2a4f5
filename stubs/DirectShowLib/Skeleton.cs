// Stand-in skeleton: placeholders the stand-in's own files replace. Nothing here works yet.
using System;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    [ComImport, Guid("00c0f2e7-0c87-4bf4-97ed-79f825d05bf3")]
    public class FilterGraph
    {
    }

    [ComImport, Guid("2b567ed8-02b9-4a7f-9d73-9345b4809d8d")]
    public class CaptureGraphBuilder2
    {
    }

    public class SmartTee { }
    public class VideoMixingRenderer9 { }
    public class VideoMixingRenderer { }
    public class DSoundRender { }
    public class NullRenderer { }
    public class AviDest { }
    public class FileWriter { }
    public class SampleGrabber { }

    public class DsDevice
    {
        public string Name { get { throw new NotImplementedException(); } }
        public IMoniker Mon { get { throw new NotImplementedException(); } }
        public static DsDevice[] GetDevicesOfCat(Guid category) { throw new NotImplementedException(); }
    }

    public static class DsFindPin
    {
        public static IPin ByDirection(IBaseFilter vSource, PinDirection vDir, int iIndex) { throw new NotImplementedException(); }
        public static IPin ByName(IBaseFilter vSource, string vPinName) { throw new NotImplementedException(); }
    }

    public static class DsError
    {
        public static void ThrowExceptionForHR(int hr) { if (hr < 0) Marshal.ThrowExceptionForHR(hr); }
    }

    public static class DsUtils
    {
        public static void FreeAMMediaType(AMMediaType mediaType) { }
    }
}

namespace DirectShowLib.DES
{
    public class MediaDet { }
}
