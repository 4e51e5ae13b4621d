/*
 * Runs the main window's start-up, moves a legacy account into the new storage, finishes setup
 * after a login, turns a user's close into a hide, and handles the tray menu items. Load is
 * guarded by the loaded flag. It moves a hidden-start window off screen, sets the icons, shows the
 * update dialog, and calls MigrateLegacyUser. Only when that returns a JSON result does it try an
 * auto-login, which leads to OnSuccessfulLogin on success. Migration reads the old user's settings
 * from a file or the registry and hands them to PyBoxSetLegacyUser. On success, a recursive XML
 * reader turns the legacy LocalTree.xml into lines of a checksum file. Several fields are shared
 * between handlers: startHidden and _startupLoc link Load and OnShown, cancelClose links Load and
 * FormClosing, and _userSettings feeds RefreshUserSettingsUI.
 */
using System;
using System.Security.Principal;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Xml;

using Microsoft.Win32;

using BelraTec.GalsaZo;
using BelraTec.MainUI.Properties;


using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using AppLimit.NetSparkle;

namespace BelraTec.MainUI
{
    public partial class BelraTecForm : Form
    {
        /// <summary>
        /// Runs the window's one-time start-up. If a legacy user migration yields a result, it
        /// tries an auto-login and either shows the window or runs the post-login setup. When
        /// MigrateLegacyUser returns null (no legacy user found, a failed load, or an exception),
        /// no auto-login is attempted from here. Any exception is reported through
        /// LogAndReportException, and loaded then stays false.
        /// </summary>
        private void BelraTecForm_Load(object sender, EventArgs e)
        {
            // Mono raises Load again each time the window's handle is made anew (as the -hidden
            // start does when it gives the taskbar entry back); the start-up runs once.
            if (loaded)
            {
                return;
            }
            try
            {
                LogInfoEntry("BelraTecForm::BelraTecForm_Load: Entering...");

                try
                {
                    if (startHidden == true)
                    {
                        // The normal location is saved so that OnShown can put the window back
                        // after the hidden first show.
                        this._startupLoc = this.Location;
                        this.StartPosition = FormStartPosition.Manual;
                        // Ten pixels past the right and bottom edges of the combined area of all
                        // monitors, so the first show happens where nothing can see it.
                        this.Location = new Point(SystemInformation.VirtualScreen.Right + 10, SystemInformation.VirtualScreen.Bottom + 10);
                        this.ShowInTaskbar = false;
                    }

                    this.surveyLinkLabel.Links[0].LinkData = "http://www.surveymonkey.com/s/ZGZMJQV";

                    // The UI starts in its not-syncing state: the start button shows kStart and
                    // the tray icon shows offline until a login succeeds.
                    SetSyncStartButton(StartButtonState.kStart);

                    this.Text = s_strBelraTecAppName;

                    SetNotificationIconText(m_strBelraTecDefaultVersionString);

                    this.notifyIconBelraTec.Icon = Resources.toolbar_offline;

                    LogInfoEntry("BelraTecForm::BelraTecForm_Load: Setting icon");
                    // The installer folder path may not be known yet. In that case the else branch
                    // builds the path from the Program Files folder and the folder name stored
                    // under ProgramFilesBelraTecFolderName in the RalleLin app config.
                    if (m_strProgramFilesBelraTecFolderPath != "")
                    {
                        LogInfoEntry("BelraTecForm::BelraTecForm_Load: Found Prog Files folder "
                                     + m_strProgramFilesBelraTecFolderPath + ".");

                        string faviconPath = Path.Combine(m_strProgramFilesBelraTecFolderPath, "favicon.ico");
                        LogInfoEntry("BelraTecForm::BelraTecForm_Load: Loading icon from " + faviconPath + ".");
                        // The Icon constructor with a Size picks the 32x32 image from the .ico
                        // file, or the closest one it contains.
                        this.Icon = new Icon(faviconPath, new Size(32, 32));
                        LogInfoEntry("BelraTecForm::BelraTecForm_Load: Set icon successfully");
                    }
                    else
                    {
                        LogInfoEntry("BelraTecForm::BelraTecForm_Load: m_strProgramFilesBelraTecFolderPath is not set yet. Getting the prog files from evn.");
                        string appInstallDirPath = Path.Combine(Path.Combine(BoxUtilObj.GetProgramFilesFolder(), BoxConfigManager.CreateBoxConfigManager(BoxUtilObj.GetBoxAppConfigPath("RalleLin")).AppSettings["ProgramFilesBelraTecFolderName"]), "favicon.ico");
                        LogInfoEntry("BelraTecForm::BelraTecForm_Load: Loading icon from " + appInstallDirPath + ".");

                        this.Icon = new Icon(appInstallDirPath, new Size(32, 32));
                        LogInfoEntry("BelraTecForm::BelraTecForm_Load: Set icon from env path success.");
                    }
                }
                catch
                {
                    // An icon failure is only logged, so a missing favicon.ico never stops the
                    // rest of start-up.
                    LogErrorEntry("BelraTecForm::BelraTecForm_Load: Error while setting icons");
                }

                // cancelClose is read by BelraTecForm_FormClosing. While it is false, this Close
                // is not cancelled there and the form really closes instead of hiding.
                if (cancelClose == false)
                {
                    LogInfoEntry("BelraTecForm::BelraTecForm_Load: Close Requested ...");
                    this.Close();
                }

                _isFormClosed = false;

                if (updated == true)
                {
                    string strVersionString = GetType().Assembly.GetName().Version.ToString();
                    LogInfoEntry("BelraTecForm::BelraTecForm_Load: update just completed. Display a dialog");
                    AutoUpdateSuccessForm updSuccess = new AutoUpdateSuccessForm();

                    // The dialog keeps its own release-notes link unless a non-empty URL is known.
                    if (string.IsNullOrEmpty(m_urlBoxReleaseNotesURL) == false)
                    {
                        updSuccess.ReleaseNotesURL = m_urlBoxReleaseNotesURL;
                    }
                    updSuccess.FormMainLabel = string.Format(MessageStr.SYNC_UPDATE_SUCCESSFULLY,
                                                               s_strBelraTecAppName, strVersionString);
                    updSuccess.Show();
                }

                // The label reads app name, version and the release-notes text. Only the part
                // matching SYNC_RELEASE_NOTES1 becomes clickable.
                string strVersionStr = s_strBelraTecAppName + " " + GetType().Assembly.GetName().Version.ToString() + " " + MessageStr.SYNC_RELEASE_NOTES;

                string strTemp = MessageStr.SYNC_RELEASE_NOTES1;

                // The link starts where SYNC_RELEASE_NOTES1 first occurs in the label text and
                // runs for that text's length.
                versionLabel.LinkArea = new LinkArea(strVersionStr.IndexOf(strTemp), strTemp.Length);
                versionLabel.Text = strVersionStr;

                //////////////////////////////////////////////////////////
                // auto login, could call LogInUser, but need to handle events slightly
                // differently
                JContainer lr = MigrateLegacyUser();
                if (lr != null)
                {
                    // MigrateLegacyUser's result carries a status field. It is "success" both
                    // after a fresh migration and when migration had already been done earlier.
                    string migrateLegacyUserResultString = (string)GetValueFromJSONContainer(lr, "status");

                    if (migrateLegacyUserResultString != "success")
                    {
                        LogInfoEntry("BelraTecForm::Load: setLegacyResult error(most likely network connection error), needs to try again. show the window");
                        BringWindowToFrontAndActivate();
                    }
                    else
                    {
                        LogInfoEntry("BelraTecForm::Load: Try auto-login");

                        // give it empty login/pwd so it will auto-login
                        JContainer lr2 = LogIn(string.Empty, string.Empty, string.Empty);

                        String loginResultString = (string)GetValueFromJSONContainer(lr2, "status");
                        String login = (string)GetValueFromJSONContainer(lr2, "login");

                        // The returned login fills the email box even when the auto-login fails,
                        // so the user only needs to type a password.
                        EmailTextBox.Text = login;

                        if (loginResultString != "success")
                        {
                            this._userSettings = null;
                            // Clearing _userSettings makes a later RefreshUserSettingsUI fall back
                            // to its defaults.
                            SetLoggedOutUIState();

                            String errorCode = (string)GetValueFromJSONContainer(lr2, "code");
                            String errorDescription = (string)GetValueFromJSONContainer(lr2, "description");

                            // Only these codes bring the window forward. Any other failure code
                            // leaves it in its current state with the logged-out UI.
                            if (errorCode == "need_login_and_password" ||
                                 errorCode == "need_login" ||
                                 errorCode == "invalid_login" ||
                                 errorCode == "login_limit" ||
                                 errorCode == "not_logged_id" ||
                                 errorCode == "not_logged_in" ||
                                 errorCode == "auth_attempts_for_ip_limit_reached")
                            {
                                // user is not logged in yet, just keep the window open
                                LogInfoEntry("BelraTecForm::Load: need login and/or password, show the window");
                                BringWindowToFrontAndActivate();
                            }
                        }
                        else if (loginResultString == "success")
                        {
                            OnSuccessfulLogin();
                        }
                    }
                }

                // Set only when the whole start-up got this far. A later Load event then returns
                // at once.
                loaded = true;
                LogInfoEntry("BelraTecForm::BelraTecForm_Load: Leaving.");
            }
            catch (Exception ex)
            {
                LogAndReportException(ex, "BelraTecForm::BelraTecForm_Load: ", "");
            }
        }

        /// <summary>
        /// Rebuilds the checksum file from a legacy tree XML file. A missing tree file means
        /// nothing is written. Parse errors thrown by the recursive reader are caught by the empty
        /// inner catch and not logged, so any lines already appended stay in the file. Other
        /// errors, such as failing to open the file, are logged. The reader and stream are closed
        /// in either case.
        /// </summary>
        private void LoadAndSaveChecksumHashFromLegacyUserTreeXml(string treePath, string checksumFilePath)
        {
            if (File.Exists(treePath) == false)
            {
                LogInfoEntry("TreePath does not exist, unable to load the tree, checksum cannot be created. May be a fresh install");
                return;
            }

            FileStream inFile = null;
            XmlTextReader xmlRootReader = null;

            try
            {
                inFile = File.Open(treePath, FileMode.Open, FileAccess.Read);
                if (inFile != null)
                {
                    xmlRootReader = new XmlTextReader(inFile);

                    if (xmlRootReader != null)
                    {
                        // With no resolver, the reader does not fetch external entities or DTDs
                        // named in the XML.
                        xmlRootReader.XmlResolver = null;

                        try
                        {
                            // overwrite the file
                            BoxUtilObj.DeleteFile(checksumFilePath);

                            // The recursive reader only appends to the file, which is why the old
                            // checksum file is deleted first. Recursion starts with an empty
                            // relative path.
                            LoadAndSaveChecksumHashFromLegacyUserTreeXmlTextReader(xmlRootReader, "", checksumFilePath);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "LoadAndSaveChecksumHashFromLegacyUserTreeXml(): ", "Error while parsing the tree to get the checksum file");
            }

            // cleanup
            if (xmlRootReader != null)
            {
                xmlRootReader.Close();
            }

            if (inFile != null)
            {
                inFile.Close();
                inFile.Dispose();
                inFile = null;
            }
        }

        // expects l_xmlTextReader to be onPos
        private void LoadAndSaveChecksumHashFromLegacyUserTreeXmlTextReader(XmlTextReader l_xmlTextReader, string itemPath, string checksumFilePath)
        {
            //start <folder> or <file> element; read tag element information first
            if ((l_xmlTextReader.IsStartElement()) &&
                 (l_xmlTextReader.Name == "folder" ||
                  l_xmlTextReader.Name == "file" ||
                  l_xmlTextReader.Name == "tree")
                )
            {
                // The root tree element is stepped into once. Recursion then starts at its first
                // child. An empty tree produces no lines.
                if (l_xmlTextReader.Name == "tree")
                {
                    l_xmlTextReader.ReadStartElement("tree");
                    if (!l_xmlTextReader.IsStartElement())
                    {
                        return;
                    }
                }

                // If the first child under the tree is neither folder nor file, the node is
                // treated as a folder.
                int folderOrFileOrEnd = (int)BoolAndEnumDefs.E_NodeType.E_Folder;
                if (l_xmlTextReader.Name == "folder")
                {
                    folderOrFileOrEnd = (int)BoolAndEnumDefs.E_NodeType.E_Folder;
                }
                else if (l_xmlTextReader.Name == "file")
                {
                    folderOrFileOrEnd = (int)BoolAndEnumDefs.E_NodeType.E_File;
                }

                ///////////// ASSETS FOR PARSING METADATA PER TAG /////////////

                // temp variable for parsing name or path information per tag
                string localName = null;
                // Only file elements carry a sha1 attribute. Folders keep null here and so add no
                // line.
                string sha1Checksum = null;

                string l_sLastModTime = "0";
                long localLastModTime = 0;
                long localLastModTimeSecs = 0;
                string filesize = "0";

                ///////////////////////////////////////////////////////////////

                /////////////////// GET METADATA PER TAG //////////////////////

                if (folderOrFileOrEnd == (int)BoolAndEnumDefs.E_NodeType.E_Folder)
                {
                    localName = l_xmlTextReader["name"];
                }
                else if (folderOrFileOrEnd == (int)BoolAndEnumDefs.E_NodeType.E_File)
                {
                    localName = l_xmlTextReader["file_name"];
                }

                // Each call extends its own copy of itemPath. A file at tree/folder "Docs"/file
                // "a.txt" gets the relative path Docs\a.txt, and siblings are not affected.
                itemPath = Path.Combine(itemPath, localName);

                if (folderOrFileOrEnd == (int)BoolAndEnumDefs.E_NodeType.E_File)
                {
                    sha1Checksum = l_xmlTextReader["sha1"];
                }

                // last_write_time_utc is a Windows file time: a count of 100-nanosecond ticks
                // since 1601 in UTC.
                l_sLastModTime = l_xmlTextReader["last_write_time_utc"];

                filesize = l_xmlTextReader["size"];

                // A line is written only for elements that have both a checksum and a modification
                // time, which in practice means file elements.
                if (sha1Checksum != null && l_sLastModTime != null)
                {
                    // parse mod time
                    localLastModTime = long.Parse(l_sLastModTime);

                    // Converts the file time to seconds since 1970. A value of 116444736000000000
                    // equals 1970-01-01 and gives 0. A value of 116444736010000000 gives 1.
                    TimeSpan delta = DateTime.FromFileTimeUtc(localLastModTime) - new DateTime(1970, 1, 1);

                    // Fractional seconds are dropped by the cast. For example, 12.7 seconds
                    // becomes 12.
                    localLastModTimeSecs = (int)(delta.TotalSeconds);
                    // create entry
                    string itemParsedString = Path.Combine(BoxUtilObj.GetSyncFolderPathOfLastLoggedInUser(), itemPath)
                                                                + "*" + localLastModTimeSecs.ToString()
                                                                + "*" + sha1Checksum
                                                                + "*" + filesize + "\n";

                    // append parsed information to the checksum file
                    File.AppendAllText(checksumFilePath, itemParsedString);

                }

                //empty element...
                l_xmlTextReader.ReadStartElement();

                if (!l_xmlTextReader.IsStartElement())
                {
                    if (folderOrFileOrEnd == (int)BoolAndEnumDefs.E_NodeType.E_File)
                    {
                        if (l_xmlTextReader.Name != "file" && l_xmlTextReader.Name != "files")
                        {
                            throw new Exception("Error loading xml tree: file or files end tag is missing");
                        }
                        if (l_xmlTextReader.Name == "file")
                        {
                            l_xmlTextReader.ReadEndElement();
                        }
                        return;
                    }
                    else if (folderOrFileOrEnd == (int)BoolAndEnumDefs.E_NodeType.E_Folder)
                    {
                        if (l_xmlTextReader.Name != "folder" && l_xmlTextReader.Name != "folders" && l_xmlTextReader.Name != "tree")
                        {
                            throw new Exception("Error loading xml tree: folder end tag is missing");
                        }
                        if (l_xmlTextReader.Name == "folder")
                        {
                            l_xmlTextReader.ReadEndElement();
                        }
                        return;
                    }
                    else
                    {
                        throw new Exception("Error loading xml tree: Invalid item found");
                    }
                }

                if (folderOrFileOrEnd == (int)BoolAndEnumDefs.E_NodeType.E_File)
                {
                    if (l_xmlTextReader.Name == "file")
                    {
                        // next sibling file
                        return;
                    }
                    else
                    {
                        throw new Exception("Error while loading xml tree: File tags cannot have nested tag");
                    }
                }
                else //folder
                {
                    // A sibling <folder> start means the current folder was self-closing and has
                    // no content.
                    if (l_xmlTextReader.Name == "folder")//empty
                    {
                        // nothing to do; folder is empty
                        return;
                    }
                    else
                    {
                        if (l_xmlTextReader.Name != "files" && l_xmlTextReader.Name != "folders")
                        {
                            throw new Exception("Error loading xml tree: Unknown tag found under folder tag. Only files and folders are valid");
                        }
                    }

                    // Subfolders must come before files. A <folders> element after <files> is not
                    // read here and leads to the exception at the end of this method.
                    if (l_xmlTextReader.IsStartElement() && l_xmlTextReader.Name == "folders")
                    {
                        // Each pass of this loop handles one child folder through recursion. Every
                        // recursive call returns with the reader on the next sibling or on
                        // </folders>.
                        l_xmlTextReader.ReadStartElement("folders");
                        while (true)
                        {
                            if (l_xmlTextReader.IsStartElement())
                            {
                                if (l_xmlTextReader.Name == "folder")
                                {
                                    LoadAndSaveChecksumHashFromLegacyUserTreeXmlTextReader(l_xmlTextReader, itemPath, checksumFilePath);
                                }
                                else
                                {
                                    throw new Exception("Error while loading xml tree: no folder tag. invalid tag under folders tag");
                                }
                            }
                            else
                            {
                                if (l_xmlTextReader.Name == "folders")
                                {
                                    // Closing </folders> is consumed, and the files block, if
                                    // present, is checked next.
                                    l_xmlTextReader.ReadEndElement();
                                    break;
                                }
                                else
                                {
                                    throw new Exception("Error while loading xml tree: folders or folder end tag missing");
                                }
                            }
                        }
                    }

                    if (l_xmlTextReader.IsStartElement() && l_xmlTextReader.Name == "files")
                    {
                        l_xmlTextReader.ReadStartElement("files");
                        while (true)
                        {
                            if (l_xmlTextReader.IsStartElement())
                            {
                                if (l_xmlTextReader.Name == "file")
                                {
                                    LoadAndSaveChecksumHashFromLegacyUserTreeXmlTextReader(l_xmlTextReader, itemPath, checksumFilePath);
                                    if (l_xmlTextReader.IsStartElement() == false)
                                    {
                                        if (l_xmlTextReader.Name == "files")
                                        {
                                            l_xmlTextReader.ReadEndElement();
                                            break;
                                        }
                                        else
                                        {
                                            throw new Exception("Error when loading xml tree: no files and/or folder end tag");
                                        }
                                    }
                                }
                                else
                                {
                                    throw new Exception("Error while loading xml tree: no file tag. invalid tag under files tag");
                                }
                            }
                            else
                            {
                                // This branch is reached when the loop's first node is an end tag,
                                // for example with an empty <files></files>. It consumes that tag
                                // and, if the next node is also an end tag, consumes that one as
                                // well.
                                if (l_xmlTextReader.Name == "files" || l_xmlTextReader.Name == "folder")
                                {
                                    l_xmlTextReader.ReadEndElement();
                                    if (!l_xmlTextReader.IsStartElement())
                                    {
                                        l_xmlTextReader.ReadEndElement();
                                    }
                                    break;
                                }
                                else
                                {
                                    throw new Exception("Error while loading xml tree: files and/or folder end tag missing");
                                }
                            }
                        }
                    }
                }

                // After the folders and files blocks, a folder must end. Its own </folder> is
                // consumed, while a parent's </folders> is left to the caller's loop. Any further
                // start tag inside the folder is rejected.
                if (!l_xmlTextReader.IsStartElement())
                {
                    if (l_xmlTextReader.Name != "folder" && l_xmlTextReader.Name != "folders")
                    {
                        throw new Exception("Error loading xml tree: folder end tag is missing");
                    }
                    if (l_xmlTextReader.Name == "folder")
                    {
                        l_xmlTextReader.ReadEndElement();
                    }
                    return;
                }
                else
                {
                    throw new Exception("Error loading xml tree: only 0 or 1 folders and 0 or 1 files tag are allowed inside a folder tag");
                }
            }
        }


        /// <summary>
        /// Migrates one named user's legacy settings under a newly supplied auth token. The work is
        /// skipped once the MigrationToNewStorageComplete value for that user is 1. The flag is set
        /// in finally whenever the legacy user info file existed. That happens even if loading, the
        /// PyBoxSetLegacyUser call or the checksum step fails, so none of them is tried again on a
        /// later run.
        /// </summary>
        private void MigrateSpecificUserWithNewAuthToken(string login, string authToken)
        {
            JContainer lr = null;

            string userRegKeyName = "UserData(" + login + ")";
            string migrationSettingName = "MigrationToNewStorageComplete";            

            bool userInfoExists = false;

            if (BoxUtilObj.GetBoxUserRegistryDWORD("RalleLin", userRegKeyName, migrationSettingName, 0) == 0)
            {
                try
                {
                    UserInfo oldUser = null;

                    string userDataFolderPath = BoxUtilObj.GetUserDataFolderPathOfSpecificUser(login);
                    string userInfoPath = System.IO.Path.Combine(userDataFolderPath, m_strUserInfoFileName);
                    
                    // This assigns as well as tests: userInfoExists records whether the file was
                    // present, and the finally block depends on it.
                    if (userInfoExists = File.Exists(userInfoPath))
                    {
                        LogInfoEntry("BelraTecForm::MigrateSpecificUserWithNewAuthToken: found a legacy user info file for " + userInfoPath + ", loading it ...");
                        oldUser = new UserInfo(userInfoPath, true);
                    }

                    // A loaded user with a null suffix cannot be migrated, because the suffix is
                    // part of the sync folder name built below.
                    if (oldUser != null &&  oldUser.UserInfoSuffix != null)
                    {
                        LogInfoEntry("BelraTecForm::MigrateSpecificUserWithNewAuthToken: Legacy user found, and succesfully loaded. Compile settings dict.");

                        Dictionary<string, string> userSettings = new Dictionary<string, string>();

                        // Every value is sent as a string. Booleans become "True" or "False", and
                        // the logging level becomes its enum number.
                        userSettings.Add("useSSO", (oldUser.m_bUseSingleSignOn) ? "True" : "False");
                        userSettings.Add("useSSL", "True");
                        userSettings.Add("uploadSpeed", oldUser.UploadSpeedPercent.ToString());
                        userSettings.Add("downloadSpeed", oldUser.DownloadSpeedPercent.ToString());
                        userSettings.Add("uploadSpeedMax", oldUser.UploadSpeedMax.ToString());
                        userSettings.Add("downloadSpeedMax", oldUser.DownloadSpeedMax.ToString());
                        userSettings.Add("automaticSync", (oldUser.AutoSyncOnChanges) ? "True" : "False");
                        userSettings.Add("loggingLevel", ((int)BoxLogger.GetLoggingLevelEnumFromString(oldUser.LoggingLevelString)).ToString());

                        // The sync folder name is "My Box Files" followed by the user's suffix,
                        // placed inside the stored root location.
                        string rootSyncFolderPath = System.IO.Path.Combine(oldUser.RootSyncFolderLocation, "My Box Files" + oldUser.UserInfoSuffix);

                        LogInfoEntry("BelraTecForm::MigrateLegacyUser: Call PySetLegacyUser");

                        lr = PyBoxSetLegacyUser(oldUser.Email, authToken, rootSyncFolderPath, userSettings);

                        //setting the legacy user was successful
                        if (lr != null && ((string)GetValueFromJSONContainer(lr, "status") == "success"))
                        {
                            LogInfoEntry("BelraTecForm::MigrateSpecificUserWithNewAuthToken: try loading the LocalTree to extract checksum and save it to the checksum file");
                            // The checksum file is written next to the legacy LocalTree.xml, in
                            // the same user data folder.
                            LoadAndSaveChecksumHashFromLegacyUserTreeXml(System.IO.Path.Combine(userDataFolderPath, "LocalTree.xml"), System.IO.Path.Combine(userDataFolderPath, "ChecksumHashFile.txt"));
                        }
                    }
                    else if (oldUser == null)
                    {
                        LogInfoEntry("BelraTecForm::MigrateSpecificUserWithNewAuthToken: Legacy user not found: " + login  + ", Nothing to Migrate.");
                    }
                    else if (oldUser.UserInfoSuffix == null)
                    {
                        LogErrorEntry("BelraTecForm::MigrateSpecificUserWithNewAuthToken: Legacy user found. Loading the legacy user failed.(userInfoSuffix is null). :" + login);
                    }
                }
                catch (Exception ex)
                {
                    LogException(ex, "BelraTecForm::MigrateSpecificUserWithNewAuthToken: ", "Error when migrating");
                }
                finally
                {
                    if (userInfoExists == true)
                    {
                        // set the reg key so that we do not need to do this again in subsequent boots
                        BoxUtilObj.SetBoxUserRegistryDWORD("RalleLin", userRegKeyName, migrationSettingName, 1);
                    }
                }
            }

        }


        /// <summary>
        /// Finds the last logged-in legacy user and migrates them once. Sources are tried in order:
        /// the user info file, then the XML copy kept in the registry, then individual registry
        /// values. The result is null when no usable user is found or an exception occurs.
        /// Otherwise it is PyBoxSetLegacyUser's JSON reply, or a made-up success reply when the
        /// registry flag says migration already finished. Load treats a null result as "no
        /// auto-login".
        /// </summary>
        private JContainer MigrateLegacyUser()
        {
            JContainer lr = null;

            UserInfo oldUser = null;

            try
            {
                if (File.Exists(m_strLastLoggedInUserInfoPath))
                {
                    LogInfoEntry("BelraTecForm::MigrateLegacyUser: found a legacy last logged in user info file, loading it ...");
                    oldUser = new UserInfo(m_strLastLoggedInUserInfoPath, true);

                }
                else
                {
                    LogInfoEntry("BelraTecForm::MigrateLegacyUser: legacy lastLoggedInUserInfo file not found, so we check if registry entry is found.");

                    // try the backup/Reg copy...

                    // if user info XML isn't found.. recreate from backup registry...
                    string lastLoggedInUsersUserInfoString = BoxUtilObj.GetUserInfoXmlStringOfLastLoggedInUser();
                    if (string.IsNullOrEmpty(lastLoggedInUsersUserInfoString) == false)
                    {
                        LogInfoEntry("BelraTecForm::MigrateLegacyUser: legacy lastLoggedInUserInfoXml Reg is found, try using it.");
                        oldUser = new UserInfo("", "");
                        // A registry XML copy that fails to load is discarded, so the next
                        // fallback, the individual registry values, is tried.
                        if (!oldUser.LoadFromXmlString(lastLoggedInUsersUserInfoString, true))
                        {
                            oldUser = null;
                        }
                    }
                    
                    if (oldUser == null)
                    {
                        LogInfoEntry("BelraTecForm::MigrateLegacyUser: legacy lastLoggedInUserInfoXml Reg is not found, check last logged user email reg found.");
                        string lastLoggedInUserEmail = BoxUtilObj.GetUserEmailOfLastLoggedInUser();
                        if (string.IsNullOrEmpty(lastLoggedInUserEmail) == false)
                        {
                            LogInfoEntry("BelraTecForm::MigrateLegacyUser: Found Last Logged in user registry entries. Build the user object form registry as a backup.");

                            // The auth token is read in its stored encrypted form and handed to
                            // SetEncryptedAuthToken rather than used directly.
                            string encEncAuthToken = BoxUtilObj.GetBoxUserRegistryString(
                                                                "BelraTec",
                                                                "LastLoggedInUserInfoKey",
                                                                "UserAuthTokenEnc",
                                                                "");

                            string rootSyncFolderLocation = BoxUtilObj.GetRootSyncFolderLocationOfLastLoggedInUser();
                            string userInfoSuffix = BoxUtilObj.GetUserSuffixOfLastLoggedInUser();

                            // A user built from the individual registry values only has email,
                            // token, root location and suffix set. Its other settings keep
                            // whatever UserInfo's constructor gives them.
                            oldUser = new UserInfo(lastLoggedInUserEmail, "");

                            oldUser.SetEncryptedAuthToken(encEncAuthToken);

                            oldUser.RootSyncFolderLocation = rootSyncFolderLocation;
                            oldUser.UserInfoSuffix = userInfoSuffix;
                        }
                    }
                }


                // The migration flag lives under a per-email key. A second user on the same
                // machine therefore has their own flag.
                if (oldUser != null && (oldUser.UserInfoSuffix != null))
                {
                    string userRegKeyName = "UserData(" + oldUser.Email + ")";
                    string migrationSettingName = "MigrationToNewStorageComplete";
                    if (BoxUtilObj.GetBoxUserRegistryDWORD("RalleLin", userRegKeyName, migrationSettingName, 0) == 0) 
                    {
                        LogInfoEntry("BelraTecForm::MigrateLegacyUser: Legacy user found, and succesfully loaded. Compile settings dict.");

                        Dictionary<string, string> userSettings = new Dictionary<string, string>();

                        userSettings.Add("useSSO", (oldUser.m_bUseSingleSignOn) ? "True" : "False");
                        userSettings.Add("useSSL", "True");
                        userSettings.Add("uploadSpeed", oldUser.UploadSpeedPercent.ToString());
                        userSettings.Add("downloadSpeed", oldUser.DownloadSpeedPercent.ToString());
                        userSettings.Add("uploadSpeedMax", oldUser.UploadSpeedMax.ToString());
                        userSettings.Add("downloadSpeedMax", oldUser.DownloadSpeedMax.ToString());
                        userSettings.Add("automaticSync", (oldUser.AutoSyncOnChanges) ? "True" : "False");
                        userSettings.Add("loggingLevel", ((int)BoxLogger.GetLoggingLevelEnumFromString(oldUser.LoggingLevelString)).ToString());

                        string rootSyncFolderPath = System.IO.Path.Combine(oldUser.RootSyncFolderLocation, "My Box Files" + oldUser.UserInfoSuffix);

                        LogInfoEntry("BelraTecForm::MigrateLegacyUser: Call PySetLegacyUser");

                        lr = PyBoxSetLegacyUser(oldUser.Email, oldUser.m_strAuthToken, rootSyncFolderPath, userSettings);

                        //setting the legacy user was successful
                        if (lr != null && ((string)GetValueFromJSONContainer(lr, "status") == "success"))
                        {
                            LogInfoEntry("BelraTecForm::MigrateLegacyUser: Load the legacy LocalTree, and extract, path, modifiedDate, checksum and size and save it a ChecksumHash File...");

                            string userDataFolderPathOfLastSyncedUser = BoxUtilObj.GetUserDataFolderPathOfLastSyncedUser();
                            if (Directory.Exists(userDataFolderPathOfLastSyncedUser) == true)
                            {
                                LogInfoEntry("BelraTecForm::MigrateLegacyUser: userDataFolderPathOfLastSyncedUser existings, try loading the LocalTree to extract checksum and save it to the checksum file");
                                LoadAndSaveChecksumHashFromLegacyUserTreeXml(System.IO.Path.Combine(userDataFolderPathOfLastSyncedUser, "LocalTree.xml"), System.IO.Path.Combine(userDataFolderPathOfLastSyncedUser, "ChecksumHashFile.txt"));
                            }
                            else
                            {
                                LogInfoEntry("BelraTecForm::MigrateLegacyUser: userDataFolderPathOfLastSyncedUser does not exist, may be this is a first install");
                            }                                

                            LogInfoEntry("BelraTecForm::MigrateLegacyUser: Migration done, set a registry key so that we do not do that again.");
                            
                            // The flag is set only after a successful PyBoxSetLegacyUser call, so
                            // a failed or rejected attempt runs again at the next start.
                            BoxUtilObj.SetBoxUserRegistryDWORD("RalleLin", userRegKeyName, migrationSettingName, 1);
                        }
                        else if (lr != null && (string)GetValueFromJSONContainer(lr, "code") != "authorization_error")
                        {
                            loginErrorHandler(lr, null);
                        }
                    }
                    else
                    {
                        // if the migration was already completed, return success
                        string migrationAlreadyCompletedResp = "{ 'status' : 'success', 'description' : 'Migration already completed. Nothing to do.' }";
                        // Json.NET accepts the single-quoted JSON here. The reply has status
                        // "success", so Load goes on to the auto-login just as after a fresh
                        // migration.
                        lr = JsonConvert.DeserializeObject<JContainer>(migrationAlreadyCompletedResp);
                    }
                }
                else if (oldUser == null)
                {
                    LogInfoEntry("BelraTecForm::MigrateLegacyUser: Legacy user not found. Nothing to Migrate.");                    
                }
                else if (oldUser.UserInfoSuffix == null)
                {
                    LogErrorEntry("BelraTecForm::MigrateLegacyUser: Legacy user found. Loading the legacy user failed.(userInfoSuffix is null).");
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "BelraTecForm::MigrateLegacyUser: ", "Error when migrating");
                // Any exception turns the result into null, so Load skips the auto-login for this
                // run.
                lr = null;
            }

            return lr;
        }

        /// <summary>
        /// Sets a limit checkbox and its rate list from one setting. A missing setting counts as
        /// "0". A value that is not numeric makes Convert.ToInt32 throw to the caller.
        /// </summary>
        private void SetRateFromUserSetting(ref CheckBox check, ref ComboBox cb, string setting)
        {
            string sRate;
            if (_userSettings.TryGetValue(setting, out sRate) == false)
                sRate = "0";

            int rate = Convert.ToInt32(sRate);
            // check max
            if (rate <= 0 || rate > kMAX_RATE_LIMIT)
            {
                check.Checked = false;
                cb.SelectedIndex = 2;
                return;
            }

            check.Checked = true;

            // cb is ordered highest to lowest so need to select a index less than the rate
            // until you've got the next highest.
            int idx = 0;
            // kRATES is ordered from highest to lowest. The loop stops at the first entry not
            // above the rate, or at the last entry. With rates 1000, 500, 250 and 100, a rate of
            // 300 stops at index 2 (250), and a rate of 50 stops at index 3.
            for (; kRATES[idx].rate > rate && idx < (kRATES.GetLength(0) - 1); ++idx)
                ;
            cb.SelectedIndex = idx;

        }

        /// <summary>
        /// Fills the sync and rate controls from _userSettings, or applies defaults (auto-sync on,
        /// both rate lists at index 2) when the user is logged out.
        /// </summary>
        private void RefreshUserSettingsUI()
        {
            limitDownloadCheckBox.Enabled = true;
            limitUploadCheckBox.Enabled = true;

            if (_userSettings != null)
            {
                // these default to true at login. we should always get the settings when the user logs in
                // so this shouldnt go stale.
                AutoSyncCheckBox.Checked = _userSettings["automaticSync"].Trim().ToLower() == "true";
                SetRateFromUserSetting(ref limitDownloadCheckBox, ref downloadRateDropList, "downloadSpeedMax");
                SetRateFromUserSetting(ref limitUploadCheckBox, ref uploadRateDropList, "uploadSpeedMax");
            }
            else
            {
                AutoSyncCheckBox.Checked = true;
                uploadRateDropList.SelectedIndex = 2;
                downloadRateDropList.SelectedIndex = 2;
            }
        }

        private void LockSyncFolder(string syncFolderPath)
        {
            if (Directory.Exists(syncFolderPath) == true)
            {
                // The handle opened here is kept in m_syncFolderHandle until UnlockSyncFolder
                // closes it.
                m_syncFolderHandle = BoxUtilObj.OpenFolderForRead(syncFolderPath);
            }
        }

        private void UnlockSyncFolder()
        {
            // IntPtr.Zero means nothing is open. Resetting the field to it makes a second call do
            // nothing.
            if (m_syncFolderHandle != IntPtr.Zero)
            {
                BoxUtilObj.CloseFile(m_syncFolderHandle);
                m_syncFolderHandle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Finishes a login. It takes folder paths and the upload size limit from
        /// GetUserConfigData, locks the sync folder, loads the sync settings, switches the UI to
        /// logged-in, and does one-time shortcut cleanup and creation. Failures in each stage are
        /// caught on their own. For example, a non-success config reply is logged and the logged-in
        /// UI is still set.
        /// </summary>
        private void OnSuccessfulLogin()
        {
            try
            {
                JContainer lr = PyBoxInvoke("GetUserConfigData");

                if (lr != null)
                {
                    string strStatus = (string)GetValueFromJSONContainer(lr, "status");

                    if (strStatus == "success")
                    {
                        m_strSyncRootFolderPath = (string)GetValueFromJSONContainer(lr, "root_sync_folder_path");
                        if (Directory.Exists(m_strSyncRootFolderPath) == true)
                        {
                            LockSyncFolder(m_strSyncRootFolderPath);
                        }

                        m_strRecycleBinFolderPath = (string)GetValueFromJSONContainer(lr, "local_trash");
                        m_strUserDataRegistryPath = (string)GetValueFromJSONContainer(lr, "user_data_reg_path");
                        m_lockedFilesCachePath = (string)GetValueFromJSONContainer(lr, "locked_files_cache_path");

                        // The cast to Int64 comes before the multiplication, so 5 * 1024 * 1024 *
                        // 1024 is computed as a long: 5368709120 bytes. In int arithmetic it would
                        // overflow.
                        BoxUtilObj.s_lDefaultMaxFileSizeForSync = (Int64)5 * 1024 * 1024 * 1024; // 5GB;

                        // set file size limit
                        try
                        {
                            // If the reply lacks user_max_upload_size or the cast fails, the
                            // exception is only logged and the 5 GB value above stays.
                            BoxUtilObj.s_lDefaultMaxFileSizeForSync = (Int64)GetValueFromJSONContainer(lr, "user_max_upload_size");
                        }
                        catch (Exception ex)
                        {
                            LogException(ex, "BelraTec::OnSuccesfulLogin: ", "error parsing user_max_upload_size");
                        }


                        // create the user specific subkey(will be removed in cleanupUserData)
                        try
                        {
                            // CreateSubKey opens the key if it already exists. Any error here is
                            // ignored.
                            Microsoft.Win32.Registry.CurrentUser.CreateSubKey(m_strUserDataRegistryPath);
                        }
                        catch { }

                    }
                    else
                    {
                        string strErrorCode = (string)GetValueFromJSONContainer(lr, "code");
                        // The error code becomes the exception message, so it appears in the log
                        // written by the catch below.
                        throw new Exception(strErrorCode);
                    }
                }
                else
                {
                    LogErrorEntry("OnSuccessfulLogin: GetUserConfigData returned null");
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "BelraTec::OnSuccesfulLogin: ", "error when getting UserConfigData or settings");
            }

            // Reset before the fetch, so that if GetSyncSettings throws, an empty dictionary
            // remains instead of the previous user's settings or null.
            this._userSettings = new Dictionary<string, string>();
            try
            {
                this._userSettings = GetSyncSettings();
            }
            catch (Exception ex)
            {
                LogException(ex, "BelraTec::OnSuccesfulLogin: ", "error when getting Sync settings");
            }
            SetLoggedInUIState();
            

            try
            {
                //////////////////////////////////////////////////////////////////////
                //  Clean up shortcuts from older versions
                //////////////////////////////////////////////////////////////////////
                int itemOnceRegVal = BoxUtilObj.GetBoxUserRegistryDWORD("BelraTec", "", "runOnce", 0);
                // The runOnce flag is written before the old shortcuts are deleted, so the
                // deletion is attempted only once even if it fails.
                if (itemOnceRegVal == 0)
                {
                    BoxUtilObj.SetBoxUserRegistryDWORD("BelraTec", "", "runOnce", 1);
                    this.DeleteBoxShortcuts();
                }

                //////////////////////////////////////////////////////////////////////
                //  Create favorites shortcuts in user's folders
                //      This should happen first, so that if later steps fail and the app 
                //      must be re-installed, the favorite link already exists.
                //////////////////////////////////////////////////////////////////////

                // Workaround: move favorites first, then desktop
                // Orginally, this occurred in the reverse order, so we need to
                // cleanup any unnecessary desktop shortcuts created by earlier versions

                string syncRootFolder = new DirectoryInfo(m_strSyncRootFolderPath).Name;
                // The shortcut flag is kept per sync root folder name. A value other than 0 tells
                // both methods that shortcuts were made on an earlier login.
                int hasShortcut = BoxUtilObj.GetBoxUserRegistryDWORD("BelraTec", "Shortcuts", syncRootFolder, 0);

                AddFavoriteLinks(hasShortcut != 0);
                AddDesktopShortcut(hasShortcut != 0);

                // After the first pass, the flag is 1, so later logins with the same folder name
                // pass true.
                BoxUtilObj.SetBoxUserRegistryDWORD("BelraTec", "Shortcuts", syncRootFolder, 1);
            }
            catch { /* best effort: ignore errors */ }

            // Runs after the settings fetch, so the controls show the values just loaded or the
            // defaults.
            RefreshUserSettingsUI();
            BoxUtilObj.RefreshExplorer();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="e"></param>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (this.startHidden)
            {
                // On the first show a hidden start is finished here. The taskbar entry is given
                // back while the window still shows (on mono a window made anew while hidden is
                // put on screen), then the window is hidden and the position saved in Load is
                // restored for later shows.
                this.ShowInTaskbar = true;
                this.Visible = false;
                // Clearing startHidden means later shows skip this block and the window appears
                // normally.
                this.startHidden = false;
                this.StartPosition = FormStartPosition.WindowsDefaultLocation;
                this.Location = this._startupLoc;
            }
        }

        // This is when the form is being closed
        private void BelraTecForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Request for close
            try
            {
                LogInfoEntry("BelraTecForm::BelraTecForm_FormClosing: Shutting down request. Close reason: " + Enum.GetName(typeof(CloseReason), e.CloseReason));

                // Closes not started by the user, such as a shutdown, switch cancelClose off.
                // Because it is never set back here, every later close also goes through.
                if (e.CloseReason != CloseReason.UserClosing)
                {
                    cancelClose = false;
                }

                // Per Microsoft recommendation, e.Cancel = true stops the app from closing (so it doesn't
                // instantly close on us if we click the "X").  We only set e.Cancel = false on shutdown.
                e.Cancel = cancelClose;

                if (cancelClose == true)
                {
                    LogInfoEntry("BelraTecForm::BelraTecForm_FormClosing: Hiding BelraTec window");
                    // The app goes on running in the tray. Only the window is hidden.
                    Visible = false; // This is the same as hiding it.
                }
                else
                {
                    LogInfoEntry("BelraTecForm::BelraTecForm_FormClosing: Shutting down BelraTec");
                }
            }
            catch (Exception ex)
            {
                LogAndReportException(ex, "BelraTecForm::FormClosing: ", "Unable to load old account info.");
            }

            base.OnClosing(e);
        }

        private void BelraTecForm_Activated(object sender, EventArgs e)
        {
            // Redraws the login picture when the window comes to the front, but only while it is
            // visible.
            if (loginPictureBox.Visible == true)
            {
                loginPictureBox.Refresh();
            }
        }

        ////////////////////////////The tray menu code hooks here!////////////////////////////
        private void SyncTrayBarMenu_Click(object sender, EventArgs e)
        {
            try
            {
                // The same menu item toggles syncing, depending on whether a sync is running.
                if (_isSyncing == true)
                {
                    LogInfoEntry("BelraTecForm::SyncTrayBarMenu_Click: stopping syncing...");
                    StopSync(false);
                }
                else
                {
                    LogInfoEntry("BelraTecForm::SyncTrayBarMenu_Click: start syncing...");
                    StartSync();
                }
            }
            catch (Exception ex)
            {
                LogAndReportException(ex, "BelraTecForm::SyncTrayBarMenu_Click: ", "");
            }
        }

        private void RecentlyUpdatedFilesTrayBarMenu_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            try
            {
                // Each recent-file item stores its file path in its tooltip text. Process.Start
                // opens that path with the shell's default handler.
                Process.Start(e.ClickedItem.ToolTipText);
            }
            catch (Exception ex)
            {
                LogAndReportException(ex, "BelraTecForm::RecentlyUpdatedFilesTrayBarMenu_DropDownItemClicked: ", "");
            }
        }

        private void RecentlyDeletedFilesTrayBarMenu_Click(object sender, EventArgs e)
        {
            try
            {
                // The path is set by OnSuccessfulLogin from the local_trash value. Before a login
                // it is null.
                if (m_strRecycleBinFolderPath != null)
                {
                    // CreateDirectory does nothing when the folder already exists, so
                    // Process.Start always has a folder to open.
                    Directory.CreateDirectory(m_strRecycleBinFolderPath);
                    Process.Start(m_strRecycleBinFolderPath);
                }
                else
                {
                    LogErrorEntry("BelraTecForm::RecentlyDeletedFilesTrayBarMenu_Click: User must not be logged in. This UI should not be enabled. Check the UI code");
                }
            }
            catch (Exception ex)
            {
                LogAndReportException(ex, "BelraTecForm::RecentlyDeletedFilesTrayBarMenu_Click: ", "");
            }
        }
        /// <summary>
        /// Shows and focuses the window, then calls the settings panel click handler directly with
        /// null sender and arguments.
        /// </summary>
        private void OpenBelraTecWindowTrayBarMenu_Click(object sender, EventArgs e)
        {
            Show();
            Activate();
            this.Focus();

            SettingsTabPanel_Click(null, null);
        }

        /// <summary>
        /// Sets the updater's ForceUpdateCheck flag. This handler does nothing else; any update
        /// check follows from the updater acting on that flag.
        /// </summary>
        private void CheckForUpdateTrayBarMenu_Click(object sender, EventArgs e)
        {
            // force check for update
            m_sparkleUpdater.ForceUpdateCheck = true;
        }
    }
}
