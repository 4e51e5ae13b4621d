/*
 * Removes per-user data and shortcuts when the product is uninstalled; installing only runs the
 * base installer logic. Uninstall first runs the base uninstall, then deletes two folders under
 * roaming application data and one under local application data, then removes matching shortcut
 * files from the desktop, favorites and Links folders. Any exception from the cleanup is
 * swallowed, so a cleanup failure never fails the uninstall. A folder that cannot be deleted at
 * once is instead registered, item by item, for deletion at the next restart through MoveFileEx.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Runtime;
using System.Runtime.InteropServices;
using System.ComponentModel.Design;
using System.Runtime.Remoting;
using System.Security.Cryptography.X509Certificates;

namespace CustomAction
{
    [RunInstaller(true)]
    public class BoxCustomAction : Installer
    {
        public BoxCustomAction()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Known-folder ID that SHGetKnownFolderPath resolves to the current user's Links folder.
        /// </summary>
        public static readonly Guid Links = new Guid("bfb9d5e0-c6a9-404c-b2b2-ae6db6af4968");

        /// <summary>
        /// Returns 0 on success and hands back a string allocated with COM task memory, which the
        /// caller must free.
        /// </summary>
        [DllImport("shell32.dll")]
        static extern int SHGetKnownFolderPath(
            [MarshalAs(UnmanagedType.LPStruct)]Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr pszPath);

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
        }



        private void RestartExplorer(string where)
        {
        }



        /// <summary>
        /// Recursive delete; if it throws (for example, a file is in use), whatever is left is
        /// scheduled for deletion at restart instead.
        /// </summary>
        private void CleanUpBoxDirectory(string bdFolder)
        {
            try
            {
                Directory.Delete(bdFolder, true);
            }
            catch (Exception)
            {
                CleanUpAfterReboot(bdFolder);
            }
        }

        private void CleanUpAfterReboot(string bdFolder)
        {
            try
            {

                DirectoryInfo di = new DirectoryInfo(bdFolder);
                // Both lists are built before anything is marked, and files are registered first,
                // so each folder is already empty when the restart processing reaches it.
                FileInfo[] files = di.GetFiles("*", SearchOption.AllDirectories);
                DirectoryInfo[] dirs = di.GetDirectories("*", SearchOption.AllDirectories);
                foreach (FileInfo f in files)
                {
                    MarkFileToDeleteOnReboot(f.FullName);
                }
                // The search lists a folder before the folders inside it, so they are recorded in
                // reverse: the innermost first, each folder after its subfolders.
                Array.Reverse(dirs);
                foreach (DirectoryInfo d in dirs)
                {
                    MarkFileToDeleteOnReboot(d.FullName);
                }
                // The root goes last, after everything inside it. If the folder does not exist,
                // GetFiles throws and the catch below makes the call a no-op.
                MarkFileToDeleteOnReboot(di.FullName);
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Looks only at files directly in the folder, not subfolders. It removes .lnk files with
        /// one of two exact names (case-insensitive) or with the given prefix.
        /// </summary>
        private void DeleteBoxLinksInFolder(string folderPath)
        {
            // GetFolderPath returns an empty string when a special folder is absent, so such
            // folders are skipped here.
            if (folderPath == null || folderPath == "")
            {
                return;
            }
            if (Directory.Exists(folderPath))
            {
                DirectoryInfo dinfo = new DirectoryInfo(folderPath);
                if (dinfo != null)
                {
                    FileInfo[] shortcuts = dinfo.GetFiles();
                
                    foreach (FileInfo shortcut in shortcuts)
                    {
                        if (shortcut.Name.EndsWith(".lnk"))
                        {
                            if (shortcut.Name.Equals("BelraTec.lnk", StringComparison.CurrentCultureIgnoreCase) ||
                                shortcut.Name.Equals("RalleLin Folder.lnk", StringComparison.CurrentCultureIgnoreCase) ||
                                shortcut.Name.StartsWith("My Box Files", StringComparison.CurrentCultureIgnoreCase))
                            {
                                string spath = shortcut.FullName;
                                if (File.Exists(spath))
                                {
                                    // An exception here propagates to Uninstall's catch and skips
                                    // any shortcut folders not yet visited.
                                    File.Delete(spath);
                                }
                            }
                        }
                    }
                }
            }
        }

        private void DeleteUserFiles()
        {
            string appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            // Each CleanUpBoxDirectory call swallows its own errors, so one folder's failure does
            // not stop the next.
            string bdFolder = Path.Combine(appDataFolder, "BelraTec");
            {
                CleanUpBoxDirectory(bdFolder);
            }
            
            string bsFolder = Path.Combine(appDataFolder, "RalleLin");
            {
                CleanUpBoxDirectory(bsFolder);
            }

            string localAppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string lbsFolder = Path.Combine(localAppDataFolder, "RalleLin");
            {
                CleanUpBoxDirectory(lbsFolder);
            }

            DeleteBoxShortcuts();
        }

        private void DeleteBoxShortcuts()
        {
            string desktopFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            DeleteBoxLinksInFolder(desktopFolder);

            string favoritesFolder = Environment.GetFolderPath(Environment.SpecialFolder.Favorites);
            DeleteBoxLinksInFolder(favoritesFolder);

            string linksFolder = null;
            try
            {
                // use Links guid to get the Links folder path
                IntPtr valuePtr;
                // Flags 0 and a zero token ask for the current user's path with default behavior.
                if (SHGetKnownFolderPath(Links, 0, IntPtr.Zero, out valuePtr) == 0)
                {
                    linksFolder = Marshal.PtrToStringUni(valuePtr);
                    // Freed right after copying into a managed string. Nothing needs freeing when
                    // the call fails.
                    Marshal.FreeCoTaskMem(valuePtr);
                }
            }
            catch
            {
            }
            // Stays null if the lookup failed or threw, and then the Links folder is simply
            // skipped.
            if (linksFolder != null)
            {
                DeleteBoxLinksInFolder(linksFolder);
            }
        }

        public override void Uninstall(IDictionary savedState)
        {
            // The base uninstall runs before any user files are touched.
            base.Uninstall(savedState);
            try
            {
                DeleteUserFiles();
            }
            catch
            {

            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        private IContainer components = null;

        private const int MOVEFILE_DELAY_UNTIL_REBOOT = 0x4;

        [DllImport("kernel32.dll", EntryPoint = "MoveFileEx", CharSet = CharSet.Unicode)]
        static extern bool MoveFileEx(string lpExistingFileName, string lpNewFileName, int dwFlags);
        private static void MarkFileToDeleteOnReboot(string fileName)
        {
            // A null target with MOVEFILE_DELAY_UNTIL_REBOOT records the path for deletion at the
            // next restart rather than deleting it now.
            MoveFileEx(fileName, null, MOVEFILE_DELAY_UNTIL_REBOOT);
        }
    }
}
