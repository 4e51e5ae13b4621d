// Example: plays Windows Explorer for the two shell extensions. It creates the real classes and
// calls them only through the shell's COM interfaces, as Explorer does after loading them.
using System;
using System.IO;
using System.Runtime.InteropServices;
using BelraTec.ShellExtensions.CopyHookHandler;
using BelraTec.ShellExtensions.OverlayIcon;

namespace ExplorerHost
{
    class Program
    {
        const int MAX_PATH = 260;
        const uint FOF_NO_UI = 0x0614;
        /// <summary>
        /// The position of each name is the operation code passed to CopyCallback: move is 1, copy
        /// is 2 and delete is 3, so index 0 is never a valid operation.
        /// </summary>
        static readonly string[] s_strFunctions = { "", "move", "copy", "delete" };

        static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "overlay")
            {
                ShowOverlays(Path.GetFullPath(args[1]));
                return 0;
            }
            // At least three arguments are needed; an unknown operation gives -1 from IndexOf, and
            // the check below rejects it together with 0.
            int wFunc = (args.Length > 2 && args[0] == "copy") ? Array.IndexOf(s_strFunctions, args[1]) : -1;
            if (wFunc <= 0)
            {
                Console.WriteLine("usage: ExplorerHost.exe overlay <path>\n       ExplorerHost.exe copy <move|copy|delete> <src> [<dst>] [silent]");
                return 1;
            }
            bool bSilent = args[args.Length - 1] == "silent";
            // A trailing "silent" is not taken as the destination. For example, "copy delete a.txt
            // silent" has four arguments and gets no destination, while "copy copy a b silent"
            // gets b.
            string strDest = (args.Length > 3 && !(bSilent && args.Length == 4)) ? Path.GetFullPath(args[3]) : null;

            ICopyHookW copyHook = new BelraTecCopyHook();
            uint result = copyHook.CopyCallback(IntPtr.Zero, (uint)wFunc, bSilent ? FOF_NO_UI : 0, Path.GetFullPath(args[2]), 0, strDest, 0);
            // 6 and 7 are the Win32 IDYES and IDNO values, and any other result is reported as
            // CANCEL.
            Console.WriteLine(result == 6 ? "YES" : result == 7 ? "NO" : "CANCEL");
            return 0;
        }

        /// <summary>
        /// Asks every overlay class whether it claims the path and prints the icon file of each
        /// that does.
        /// </summary>
        static void ShowOverlays(string path)
        {
            IShellIconOverlayIdentifier[] overlays = { new BelraTecSynced(), new BelraTecSyncedCollabs(), new BelraTecNotSynced(), new BelraTecNotSyncedCollabs(), new BelraTecFileLocked() };
            bool bClaimed = false;
            foreach (IShellIconOverlayIdentifier overlay in overlays)
            {
                // A return of 0 (S_OK) means the overlay claims the path; any other value skips
                // it.
                if (overlay.IsMemberOf(path, 0) != 0)
                    continue;
                IntPtr iconFileBuffer = Marshal.AllocHGlobal(MAX_PATH * 2);
                // The first UTF-16 character is set to zero so the string reads as empty if
                // GetOverlayInfo writes nothing.
                Marshal.WriteInt16(iconFileBuffer, 0, 0);
                int iconIndex;
                uint flags;
                overlay.GetOverlayInfo(iconFileBuffer, MAX_PATH, out iconIndex, out flags);
                Console.WriteLine("{0}: {1}", overlay.GetType().Name, Marshal.PtrToStringUni(iconFileBuffer));
                Marshal.FreeHGlobal(iconFileBuffer);
                bClaimed = true;
            }
            if (!bClaimed)
                Console.WriteLine("no overlay");
        }
    }
}
