/*
 * Declares the COM callback interface for window-frame notifications. An object implementing it is
 * the sink passed to IVsUIShell7.AdviseWindowFrameEvents, and its methods receive frames on
 * creation, destruction, visibility and on-screen changes, and active-frame switches.
 */
using System;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.Shell.Interop
{
    [ComImport]
    [TypeIdentifier]
    [Guid("15D6E42B-36AD-4AF9-A144-C6F07027A6ED")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVsWindowFrameEvents {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnFrameCreated(
            [In, MarshalAs(UnmanagedType.Interface)] IVsWindowFrame frame);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnFrameDestroyed(
            [In, MarshalAs(UnmanagedType.Interface)] IVsWindowFrame frame);

        /// <summary>
        /// The new visibility state arrives with the frame, so an implementer can read it without
        /// querying the frame.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnFrameIsVisibleChanged(
            [In, MarshalAs(UnmanagedType.Interface)] IVsWindowFrame frame,
            [In] bool newIsVisible);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnFrameIsOnScreenChanged(
            [In, MarshalAs(UnmanagedType.Interface)] IVsWindowFrame frame,
            [In] bool newIsOnScreen);

        /// <summary>
        /// Both frames are passed, the one losing activation first and the one gaining it second.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void OnActiveFrameChanged(
            [In, MarshalAs(UnmanagedType.Interface)] IVsWindowFrame oldFrame,
            [In, MarshalAs(UnmanagedType.Interface)] IVsWindowFrame newFrame);
    }
}
