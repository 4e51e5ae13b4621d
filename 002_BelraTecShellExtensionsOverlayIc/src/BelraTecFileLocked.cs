/*
 * Gives the Windows shell a lock overlay. IsMemberOf returns S_OK (0) only for a path that
 * BoxUtilObj.IsItemSyncable_Minimal accepts and that Utils.IsFileLocked reports as locked. It
 * returns S_FALSE (1) otherwise, and also when either check throws. GetOverlayInfo builds the
 * SyncLock.ico path from the program files folder and a folder name read from configuration, then
 * copies it into the shell's buffer. GetPriority asks for the top priority, 0.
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
    [Guid("C253B817-3A00-475f-A5A3-6F2DD704B48D")]
    [ClassInterface(ClassInterfaceType.None)]
    public class BelraTecFileLocked : IShellIconOverlayIdentifier
    {
        public int IsMemberOf(string path, uint attributes)
        {
            try
            {
                // The syncable test runs first, so the registry lookup in IsFileLocked runs only
                // for paths it accepts.
                if (BoxUtilObj.IsItemSyncable_Minimal(path, false))
                {
                    if (Utils.IsFileLocked(path))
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

                // The nested Path.Combine joins three parts: the program files folder, the
                // configured folder name, then the icon file name.
                strIcoFile = Path.Combine(Path.Combine(BoxUtilObj.GetProgramFilesFolder(), sfConfiguration.AppSettings["ProgramFilesBelraTecFolderName"]), "SyncLock.ico");

                Encoding iconEncoding = Encoding.Unicode;
                Int32 iiconFileByteCount = iconEncoding.GetByteCount(strIcoFile);
                // Encoding.Unicode.GetBytes adds no byte-order mark or terminator, so the array
                // has exactly two bytes per UTF-16 unit. For example, a 40-character path gives 80
                // bytes, and 82 with the terminator. That fits a 260-character buffer (520 bytes)
                // but not a 40-character one (80 bytes).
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
                // Flags value 1 is ISIOI_ICONFILE: the shell reads only the file name written
                // above, and ignores iconIndex.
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
