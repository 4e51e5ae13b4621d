using System;
using System.Runtime.InteropServices;

namespace BelraTec.ShellExtensions.CopyHookHandler
{
    /// <summary>
    /// Values returned by CopyCallback; IDYES lets the operation go on, IDCANCEL stops it and the
    /// rest of the batch, IDNO skips only this item.
    /// </summary>
    internal enum eCOPYCALLBACK_STATUS : uint
    {
        IDCANCEL = 2,
        IDYES = 6,
        IDNO = 7
    }

    /// <summary>
    /// Operation codes passed in wFunc.
    /// </summary>
    internal enum eSHELL_FILE_OPERATIONS : uint
    {
        FO_MOVE = 0x00000001,
        FO_COPY = 0x00000002,
        FO_DELETE = 0x00000003,
        FO_RENAME = 0x00000004
    }

    /// <summary>
    /// Bits passed in wFlags; only FOF_NO_UI is tested by the hook.
    /// </summary>
    internal enum eSHELL_FILEOP_FLAGS : uint
    {
        FOF_MULTIDESTFILES = 0x00000001,
        FOF_CONFIRMMOUSE = 0x00000002,
        FOF_SILENT = 0x00000004,  // don't create progress/report
        FOF_RENAMEONCOLLISION = 0x00000008,
        FOF_NOCONFIRMATION = 0x00000010,  // Don't prompt the user.
        FOF_WANTMAPPINGHANDLE = 0x00000020,  // Fill in SHFILEOPSTRUCT.hNameMappings
        FOF_ALLOWUNDO = 0x00000040,
        FOF_FILESONLY = 0x00000080,  // on *.*, do only files
        FOF_SIMPLEPROGRESS = 0x00000100,  // means don't show names of files
        FOF_NOCONFIRMMKDIR = 0x00000200,  // don't confirm making any needed dirs
        FOF_NOERRORUI = 0x00000400,  // don't put up error UI
        FOF_NOCOPYSECURITYATTRIBS = 0x00000800,  // don't copy NT file Security Attributes
        FOF_NORECURSION = 0x00001000,  // don't recurse into directories.
        FOF_NO_CONNECTED_ELEMENTS = 0x00002000,  // don't operate on connected file elements.
        FOF_WANTNUKEWARNING = 0x00004000,  // during delete operation, warn if nuking instead of recycling (partially overrides FOF_NOCONFIRMATION)
        FOF_NORECURSEREPARSE = 0x00008000,  // treat reparse points as objects, not containers
        /// <summary>
        /// Combination treated as a silent operation: no progress, confirmation, error or
        /// folder-creation prompts.
        /// </summary>
        FOF_NO_UI = FOF_SILENT | FOF_NOCONFIRMATION | FOF_NOERRORUI | FOF_NOCONFIRMMKDIR
    }

    /// <summary>
    /// Declared with the shell's own interface identifier so the shell can call the hook through
    /// it.
    /// </summary>
    [ComVisible(false), ComImport,
     Guid("000214FC-0000-0000-C000-000000000046"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICopyHookW
    {
        /// <summary>
        /// PreserveSig makes the return value go straight back to the shell instead of being turned
        /// into an exception.
        /// </summary>
        [PreserveSig]
        UInt32 CopyCallback
                (
                    IntPtr hwnd,
                    UInt32 wFunc,
                    UInt32 wFlags,
                    [MarshalAs(UnmanagedType.LPWStr)]
                    String pszSrcFile,
                    UInt32 dwSrcAttribs,
                    [MarshalAs(UnmanagedType.LPWStr)]
                    String pszDestFile,
                    UInt32 dwDestAttribs
                );

    }
}
