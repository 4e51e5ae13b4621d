/*
 * Gives the shell an overlay for items that are syncable, recorded as not synced, and not
 * collaborated. IsMemberOf returns S_OK (0) for those, and S_FALSE (1) for anything else or when
 * an exception is thrown. GetOverlayInfo hands the shell the Syncing.ico path, written into its
 * buffer as null-terminated UTF-16. That path is built from the program files folder and a folder
 * name read through BoxConfigManager. GetPriority reports 0, the top priority.
 */
using BelraTec.GalsaZo;
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using BelraTec;

namespace BelraTec.ShellExtensions.OverlayIcon
{
    [ComVisible(true)]
    [Guid("19ACC806-F7AA-46AA-A80A-726A07CA6637")]
    [ClassInterface(ClassInterfaceType.None)]
    public class BelraTecNotSynced : IShellIconOverlayIdentifier
    {
        public int IsMemberOf(string path, uint attributes)
        {
            try
            {
                if (BoxUtilObj.IsItemSyncable_Minimal(path, false))
                {
                    // isSynced holds true when the status is NotSynced. A NotASyncableItem status,
                    // which is returned when no last-synced tree is recorded, leaves it false.
                    bool isSynced = (SyncedStatus.NotSynced == Utils.GetItemSyncStatus(path));

                    bool isCollab = Utils.IsItemCollaborated(path);

                    // The !isCollab test leaves collaborated not-synced folders to
                    // BelraTecNotSyncedCollabs, so at most one of the two classes matches a given
                    // path.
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

                strIcoFile = Path.Combine(Path.Combine(BoxUtilObj.GetProgramFilesFolder(), sfConfiguration.AppSettings["ProgramFilesBelraTecFolderName"]), "Syncing.ico");

                Encoding iconEncoding = Encoding.Unicode;
                Int32 iiconFileByteCount = iconEncoding.GetByteCount(strIcoFile);
                // With a 100-character path, the 200 bytes plus the 2 terminator bytes need a
                // buffer of at least 101 characters.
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
                // ISIOI_ICONFILE (1) tells the shell to load the icon from the file name in the
                // buffer, so iconIndex is not used.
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
