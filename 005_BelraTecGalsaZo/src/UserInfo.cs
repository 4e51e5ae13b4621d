/*
 * Holds one user's account credentials and sync settings, with defaults set by every constructor,
 * and moves them to and from a small XML document. Loading runs from a file path (constructor) or
 * an XML string into LoadFromXmlDocument, which reads the attributes of the Account and Settings
 * elements. Saving builds the XML text in GetUserInfoXml and either returns it Base64-encoded or
 * writes it through a temporary file. Password and auth token go through Encrypt on the way out
 * and Decrypt on the way in, so written XML holds them only in encrypted form or as empty strings.
 * The path given to the loading constructor is kept so Save can be called without one.
 */
using System;
using System.IO;
using System.Xml;
using System.Security.Cryptography;
using System.Text;

namespace BelraTec.GalsaZo
{
    /// <summary>
    /// All state lives in instance properties plus the xmlFilePath remembered by the file
    /// constructor; the static members hold the material shared by Encrypt and Decrypt.
    /// </summary>
    public class UserInfo
    {
        public string Email { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Holds the decrypted token in memory; when a loaded token is non-empty,
        /// LoadFromXmlDocument clears Password, so the two are not both kept after a load.
        /// </summary>
        public string m_strAuthToken { get; set; } 
        public bool m_bUseSingleSignOn { get; set; }

        /// <summary>
        /// SpaceUsed, SpaceAmount and MaxUploadSize are neither written by GetUserInfoXml nor read
        /// by LoadFromXmlDocument, so their values do not survive a save and reload.
        /// </summary>
        public long SpaceUsed { get; set; }
        public long SpaceAmount { get; set; }
        public long MaxUploadSize { get; set; }

        public bool SSLEnabled { get; set; }
        public bool AskBeforeUpdating { get; set; }
        public bool AutoSyncOnChanges { get; set; }
        /// <summary>
        /// Defaults to 75 in the constructors; a file value replaces it with whatever
        /// Int32.TryParse yields, which is 0 for text that is not a number.
        /// </summary>
        public int UploadSpeedPercent { get; set; }
        /// <summary>
        /// Int32.MaxValue is the constructors' default; it is written out as 2147483647 and reads
        /// back to the same value.
        /// </summary>
        public int UploadSpeedMax { get; set; }
        public int DownloadSpeedPercent { get; set; }
        public int DownloadSpeedMax { get; set; }
        public string RootSyncFolderLocation { get; set; }
        /// <summary>
        /// Null by default and reset to null when the file constructor fails. After a save and
        /// reload a null suffix comes back as an empty string, because SecurityElement.Escape
        /// passes null through and string.Format renders it as nothing.
        /// </summary>
        public string UserInfoSuffix { get; set; }

        private string _loggingLevelString = string.Empty;
        public string LoggingLevelString
        {
            get { return _loggingLevelString; }
            set { _loggingLevelString = value; }
        }

        /// <summary>
        /// Stays -1 unless a UserID attribute is loaded or the property is set.
        /// </summary>
        private int _userID = -1;
        public int UserID
        {
            get { return _userID; }
            set { _userID = value; }
        }

        /// <summary>
        /// Serves both as the DPAPI optional entropy in Encrypt and Decrypt and as the DES key in
        /// Decrypt's prefix-less branch; changing these bytes makes every value already stored
        /// unreadable.
        /// </summary>
        private static byte[] desKey = new byte[8] { 1, 2, 3, 4, 5, 6, 7, 8 };
        /// <summary>
        /// Initialization vector for the DES branch of Decrypt only.
        /// </summary>
        private static byte[] desIV = new byte[8] { 8, 7, 6, 5, 4, 3, 2, 1 };

        /// <summary>
        /// Marks strings produced by Encrypt; Decrypt uses its presence to choose between DPAPI and
        /// DES.
        /// </summary>
        static string _ctDPAPIEncryptedStringPrefix = "dpapi_enc:";

#region Constructors    
        /// <summary>
        /// These defaults are repeated in all three constructors, so a change here must be made in
        /// the other two as well.
        /// </summary>
        public UserInfo()
        {
            Email = "";
            Password = "";
            m_strAuthToken = "";
            m_bUseSingleSignOn = false;
            AutoSyncOnChanges = true;
            AskBeforeUpdating = true;
            SSLEnabled = true;
            UploadSpeedPercent = 75;
            DownloadSpeedPercent = 100;
            UploadSpeedMax = Int32.MaxValue;
            DownloadSpeedMax = Int32.MaxValue;
            RootSyncFolderLocation = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            UserInfoSuffix = null;
            _loggingLevelString = string.Empty;
        }

        /// <summary>
        /// Takes the password in clear text; it is encrypted only when the object is serialized.
        /// </summary>
        public UserInfo(string email, string password)
        {
            Email = email;
            Password = password;
            m_strAuthToken = "";
            m_bUseSingleSignOn = false;
            AutoSyncOnChanges = true;
            AskBeforeUpdating = true;
            SSLEnabled = true;
            UploadSpeedPercent = 75;
            DownloadSpeedPercent = 100;
            UploadSpeedMax = Int32.MaxValue;
            DownloadSpeedMax = Int32.MaxValue;
            RootSyncFolderLocation = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            UserInfoSuffix = null;
            _loggingLevelString = string.Empty;
        }
        /// <summary>
        /// Set only by the file constructor; Save falls back to it when called with a null or empty
        /// path.
        /// </summary>
        private string xmlFilePath;

        /// <summary>
        /// Sets the same defaults first so attributes missing from the file keep them, then loads
        /// and parses the file. Any failure, including a false result from LoadFromXmlDocument, is
        /// rethrown after UserInfoSuffix is reset to null, so the caller receives no object.
        /// </summary>
        public UserInfo(string inputFilePath, bool bDebugLog)
        {
            Email = "";
            Password = "";
            m_strAuthToken = "";
            m_bUseSingleSignOn = false;
            AutoSyncOnChanges = true;
            AskBeforeUpdating = true;
            SSLEnabled = true;
            UploadSpeedPercent = 75;
            DownloadSpeedPercent = 100;
            UploadSpeedMax = Int32.MaxValue;
            DownloadSpeedMax = Int32.MaxValue;
            RootSyncFolderLocation = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            UserInfoSuffix = null;
            _loggingLevelString = string.Empty;

            // Stored before the load is attempted.
            xmlFilePath = inputFilePath;

            XmlDocument xmlD = null;
            try
            {
                if (bDebugLog)
                {
                    BoxUtilObj.LogInfoEntry(null, "UserInfo(filePath): init complete... now load setting from file");
                }
                
                // Open up the XML file and load it into a document object and parse                
                using (FileStream fs = File.Open(xmlFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // The file was opened with FileShare.ReadWrite, so it can be read while
                    // another handle has it open for writing.
                    if (fs != null)
                    {
                        if (bDebugLog)
                        {
                            BoxUtilObj.LogInfoEntry(null, "UserInfo(filePath): successfully opened the file stream now, try to load it into XmlDocument");
                        }

                        xmlD = new XmlDocument();
                        // With no resolver, external resources such as DTDs or entities referenced
                        // by the file are not fetched; only the file's own content is parsed.
                        xmlD.XmlResolver = null;
                        xmlD.Load(fs);

                        fs.Close();

                        if (bDebugLog)
                        {
                            BoxUtilObj.LogInfoEntry(null, "UserInfo(filePath): load user info settings from xmlDocument");
                        }

                        // LoadFromXmlDocument reports failure by returning false; turning that
                        // into an exception makes the constructor fail instead of yielding a
                        // half-loaded object.
                        if (LoadFromXmlDocument(xmlD, bDebugLog) == false)
                        {
                            throw new Exception("LoadFromXmlDocument failed");
                        }
                    }
                }

            }
            catch (Exception e)
            {
                if (bDebugLog)
                {
                    BoxUtilObj.LogAndReportException(null, e, "UserInfo::UserInfo(filePath) ", "", System.Reflection.Assembly.GetAssembly(typeof(UserInfo)), "Error when loading/parsing userinfo", true);
                }
                UserInfoSuffix = null;

                throw e;
            }
            finally
            {
                xmlD = null;
            }
        }
#endregion ///constructors

        /// <summary>
        /// Returns true and leaves every property unchanged for a null or empty string. It returns
        /// false when the text is not well-formed XML or LoadFromXmlDocument fails, logging only
        /// when bDebugLog is set, so bad input is reported by the return value rather than by an
        /// exception.
        /// </summary>
        public bool LoadFromXmlString(string userInfoXml, bool bDebugLog)
        {
            bool bRetVal = true;
            XmlDocument xmlD = null;

            try
            {
                if (bDebugLog)
                {
                    BoxUtilObj.LogInfoEntry(null, "UserInfo::LoadFromXmlString: Entering..");
                }
                
                if (string.IsNullOrEmpty(userInfoXml))
                {
                    if (bDebugLog)
                    {
                        BoxUtilObj.LogInfoEntry(null, "UserInfo::LoadFromXmlString: Empty or null string passed in, return without error.");
                    }
                    return true;
                }

                if (bDebugLog)
                {
                    BoxUtilObj.LogInfoEntry(null, "UserInfo::LoadFromXmlString: load the xmlString into XmlDocument");
                }

                // Load the XML string into a document object and parse                
                 xmlD = new XmlDocument();
                 // As in the file constructor, no external resources are resolved while parsing.
                 xmlD.XmlResolver = null;
                 xmlD.LoadXml(userInfoXml);

                if (xmlD != null)
                {
                    if (bDebugLog)
                    {
                        BoxUtilObj.LogInfoEntry(null, "UserInfo::LoadFromXmlString: load settings from xmlDocument");
                    }

                    bRetVal = LoadFromXmlDocument(xmlD, bDebugLog);
                }
            }
            catch (Exception e)
            {
                bRetVal = false;
                if (bDebugLog)
                {
                    BoxUtilObj.LogAndReportException(null, e, "UserInfo::LoadFromXmlString: ", "", System.Reflection.Assembly.GetAssembly(typeof(UserInfo)), "Error when loading/parsing userinfo", true);
                }
            }
            finally
            {
                xmlD = null;
            }
            
            return bRetVal;
        }

        /// <summary>
        /// Reads settings into this object; a null document returns true with nothing changed.
        /// Properties are assigned as their attributes are met, so an error partway leaves earlier
        /// ones set. The result is false only when an exception escapes the per-attribute handlers,
        /// such as an error while walking the nodes.
        /// </summary>
        public bool LoadFromXmlDocument(XmlDocument xmlD, bool bDebugLog)
        {
            bool bRetVal = true;
            if (bDebugLog)
            {
                BoxUtilObj.LogInfoEntry(null, "UserInfo::LoadFromXmlDocument: Entering...");
            }
                
            try
            {
                if (xmlD == null)
                {
                    if (bDebugLog)
                    {
                        BoxUtilObj.LogInfoEntry(null, "UserInfo::LoadFromXmlDocument: null xmlD passed in, return without error.");
                    }
                    return true;
                }

                if (bDebugLog)
                {
                    BoxUtilObj.LogInfoEntry(null, "UserInfo::LoadFromXmlDocument: Start processing the xmlD to get the settings...");
                }

                XmlNode xmlNode;
                // The root element is found by stepping from the document to its first child and,
                // if that is the XML declaration, on to the next sibling. Example: for the text
                // written by GetUserInfoXml, FirstChild is the declaration and NextSibling is the
                // UserInfo element.
                XmlNode root = xmlD;

                // Find the root node.
                if (root.NodeType == XmlNodeType.Document)
                    root = root.FirstChild;

                // If the first node is the xml declare, try to load the next sibling.
                if (root.NodeType == XmlNodeType.XmlDeclaration)
                    root = root.NextSibling;

                // Only direct children of the root are examined. Element names are matched
                // case-sensitively, while attribute names below are lowercased, so Email and EMAIL
                // both match. If an element appears twice, the later one's attributes overwrite
                // the earlier ones.
                foreach (XmlNode node in root.ChildNodes)
                {
                    xmlNode = node;

                    if (xmlNode.Name == "Account")
                    {
                        foreach (XmlAttribute attr in xmlNode.Attributes)
                        {
                            // Each attribute has its own try block, so one bad value is logged and
                            // the remaining attributes are still read.
                            try
                            {
                                if (attr.Name.ToLower() == "email")
                                {
                                    Email = attr.Value;
                                }

                                if (attr.Name.ToLower() == "password")
                                {
                                    try
                                    {
                                         // An empty attribute clears the password. Decrypt catches
                                         // its own errors and returns its input unchanged, so an
                                         // undecryptable value becomes the password exactly as
                                         // stored.
                                         if (!string.IsNullOrEmpty(attr.Value))
                                        {
                                            Password = UserInfo.Decrypt(attr.Value);
                                        }
                                         else
                                         {
                                             Password = "";
                                         }
                                    }
                                    catch (Exception e)
                                    {
                                        if (bDebugLog)
                                        {
                                            BoxUtilObj.LogAndReportException(null, e, "UserInfo::xmlLoad ", "", System.Reflection.Assembly.GetAssembly(typeof(UserInfo)), "Error when decrypting password", true);
                                        }
                                    }
                                }

                                if (attr.Name.ToLower() == "auth_token")
                                {
                                    try
                                    {
                                        // Handled like the password; a non-empty result later
                                        // clears Password.
                                        if (!string.IsNullOrEmpty(attr.Value))
                                        {
                                            m_strAuthToken = UserInfo.Decrypt(attr.Value);
                                        }
                                        else
                                        {
                                            m_strAuthToken = "";
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        if (bDebugLog)
                                        {
                                            BoxUtilObj.LogAndReportException(null, e, "UserInfo::xmlLoad ", "", System.Reflection.Assembly.GetAssembly(typeof(UserInfo)), "Error when decrypting auth-token", true);
                                        }
                                    }
                                }

                                if (attr.Name.ToLower() == "use_single_sign_on")
                                {
                                    bool bTempVal = false;
                                    try
                                    {
                                        // bool.TryParse accepts True or False in any letter case
                                        // and sets the out value to false for anything else, so an
                                        // unreadable value turns single sign-on off.
                                        bool.TryParse(attr.Value, out bTempVal);
                                    }
                                    catch
                                    {
                                    }

                                    m_bUseSingleSignOn = bTempVal;
                                }
                            }
                            catch (Exception e)
                            {
                                if (bDebugLog)
                                {
                                    BoxUtilObj.LogAndReportException(null, e, "UserInfo::xmlLoad ", "", System.Reflection.Assembly.GetAssembly(typeof(UserInfo)), "Error when loading User Account attributes. continuing remaining attr", true);
                                }
                            }
                        }
                    }

                    if (xmlNode.Name == "Settings")
                    {
                        foreach (XmlAttribute attr in xmlNode.Attributes)
                        {
                            try
                            {
                                if (attr.Name.ToLower() == "sslenabled")
                                {
                                    // The initial true is overwritten by TryParse, which yields
                                    // false on failure; for example SSLEnabled="yes" loads as
                                    // false, not as the default.
                                    bool bTempVal = true;
                                    try
                                    {
                                        bool.TryParse(attr.Value, out bTempVal);
                                    }
                                    catch
                                    {
                                    }

                                    SSLEnabled = bTempVal;
                                }

                                if (attr.Name.ToLower() == "askbeforeupdating")
                                {
                                    bool bTempVal = true;
                                    try
                                    {
                                        bool.TryParse(attr.Value, out bTempVal);
                                    }
                                    catch
                                    {
                                    }

                                    AskBeforeUpdating = bTempVal;
                                }

                                if (attr.Name.ToLower() == "uploadspeedpercent")
                                {
                                    // TryParse writes 0 on failure, so UploadSpeedPercent="fast"
                                    // loads as 0 rather than 100 or the constructor's 75.
                                    int iTempVal = 100;
                                    try
                                    {
                                        Int32.TryParse(attr.Value, out iTempVal);
                                    }
                                    catch
                                    {
                                    }

                                    UploadSpeedPercent = iTempVal;

                                }

                                if (attr.Name.ToLower() == "downloadspeedpercent")
                                {
                                    int iTempVal = 100;
                                    try
                                    {
                                        Int32.TryParse(attr.Value, out iTempVal);
                                    }
                                    catch
                                    {
                                    }

                                    DownloadSpeedPercent = iTempVal;

                                }

                                // The second spelling is the one GetUserInfoXml writes, so it has
                                // to stay for a saved DownloadSpeedMax to reload.
                                if (attr.Name.ToLower() == "downloadspeedmax" || attr.Name.ToLower() == "dowloadspeedmax")
                                {
                                    // An unparseable value becomes 0, not Int32.MaxValue, because
                                    // TryParse overwrites the initial value.
                                    int iTempVal = Int32.MaxValue;
                                    try
                                    {
                                        Int32.TryParse(attr.Value, out iTempVal);
                                    }
                                    catch
                                    {
                                    }

                                    DownloadSpeedMax = iTempVal;
                                }

                                if (attr.Name.ToLower() == "uploadspeedmax")
                                {
                                    int iTempVal = Int32.MaxValue;
                                    try
                                    {
                                        Int32.TryParse(attr.Value, out iTempVal);
                                    }
                                    catch
                                    {
                                    }

                                    UploadSpeedMax = iTempVal;
                                }

                                // Taken as is, with no check that the folder exists.
                                if (attr.Name.ToLower() == "rootsyncfolderlocation")
                                {
                                    RootSyncFolderLocation = attr.Value;
                                }

                                if (attr.Name.ToLower() == "userinfosuffix")
                                {
                                    UserInfoSuffix = attr.Value;
                                }

                                if (attr.Name.ToLower() == "autosync")
                                {
                                    bool bTmp = true;
                                    try
                                    {
                                        bool.TryParse(attr.Value, out bTmp);
                                    }
                                    catch
                                    {
                                    }
                                    AutoSyncOnChanges = bTmp;
                                }

                                if (attr.Name.ToLower() == "logginglevel")
                                {
                                    _loggingLevelString = attr.Value;
                                }

                                // As with the other numbers, text that is not an integer gives 0
                                // rather than -1.
                                if (attr.Name.ToLower() == "userid")
                                {
                                    int iTmp = -1;
                                    try
                                    {
                                        Int32.TryParse(attr.Value, out iTmp);
                                    }
                                    catch
                                    {
                                        iTmp = -1;
                                    }

                                    UserID = iTmp;
                                }
                            }
                            catch (Exception e)
                            {
                                if (bDebugLog)
                                {
                                    BoxUtilObj.LogAndReportException(null, e, "UserInfo::xmlLoad ", "", System.Reflection.Assembly.GetAssembly(typeof(UserInfo)), "Error when loading User settings attributes. continuing remaining attr", true);
                                }
                            }
                        }
                    }
                }

                //if m_strAuthToken is not empty then clear the password (after we are done processing everything)
                if (!string.IsNullOrEmpty(m_strAuthToken))
                {
                    // This runs after both elements are processed, so the outcome does not depend
                    // on whether auth_token comes before or after password in the file.
                    Password = "";
                }

      
            }
            catch (Exception e)
            {
                bRetVal = false;
                if (bDebugLog)
                {
                    BoxUtilObj.LogAndReportException(null, e, "UserInfo::xmlLoad ", "", System.Reflection.Assembly.GetAssembly(typeof(UserInfo)), "Error when loading/parsing userinfo", true);
                }
            }
            finally
            {
                xmlD = null;
            }
            return bRetVal;
        }


        /// <summary>
        /// Base64-encodes the UTF-16 bytes (Encoding.Unicode) of the XML text, so a decoder must
        /// use the same encoding to recover it.
        /// </summary>
        public string GetBase64UserInfoXml()
        {
            return Convert.ToBase64String(Encoding.Unicode.GetBytes(GetUserInfoXml()));
        }

        /// <summary>
        /// Builds the XML by string formatting. Text values go through SecurityElement.Escape so
        /// quotes, ampersands and angle brackets cannot break the attributes. The encrypted
        /// password and token need no escaping because Encrypt returns either empty text or the
        /// prefix followed by Base64. Booleans are written as True or False, which bool.TryParse
        /// reads back, and the mixed-case attribute names match because the loader lowercases them.
        /// </summary>
        private string GetUserInfoXml()
        {
            string userInforXml = string.Format ("<?xml version=\"1.0\" encoding=\"UTF-8\" ?><UserInfo><Account Email=\"{0}\" Password=\"{1}\" auth_token=\"{2}\" use_single_sign_on=\"{3}\"/><Settings SSLEnabled=\"{4}\" AskBeforeUpdating=\"{5}\" UploadSpeedPercent=\"{6}\" UploadSpeedMax=\"{7}\" DownloadSpeedPercent=\"{8}\" DowloadSpeedMax=\"{9}\" RootSyncFolderLocation=\"{10}\" UserInfoSuffix=\"{11}\" AutoSync=\"{12}\" LoggingLevel=\"{13}\" UserID=\"{14}\"/></UserInfo>",
                                    System.Security.SecurityElement.Escape(Email), UserInfo.Encrypt(Password), UserInfo.Encrypt(m_strAuthToken), this.m_bUseSingleSignOn, SSLEnabled.ToString(), AskBeforeUpdating.ToString(), UploadSpeedPercent.ToString(), UploadSpeedMax.ToString(), DownloadSpeedPercent.ToString(), DownloadSpeedMax.ToString(), System.Security.SecurityElement.Escape(RootSyncFolderLocation), System.Security.SecurityElement.Escape(UserInfoSuffix), AutoSyncOnChanges.ToString(), System.Security.SecurityElement.Escape(_loggingLevelString), UserID.ToString());
            
            return userInforXml; 
        }

        /// <summary>
        /// Writes the current settings to xmlFilePath, or to the path remembered by the file
        /// constructor when the argument is null or empty; with neither it throws
        /// FileNotFoundException. Errors from parsing, writing or moving reach the caller.
        /// </summary>
        public void Save(string xmlFilePath)
        {
            //if we don't have an xmlfile path, try to use the path from where we loaded it.  Throw an exception if we don't have either.
            if (xmlFilePath == null || xmlFilePath == "")
            {
                if (this.xmlFilePath == null)
                {
                    throw new System.IO.FileNotFoundException("This UserInfo object was not created using an xml file and you're passing a not valid file name.");
                }
                xmlFilePath = this.xmlFilePath;                
            }


            try
            {
                XmlDocument doc = new XmlDocument();
                // Parsing the generated text checks that it is well-formed, and XmlDocument.Save
                // then writes it in the encoding named by its declaration.
                doc.LoadXml(GetUserInfoXml());

                //write to temp file and then replace the existing one
                string tempXmlOut = null;
                try
                {
                    // A failure to obtain a temporary name is swallowed, leaving tempXmlOut null.
                    tempXmlOut = BoxUtilObj.GetTempFileName("BSN");
                }
                catch
                {

                }

                // When no temporary name is returned or that file does not exist, the method
                // returns without writing anything and without throwing.
                if (tempXmlOut != null && System.IO.File.Exists(tempXmlOut))
                {

                    try
                    {
                        doc.Save(tempXmlOut);
                    }
                    catch (Exception)
                    {
                        doc = null;
                        throw;
                    }

                    // The settings reach xmlFilePath only through this move, after the temporary
                    // file has been fully written.
                    BoxUtilObj.MoveFile(tempXmlOut, xmlFilePath, true);
                }
            }
            catch
            { 
                // A failed save reaches the caller
                throw;
            }
        }

        // Encrypt the auth token and return it as a string.
        public string GetEncryptedAuthToken()
        {
            // Null and empty tokens are returned unchanged, and a DPAPI failure yields an empty
            // string.
            return UserInfo.Encrypt(m_strAuthToken);
        }

        // Decrypt the given auth token and set it.
        public void SetEncryptedAuthToken(string encAuthToken)
        {
            // A value Decrypt cannot decrypt is stored as given, since Decrypt returns its input
            // on failure.
            m_strAuthToken = UserInfo.Decrypt(encAuthToken);
        }

        /// <summary>
        /// Protects the UTF-16 bytes of the string with DPAPI for the current Windows user, using
        /// desKey as extra entropy, and returns the prefix plus Base64 of the result. Example:
        /// "abc" becomes six bytes, is protected and comes back as "dpapi_enc:" followed by Base64
        /// text. Null or empty input is returned as is, and only code running as the same Windows
        /// user can unprotect the output.
        /// </summary>
        public static string Encrypt(string originalString)
        {
            if (string.IsNullOrEmpty(originalString))
            {
                return originalString;
            }

            string retString = originalString;
            
            // always gets changed if it succeeds, otherwise nothing is stored.
            try
            {

                byte[] inData = Encoding.Unicode.GetBytes(originalString);
                byte[] outData = ProtectedData.Protect(inData, desKey, DataProtectionScope.CurrentUser);

                retString = _ctDPAPIEncryptedStringPrefix + Convert.ToBase64String(outData);
            }
            catch (Exception exp)
            {
                BoxUtilObj.LogAndReportException(null, exp, "UserInfo::Encrypt: error using DPAPI: ", "", System.Reflection.Assembly.GetAssembly(typeof(UserInfo)), "", true);
            }

            // Only if DPAPI failed: the secret is not stored at all, as a fixed key would not protect
            // it. Values saved with the old fixed-key encryption are still read by Decrypt.
            if (retString == originalString)
            {
                // On success retString was replaced by the prefixed text, so equality here means
                // the Protect call threw, and an empty string is returned instead of the input.
                retString = string.Empty;
            }
            return retString;
        }

        // Decrypt a DPAPI-encrypted string. Strings without the DPAPI prefix fall back to the old DES decryption.
        public static string Decrypt(string encryptedString)
        {
            // Null or empty input is returned as is. On any failure the error is logged and the
            // original input, prefix included, is returned, because decryptedString still holds
            // it; the result alone does not show whether decryption succeeded.
            if (string.IsNullOrEmpty(encryptedString))
            {
                return encryptedString;
            }

            string decryptedString = encryptedString;

            try
            {
                if (encryptedString.StartsWith(_ctDPAPIEncryptedStringPrefix))
                {   // DPAPI encrypted, so remove the prefix before decryption

                    // Only the local variable is shortened; decryptedString keeps the full input
                    // for the failure path.
                    encryptedString = encryptedString.Substring(_ctDPAPIEncryptedStringPrefix.Length);

                    byte[] initData = Convert.FromBase64String(encryptedString);

                    // The same desKey entropy used in Encrypt must be supplied, otherwise
                    // Unprotect fails.
                    byte[] decryptedData = ProtectedData.Unprotect(initData, desKey, DataProtectionScope.CurrentUser);

                    decryptedString = Encoding.Unicode.GetString(decryptedData);
                }
                else
                {   // Fall back to old static encryption

                    // Values without the prefix are treated as Base64 DES ciphertext under desKey
                    // and desIV, with the provider's default CBC mode and PKCS7 padding. The plain
                    // text is read with StreamReader's default UTF-8 decoding, unlike the UTF-16
                    // used on the DPAPI path.
                    using (var des = new DESCryptoServiceProvider())
                    using (var memoryStream = new MemoryStream(Convert.FromBase64String(encryptedString)))
                    using (var cryptoStream = new CryptoStream(memoryStream, des.CreateDecryptor(desKey, desIV), CryptoStreamMode.Read))
                    using (var streamReader = new StreamReader(cryptoStream))
                    {
                        decryptedString = streamReader.ReadToEnd();
                    }
                }
            }
            catch (Exception exp)
            {
                BoxUtilObj.LogAndReportException(null, exp, "UserInfo::Decrypt ", "", System.Reflection.Assembly.GetAssembly(typeof(UserInfo)), "", true);
            }

            return decryptedString;
        }

    } // UserInfo Class
} // Namespace
