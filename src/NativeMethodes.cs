/*
 * Declares the GDI32 functions for creating and deleting memory device contexts, selecting objects
 * into them and deleting GDI objects, as static P/Invoke entry points.
 */
using System;
using System.Runtime.InteropServices;

namespace SharpAnimator
{
    internal sealed class NativeMethodes
    {
        public NativeMethodes()
        {
        }

        /// <summary>
        /// Passing IntPtr.Zero gives a memory context compatible with the screen.
        /// </summary>
        [DllImport("gdi32.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto,
            EntryPoint = "CreateCompatibleDC")]
        // ReSharper disable InconsistentNaming
        public static extern IntPtr CreateCompatibleDC(IntPtr hdc);


        [DllImport("gdi32.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto,
            EntryPoint = "DeleteDC")]
        public static extern bool DeleteDC(IntPtr hdc);

        [DllImport("gdi32.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto,
            EntryPoint = "DeleteObject")]
        public static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// SelectObject returns the handle selected before, which is normally selected back in
        /// before DeleteDC.
        /// </summary>
        [DllImport("gdi32.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto,
            EntryPoint = "SelectObject")]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

        // ReSharper restore InconsistentNaming
    }
}
