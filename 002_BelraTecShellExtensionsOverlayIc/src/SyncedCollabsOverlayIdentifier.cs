using BelraTec.GalsaZo;
using System;
using System.IO;
using System.Text;
using IWin32 = System.Runtime.InteropServices.ComTypes;
using System.Runtime.InteropServices;
using BelraTec;

namespace BelraTec.ShellExtensions.OverlayIcon
{
    /// <summary>
    /// Overlay for items that are synced and shared; paired with BelraTecSynced so exactly one of
    /// the two matches a synced item.
    /// </summary>
    [ComVisible(true)]
    [Guid("9E48C232-F601-4E41-BB3E-16CBAF317AA4")]
    [ClassInterface(ClassInterfaceType.None)]
    public class BelraTecSyncedCollabs : IShellIconOverlayIdentifier
    {
        /// <summary>
        /// Returns 0 (S_OK) to show the overlay and 1 (S_FALSE) otherwise; any exception hides the
        /// overlay rather than reaching the shell.
        /// </summary>
        public int IsMemberOf(string path, uint attributes)
        {
            try
            {
                if (BoxUtilObj.IsItemSyncable_Minimal(path, false))
                {
                    bool isSynced = (SyncedStatus.Synced == Utils.GetItemSyncStatus(path));

                    bool isCollab = Utils.IsItemCollaborated(path);

                    if (isSynced)
                    {
                        if (isCollab)
                        {
                            return 0;
                        }
                    }
                }


            }
            catch { }
            return 1;
        }

        /// <summary>
        /// Writes the icon path as a null-terminated UTF-16 string into the shell's buffer;
        /// iconFileBufferSize is the buffer's size in characters.
        /// </summary>
        public int GetOverlayInfo(IntPtr iconFileBuffer, int iconFileBufferSize, out int iconIndex, out uint flags)
        {

            string strIcoFile = "";
            try
            {
                BoxConfigManager sfConfiguration = BoxConfigManager.CreateBoxConfigManager(BoxUtilObj.GetBoxAppConfigPath("RalleLin"));

                strIcoFile = Path.Combine(Path.Combine(BoxUtilObj.GetProgramFilesFolder(), sfConfiguration.AppSettings["ProgramFilesBelraTecFolderName"]), "SyncedCollaboration.ico");

                Encoding iconEncoding = Encoding.Unicode;
                Int32 iiconFileByteCount = iconEncoding.GetByteCount(strIcoFile);
                byte[] iconFilenameAsByteArray = iconEncoding.GetBytes(strIcoFile);

                // Last 2 bytes are Unicode terminators, unlike ansi; the shell gives the buffer's
                // size in characters
                if ((iconFilenameAsByteArray.Length + 2) <= iconFileBufferSize * 2)
                {
                    for (int i = 0; i < iconFilenameAsByteArray.Length; i++)
                    {
                        Marshal.WriteByte(iconFileBuffer, i, iconFilenameAsByteArray[i]);
                    }
                    Marshal.WriteByte(iconFileBuffer, iconFilenameAsByteArray.Length, (byte)'\0');
                    Marshal.WriteByte(iconFileBuffer, iconFilenameAsByteArray.Length + 1, (byte)'\0');
                }
                else
                {
                    // The path does not fit: no icon file is handed back
                    iconIndex = 0;
                    flags = 0;
                    return 1;
                }


                iconIndex = 0;
                // Flag 1 tells the shell the icon file field is valid, so the index 0 selects the
                // first icon in that file.
                flags = 1;

            }
            catch
            {
                // On failure the out values are still set, since out parameters must be assigned
                // before returning.
                iconIndex = 0;
                flags = 1;
                return 1;
            }

            return 0;

        }

        public int GetPriority(out int priority)
        {
            // 0 is the highest priority, so this overlay wins over lower-priority ones on the same
            // item.
            priority = 0;
            return 0;
        }
    }
    /// <summary>
    /// Overlay for items that are synced but not shared; the !isCollab test keeps it exclusive with
    /// BelraTecSyncedCollabs.
    /// </summary>
    [ComVisible(true)]
    [Guid("B7AC9C6D-F15B-4B1A-A88D-F518D13861D9")]
    [ClassInterface(ClassInterfaceType.None)]
    public class BelraTecSynced : IShellIconOverlayIdentifier
    {
        public int IsMemberOf(string path, uint attributes)
        {
            try
            {
                if (BoxUtilObj.IsItemSyncable_Minimal(path, false))
                {
                    bool isSynced = (SyncedStatus.Synced == Utils.GetItemSyncStatus(path));

                    bool isCollab = Utils.IsItemCollaborated(path);

                    // Both conditions must hold; a synced shared folder gets the collaboration
                    // overlay instead.
                    if (isSynced && !isCollab)
                    {
                        return 0;
                    }
                }


            }
            catch { }
            return 1;
        }

        public int GetOverlayInfo(IntPtr iconFileBuffer, int iconFileBufferSize, out int iconIndex, out uint flags)
        {

            string strIcoFile = "";
            try
            {
                BoxConfigManager sfConfiguration = BoxConfigManager.CreateBoxConfigManager(BoxUtilObj.GetBoxAppConfigPath("RalleLin"));

                strIcoFile = Path.Combine(Path.Combine(BoxUtilObj.GetProgramFilesFolder(), sfConfiguration.AppSettings["ProgramFilesBelraTecFolderName"]), "Synced.ico");

                Encoding iconEncoding = Encoding.Unicode;
                Int32 iiconFileByteCount = iconEncoding.GetByteCount(strIcoFile);
                byte[] iconFilenameAsByteArray = iconEncoding.GetBytes(strIcoFile);

                // Last 2 bytes are Unicode terminators, unlike ansi; the shell gives the buffer's
                // size in characters
                if ((iconFilenameAsByteArray.Length + 2) <= iconFileBufferSize * 2)
                {
                    for (int i = 0; i < iconFilenameAsByteArray.Length; i++)
                    {
                        Marshal.WriteByte(iconFileBuffer, i, iconFilenameAsByteArray[i]);
                    }
                    Marshal.WriteByte(iconFileBuffer, iconFilenameAsByteArray.Length, (byte)'\0');
                    Marshal.WriteByte(iconFileBuffer, iconFilenameAsByteArray.Length + 1, (byte)'\0');
                }
                else
                {
                    // The path does not fit: no icon file is handed back
                    iconIndex = 0;
                    flags = 0;
                    return 1;
                }


                iconIndex = 0;
                flags = 1;
            }
            catch
            {
                iconIndex = 0;
                flags = 1;
                return 1;
            }

            return 0;

        }

        public int GetPriority(out int priority)
        {
            priority = 0;
            return 0;
        }

    }
}
