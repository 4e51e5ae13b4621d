/*
 * Calls the overlay identifiers and the copy hook through their shell COM interfaces, as Explorer
 * does, against a sync folder made by TestUser.Create. Sync, collaboration and lock state is
 * written into the user's registry keys, each path Base64-encoded into a key name. The copy hook
 * tests check which silent moves and copies into or inside the sync folder are refused, including
 * under lowered file count limits.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using BelraTec.GalsaZo;
using BelraTec.ShellExtensions.CopyHookHandler;
using BelraTec.ShellExtensions.OverlayIcon;
using Xunit;

namespace BelraTec.Tests
{
    /// <summary>
    /// 001 and 002 called as Explorer calls them, through the shell's COM interfaces.
    /// </summary>
    public class ShellExtensionTests
    {
        /// <summary>
        /// Used both to create the test user and in the UserData key names written by Mark and the
        /// lock test.
        /// </summary>
        const string Email = "shell@example.com";
        /// <summary>
        /// FO_MOVE and FO_COPY are the shell's file operation codes and IDYES and IDCANCEL its
        /// dialog results; FOF_NO_UI is passed unchanged as the flags of every callback.
        /// </summary>
        const uint FO_MOVE = 1, FO_COPY = 2, FOF_NO_UI = 0x614, IDCANCEL = 2, IDYES = 6;

        /// <summary>
        /// The order matters: OverlayInfoWritesInstalledIconIntoCallersBuffer pairs overlay i with
        /// icon i.
        /// </summary>
        static readonly IShellIconOverlayIdentifier[] s_overlays = { new BelraTecSynced(), new BelraTecSyncedCollabs(), new BelraTecNotSynced(), new BelraTecNotSyncedCollabs(), new BelraTecFileLocked() };

        static string Folder(params string[] parts)
        {
            return Directory.CreateDirectory(Path.Combine(parts)).FullName;
        }

        static void Mark(string tree, string fullPath, string value)
        {
            // Writes the default value of UserData(Email), then the tree, then the Base64 of the
            // full path.
            BoxUtilObj.SetBoxUserRegistryString("BelraTec", @"UserData(" + Email + @")\" + tree + @"\" + BoxUtilObj.Base64EncodeFullPath(fullPath), "", value);
        }

        static string Claims(string path)
        {
            // IsMemberOf returning 0 (S_OK) means the overlay claims the path; Substring(8) strips
            // the eight-letter BelraTec prefix, so BelraTecSynced gives Synced, and names are
            // joined in s_overlays order.
            return string.Join(",", s_overlays.Where(o => o.IsMemberOf(path, 0) == 0).Select(o => o.GetType().Name.Substring(8)));
        }

        static uint Callback(uint wFunc, string src, string dst)
        {
            // A new hook per call, with a null window handle and zero source and destination
            // attributes.
            return ((ICopyHookW)new BelraTecCopyHook()).CopyCallback(IntPtr.Zero, wFunc, FOF_NO_UI, src, 0, dst, 0);
        }

        [Fact]
        public void EachOverlayClaimsItsPaths()
        {
            string sync = TestUser.Create(Email);
            string synced = Folder(sync, "synced"), shared = Folder(sync, "shared"), pending = Folder(sync, "pending");
            string file = Path.Combine(synced, "f.txt"), newFile = Path.Combine(sync, "new.txt");
            File.WriteAllText(file, "");
            File.WriteAllText(newFile, "");
            // Synced and its file are marked 1 in LastSyncTree; shared is marked 2 there and is
            // also in Collabs; pending and new.txt are only in Collabs.
            Mark("LastSyncTree", synced, "1");
            Mark("LastSyncTree", file, "1");
            Mark("LastSyncTree", shared, "2");
            Mark("Collabs", shared, "1");
            Mark("Collabs", pending, "1");
            Mark("Collabs", newFile, "1");
            // The key 003's FileLockUnlockManager writes for the relative path the engine hands it.
            char sep = Path.DirectorySeparatorChar;
            // Lock keys use the relative path, starting with the separator, encoded with the
            // relative encoder, and a DWORD locked set to 1.
            BoxUtilObj.SetBoxUserRegistryDWORD("BelraTec", @"UserData(" + Email + @")\LockedItems\" + BoxUtilObj.Base64EncodeRelativePath(sep + "synced" + sep + "f.txt"), "locked", 1);

            Assert.Equal("Synced", Claims(synced));
            Assert.Equal("Synced,FileLocked", Claims(file));
            Assert.Equal("SyncedCollabs", Claims(shared));
            Assert.Equal("NotSyncedCollabs", Claims(pending));
            Assert.Equal("NotSynced", Claims(newFile));
            // Neither the sync root itself nor a path outside it is claimed by any overlay.
            Assert.Equal("", Claims(sync));
            Assert.Equal("", Claims(Path.GetTempPath()));
        }

        [Fact]
        public void OverlayInfoWritesInstalledIconIntoCallersBuffer()
        {
            string[] icons = { "Synced.ico", "SyncedCollaboration.ico", "Syncing.ico", "SyncingCollaboration.ico", "SyncLock.ico" };
            string installFolder = Path.GetDirectoryName(typeof(BoxUtilObj).Assembly.Location);
            // 520 bytes hold 260 UTF-16 characters, the capacity passed below.
            IntPtr buffer = Marshal.AllocHGlobal(520);
            int index;
            uint flags;
            for (int i = 0; i < icons.Length; i++)
            {
                Assert.Equal(0, s_overlays[i].GetOverlayInfo(buffer, 260, out index, out flags));
                Assert.Equal(Path.Combine(installFolder, icons[i]), Marshal.PtrToStringUni(buffer));
                Assert.True(File.Exists(Marshal.PtrToStringUni(buffer)));
            }
            // The first character is zeroed first, so the empty result shows that a path too long
            // for 8 characters was not cut short into the buffer.
            Marshal.WriteInt16(buffer, 0, 0);
            s_overlays[0].GetOverlayInfo(buffer, 8, out index, out flags);
            Assert.Equal("", Marshal.PtrToStringUni(buffer));
            Marshal.FreeHGlobal(buffer);
        }

        [Fact]
        public void SilentMoveOfTopLevelFolderOnlyRefusedInsideSyncFolder()
        {
            string sync = TestUser.Create();
            string top = Folder(sync, "top"), sub = Folder(top, "sub"), other = Folder(sync, "other");
            // Only a top-level folder moved to another place inside the sync folder is refused; a
            // subfolder, or a move out to temp, goes ahead.
            Assert.Equal(IDCANCEL, Callback(FO_MOVE, top, Path.Combine(other, "top")));
            Assert.Equal(IDYES, Callback(FO_MOVE, sub, Path.Combine(other, "sub")));
            Assert.Equal(IDYES, Callback(FO_MOVE, top, Path.Combine(Path.GetTempPath(), "top")));
        }

        [Fact]
        public void SilentCopyIntoSyncFolderRefusedForDriveOrPastFileLimits()
        {
            string sync = TestUser.Create();
            string source = Folder(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            for (int i = 0; i < 3; i++)
            {
                File.WriteAllText(Path.Combine(source, i + ".txt"), "");
                File.WriteAllText(Path.Combine(sync, i + ".txt"), "");
            }
            string target = Path.Combine(sync, "copy");
            Assert.Equal(IDYES, Callback(FO_COPY, source, target));
            // The root of a drive as source is refused even though the same target accepted a
            // normal folder.
            Assert.Equal(IDCANCEL, Callback(FO_COPY, Path.GetPathRoot(source), target));

            // The limits are static and shared with other tests, so they are saved here and
            // restored in finally.
            int treeLimit = BoxUtilObj.s_iDefaultMaxTreeFileCountForSync, copyLimit = BoxUtilObj.s_iDefaultMaxFileCountForSync;
            try
            {
                BoxUtilObj.s_iDefaultMaxTreeFileCountForSync = 2;
                // A tree limit of 2 is below the source's 3 files, so the copy is refused.
                Assert.Equal(IDCANCEL, Callback(FO_COPY, source, target));
                // Source under the tree limit but over the copy limit: the sync folder's files count too.
                BoxUtilObj.s_iDefaultMaxTreeFileCountForSync = 5;
                BoxUtilObj.s_iDefaultMaxFileCountForSync = 2;
                // This is a move, so the file limits apply to moves into the folder as well as
                // copies.
                Assert.Equal(IDCANCEL, Callback(FO_MOVE, source, target));
            }
            finally
            {
                BoxUtilObj.s_iDefaultMaxTreeFileCountForSync = treeLimit;
                BoxUtilObj.s_iDefaultMaxFileCountForSync = copyLimit;
            }
        }
    }
}
