/*
 * Declares a COM interop interface, called through IUnknown and identified by its GUID, whose
 * single method takes a window-frame event sink and returns a uint.
 */
using System;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.Shell.Interop
{
    [ComImport]
    [TypeIdentifier]
    [Guid("C5FFE6B0-C6E0-45A4-9FE2-DA5DEB84E59D")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVsUIShell7 {
        [MethodImpl(MethodImplOptions.InternalCall)]
        uint AdviseWindowFrameEvents(
            [In, MarshalAs(UnmanagedType.Interface)] IVsWindowFrameEvents eventSink);
    }
}
