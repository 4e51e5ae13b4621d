using System;
using System.IO;
using BelraTec.GalsaZo;

namespace BelraTec.MainUI
{
    /// <summary>
    /// Work run on the UI thread through Invoke.
    /// </summary>
    public delegate void RunDelegate();

    public static class BoolAndEnumDefs
    {
        /// <summary>
        /// Kind of a node in a saved sync tree.
        /// </summary>
        public enum E_NodeType
        {
            E_Folder = 0,
            E_File = 1
        }
    }

    /// <summary>
    /// Known folder ids for SHGetKnownFolderPath.
    /// </summary>
    public static class KnownFolder
    {
        public static readonly Guid Links = new Guid("bfb9d5e0-c6a9-404c-b2b2-ae6db6af4968");
    }

    /// <summary>
    /// Application-wide web addresses, read from the RalleLin configuration file.
    /// </summary>
    public class AppProperties
    {
        private static AppProperties s_current;

        public static AppProperties Current
        {
            get
            {
                if (s_current == null)
                {
                    s_current = new AppProperties();
                }
                return s_current;
            }
        }

        public string BoxDirectLinkURL { get; private set; }
        public string BoxSharedLinkURL { get; private set; }

        private AppProperties()
        {
            BoxConfigManager configManager = BoxConfigManager.CreateBoxConfigManager(BoxUtilObj.GetBoxAppConfigPath("RalleLin"));
            BoxDirectLinkURL = configManager.AppSettings["BoxDirectLinkURL"];
            BoxSharedLinkURL = configManager.AppSettings["BoxSharedLinkURL"];
        }
    }

    /// <summary>
    /// Checks on items as File Explorer sees them.
    /// </summary>
    public class FileExplorerHotfixManager
    {
        public bool CheckFileExists(string filePath)
        {
            return File.Exists(filePath);
        }
    }
}
