/*
 * Declares the shell's icon overlay COM interface for managed classes; the interface GUID binds it
 * to the native interface.
 */
using System;
using System.Runtime.InteropServices;
using IWin32 = System.Runtime.InteropServices.ComTypes;

namespace BelraTec.ShellExtensions.OverlayIcon
{
    [ComVisible(false)]
    [ComImport]
    [Guid("0C6C4200-C589-11D0-999A-00C04FD655E1")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IShellIconOverlayIdentifier
    {
        /// <summary>
        /// PreserveSig passes each int back as the raw HRESULT instead of turning failures into
        /// exceptions.
        /// </summary>
        [PreserveSig]
        int IsMemberOf([MarshalAs(UnmanagedType.LPWStr)] string path, uint attributes);

        [PreserveSig]
        int GetOverlayInfo(IntPtr iconFileBuffer, int iconFileBufferSize, out int iconIndex, out uint flags);

        [PreserveSig]
        int GetPriority(out int priority);
    }
}
