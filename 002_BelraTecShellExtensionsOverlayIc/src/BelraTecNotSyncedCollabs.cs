/*
 * Gives the shell an overlay for syncable items that are recorded as not synced and are also
 * collaborated folders. IsMemberOf returns S_OK (0) for those, and S_FALSE (1) otherwise,
 * including after any exception. GetOverlayInfo reads a folder name from configuration and
 * combines it with the program files folder and SyncingCollaboration.ico. It then copies that path
 * into the shell's buffer with a two-byte terminator. GetPriority reports 0.
 */
using BelraTec.GalsaZo;
using System;
using System.IO;
using System.Text;
using IWin32 = System.Runtime.InteropServices.ComTypes;
using System.Runtime.InteropServices;
using BelraTec;

namespace BelraTec.ShellExtensions.OverlayIcon
{
    [ComVisible(true)]
    [Guid("337D9DE0-3F8B-4430-AF0F-FFC24A95AE8F")]
    [ClassInterface(ClassInterfaceType.None)]
    public class BelraTecNotSyncedCollabs : IShellIconOverlayIdentifier
    {
        public int IsMemberOf(string path, uint attributes)
        {
            try
            {
                if (BoxUtilObj.IsItemSyncable_Minimal(path, false))
                {
                    bool isSynced = (SyncedStatus.NotSynced == Utils.GetItemSyncStatus(path));

                    bool isCollab = Utils.IsItemCollaborated(path);

                    // IsItemCollaborated is true only for existing directories, so a not-synced
                    // file never gets this overlay and is matched by BelraTecNotSynced instead.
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
            // Exceptions swallowed above also end here, so a failing registry or configuration
            // lookup leaves the item without this overlay.
            return 1;
        }

        public int GetOverlayInfo(IntPtr iconFileBuffer, int iconFileBufferSize, out int iconIndex, out uint flags)
        {

            string strIcoFile = "";
            try
            {
                // The configuration is read again on every call, and nothing is kept between
                // calls.
                BoxConfigManager sfConfiguration = BoxConfigManager.CreateBoxConfigManager(BoxUtilObj.GetBoxAppConfigPath("RalleLin"));

                strIcoFile = Path.Combine(Path.Combine(BoxUtilObj.GetProgramFilesFolder(), sfConfiguration.AppSettings["ProgramFilesBelraTecFolderName"]), "SyncingCollaboration.ico");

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
                // Value 1 is ISIOI_ICONFILE, so only the file name in the buffer matters.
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
            // 0 is the highest priority in the shell's 0 to 100 range, and each overlay class
            // shown here reports that same value.
            priority = 0;
            return 0;
        }
    }
}
