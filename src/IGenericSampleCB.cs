using System;
using System.Runtime.InteropServices;
using DirectShowLib;

namespace SharpAnimator
{
    /// <summary>
    /// The callback of SourceFilter.dll's push source: it fills each sample the source sends.
    /// </summary>
    [ComImport, Guid("62ad0c2c-48da-44c4-8f62-d543e330793e"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IGenericSampleCB
    {
        [PreserveSig]
        int SampleCallback(IMediaSample pSample);
    }
}
