// Stand-in for DirectShow's COM plumbing: Mono has no COM runtime, so this file makes the objects
// the program releases with Marshal.ReleaseComObject reach it as real COM wrappers (RCWs).
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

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

    /// <summary>
    /// Answered by every stand-in object, so stand-in code reaches the object behind an RCW.
    /// </summary>
    [ComVisible(true), Guid("5d1c7f0e-3a51-4c4e-9d0b-8f6e2a7c4b11"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IStandIn
    {
    }

    // The push source's interfaces, with the GUIDs and method order of the program's copies.
    [ComImport, Guid("62ad0c2c-48da-44c4-8f62-d543e330793e"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IGenericSampleCB
    {
        [PreserveSig] int SampleCallback(IMediaSample pSample);
    }

    [ComImport, Guid("c47a5b24-f141-4e0f-b4c1-ec7cf7134188"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IGenericSampleConfig
    {
        [PreserveSig] int SetPinMediaType([In] AMMediaType amt);
        [PreserveSig] int SetBitmapCB([MarshalAs(UnmanagedType.IUnknown)] object pfn);
    }

    internal class CaptureBuilder : ICaptureGraphBuilder2
    {
        public int SetFiltergraph(IFilterGraph2 pfg) => 0;
    }

    /// <summary>
    /// A small COM object made here, in unmanaged memory: a vtable pointer, the inner object's
    /// CCW and a reference count. Mono wraps its pointer in an RCW; QueryInterface answers
    /// IUnknown (and IBaseFilter, so an out filter stays wrapped) with itself and forwards the rest.
    /// </summary>
    internal static class Com
    {
        private delegate int QIFn(IntPtr self, ref Guid iid, out IntPtr ppv);
        private delegate int RefFn(IntPtr self);
        private delegate IntPtr Factory();

        private static readonly Guid IUnknown = new Guid("00000000-0000-0000-C000-000000000046");
        private static readonly QIFn _qi = QueryInterface;
        private static readonly RefFn _addRef = AddRef;
        private static readonly RefFn _release = Release;
        private static readonly Factory _factory = () => Wrap(new PushSource());
        private static IntPtr _vtbl;

        [DllImport("SourceFilter")]
        private static extern void SetFactory(Factory factory);

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            _vtbl = Marshal.AllocHGlobal(3 * IntPtr.Size);
            Marshal.WriteIntPtr(_vtbl, Marshal.GetFunctionPointerForDelegate(_qi));
            Marshal.WriteIntPtr(_vtbl, IntPtr.Size, Marshal.GetFunctionPointerForDelegate(_addRef));
            Marshal.WriteIntPtr(_vtbl, 2 * IntPtr.Size, Marshal.GetFunctionPointerForDelegate(_release));
            var table = (Hashtable)typeof(ExtensibleClassFactory).GetField("hashtable", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            table[typeof(FilterGraph)] = new ObjectCreationDelegate(a => Marshal.GetIUnknownForObject(new Graph()));
            table[typeof(CaptureGraphBuilder2)] = new ObjectCreationDelegate(a => Marshal.GetIUnknownForObject(new CaptureBuilder()));
            SetFactory(_factory);
        }

        /// <summary>A new forwarder around impl, holding one reference.</summary>
        internal static IntPtr Wrap(object impl)
        {
            IntPtr p = Marshal.AllocHGlobal(3 * IntPtr.Size);
            Marshal.WriteIntPtr(p, _vtbl);
            Marshal.WriteIntPtr(p, IntPtr.Size, Marshal.GetIUnknownForObject(impl));
            Marshal.WriteIntPtr(p, 2 * IntPtr.Size, (IntPtr)1);
            return p;
        }

        /// <summary>An RCW whose casts and calls reach impl.</summary>
        internal static object Rcw(object impl)
        {
            IntPtr p = Wrap(impl);
            object o = Marshal.GetObjectForIUnknown(p);
            Marshal.Release(p);
            return o;
        }

        /// <summary>The stand-in object itself, behind an RCW or not.</summary>
        internal static object Impl(object o)
        {
            if (o == null || !Marshal.IsComObject(o))
            {
                return o;
            }
            IntPtr p = Marshal.GetComInterfaceForObject(o, typeof(IStandIn));
            object impl = Marshal.GetObjectForIUnknown(p);
            Marshal.Release(p);
            return impl;
        }

        private static int QueryInterface(IntPtr self, ref Guid iid, out IntPtr ppv)
        {
            IntPtr inner = Marshal.ReadIntPtr(self, IntPtr.Size);
            int hr = Marshal.QueryInterface(inner, ref iid, out ppv);
            if (iid == IUnknown || (iid == typeof(IBaseFilter).GUID && hr >= 0))
            {
                if (hr >= 0)
                {
                    Marshal.Release(ppv);
                }
                ppv = self;
                AddRef(self);
                return 0;
            }
            return hr;
        }

        private static unsafe int AddRef(IntPtr self) => (int)System.Threading.Interlocked.Increment(ref *(long*)(self + 2 * IntPtr.Size));

        private static unsafe int Release(IntPtr self)
        {
            int n = (int)System.Threading.Interlocked.Decrement(ref *(long*)(self + 2 * IntPtr.Size));
            if (n == 0)
            {
                Marshal.Release(Marshal.ReadIntPtr(self, IntPtr.Size));
                Marshal.FreeHGlobal(self);
            }
            return n;
        }
    }
}
