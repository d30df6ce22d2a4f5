using System;
using System.Runtime.InteropServices;
using DirectShowLib;

namespace SharpAnimator
{
    /// <summary>
    /// Implemented by the output pin of SourceFilter.dll's push source.
    /// </summary>
    [ComImport, Guid("c47a5b24-f141-4e0f-b4c1-ec7cf7134188"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IGenericSampleConfig
    {
        [PreserveSig]
        int SetPinMediaType([In] AMMediaType amt);

        [PreserveSig]
        int SetBitmapCB([In] IGenericSampleCB pfn);
    }
}
