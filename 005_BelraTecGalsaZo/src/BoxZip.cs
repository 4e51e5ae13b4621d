/*
 * Creates zip archives of a folder's contents through SharpZipLib's FastZip. The plain overloads
 * write straight to the target path. The temp-file variant first builds the archive as a
 * GUID-named .TMP file in the system temp folder, then deletes any existing target and moves the
 * new archive into place. If zipping fails, an earlier archive at the target is still there, and
 * the temp file is deleted before the error is rethrown.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using ICSharpCode.SharpZipLib.Zip;

namespace BelraTec.GalsaZo
{
    public class BoxZip
    {

        public static void ZipFilesInFolder(string zipFilePath, string folderPath)
        {
            ZipFilesInFolder(zipFilePath, folderPath, true, "");
        }
     public static void ZipFilesInFolder(string zipFilePath, string folderPath, bool bRecurse, string fileFilterStr)
       {
           ICSharpCode.SharpZipLib.Zip.FastZip fz = new ICSharpCode.SharpZipLib.Zip.FastZip();
           fz.CreateZip(zipFilePath,folderPath,bRecurse,fileFilterStr); 
        }

     public static void ZipFilesInFolderUsingTemp(string zipFilePath, string folderPath, string fileFilterStr = "")
     {
         string zipOutputFileInTempDir = null;
         try
         {
             zipOutputFileInTempDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString()+".TMP");

             ZipFilesInFolder(zipOutputFileInTempDir, folderPath, true, fileFilterStr);

             if (System.IO.File.Exists(zipFilePath))
             {
                 System.IO.File.Delete(zipFilePath);
             }

             System.IO.File.Move(zipOutputFileInTempDir, zipFilePath);

         }
         catch 
         {
             if (zipOutputFileInTempDir != null)
             {
                 try
                 {
                     System.IO.File.Delete(zipOutputFileInTempDir);
                 }
                 catch
                 {
                 }
             }
             // A bare throw passes on the original exception with its stack trace once the
             // best-effort temp-file cleanup has run.
             throw;
         }
        
     }
    }
}
