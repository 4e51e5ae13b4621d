/*
 * Drives BelraTecForm through MainUITests.WithForm by setting its controls and calling its private
 * handlers through reflection, then checks private fields, labels, registry values and files.
 * Fresh clears engine state, the last user and folders before each test, and Dispose removes the
 * session files afterwards, so the next form starts logged out. Answering keeps a WinForms timer
 * ticking on the UI thread while an action runs, closing each new modal window and collecting its
 * text. Pump runs DoEvents until a condition holds, which lets updates posted to the form arrive
 * and lets that timer fire. SetEngineSetting changes os.environ in the embedded Python between
 * steps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BelraTec.GalsaZo;
using BelraTec.MainUI;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Python.Runtime;
using Xunit;
using static BelraTec.Tests.MainUITests;

namespace BelraTec.Tests
{
    /// <summary>
    /// RalleLin's account and sync jobs through BelraTecForm's own handlers, the engine stand-in
    /// answering: log in, auto-login and -hidden, single sign-on, log out, sync and its status,
    /// settings, force uploads and the local trash cleanup. Message boxes are answered by Answering.
    /// </summary>
    public class LoginTests : IDisposable
    {
        /// <summary>
        /// Default for LogIn; the wrong-password test prefixes it with "not".
        /// </summary>
        private const string Password = "secret";

        private static readonly string s_appFolder = Path.Combine(BoxUtilObj.GetAppDataFolderPath(), "BelraTec");
        /// <summary>
        /// The sync folder each login here is expected to create and report in
        /// m_strSyncRootFolderPath.
        /// </summary>
        private static readonly string s_syncFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "My Box Files");

        /// <summary>Starts with no engine state, no last user and no sync folder.</summary>
        private static void Fresh(string email)
        {
            File.Delete(Path.Combine(s_appFolder, "SyncEngine.json"));
            File.Delete(Path.Combine(s_appFolder, "UserInfo.xml"));
            // Directory.Delete would throw for a missing folder, as on a first run, hence the
            // Exists check.
            foreach (string folder in new string[] { Path.Combine(s_appFolder, email), s_syncFolder })
            {
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }

        /// <summary>Leaves no stored session: the other classes' forms start logged out.</summary>
        public void Dispose()
        {
            // xUnit creates a new instance of this class per test and calls Dispose after each
            // one.
            File.Delete(Path.Combine(s_appFolder, "SyncEngine.json"));
            File.Delete(Path.Combine(s_appFolder, "UserInfo.xml"));
        }

        private static string Msg(string name)
        {
            // Reads a non-public static property of the internal MessageStr type, so assertions
            // compare against the app's own text; a misspelt name makes GetProperty return null
            // and the call throw.
            return (string)typeof(BelraTecForm).Assembly.GetType("BelraTec.MainUI.MessageStr")
                .GetProperty(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        private static T Get<T>(object obj, string name)
        {
            // The cast throws when the member holds another type.
            return (T)MainUITests.Get(obj, name);
        }

        /// <summary>Runs action while answer takes each modal window it opens; returns the message box texts.</summary>
        private static List<string> Answering(Action<Form> answer, Action action)
        {
            // Timer ticks come through the UI thread's message queue, so they only run while
            // action pumps messages, as inside ShowDialog or Pump; the HashSet keeps a window
            // still open on a later tick from being answered twice.
            List<string> texts = new List<string>();
            HashSet<Form> answered = new HashSet<Form>();
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer())
            {
                timer.Interval = 200;
                timer.Tick += delegate
                {
                    // ToList takes a snapshot, because answer can close windows and change
                    // OpenForms during the loop.
                    foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f.Modal && !answered.Contains(f)).ToList())
                    {
                        answered.Add(open);
                        // Windows carrying a private msgbox_text field report that text; any other
                        // modal window reports its title.
                        FieldInfo text = open.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        texts.Add(text != null ? (string)text.GetValue(open) : open.Text);
                        answer(open);
                    }
                };
                timer.Start();
                // The timer is disposed, and so stopped, when action returns, so windows opened
                // afterwards are not answered.
                action();
            }
            return texts;
        }

        private static List<string> Answering(DialogResult result, Action action)
        {
            // Setting DialogResult on a modal form closes it and makes ShowDialog return that
            // value.
            return Answering(window => window.DialogResult = result, action);
        }

        /// <summary>Keeps the UI thread serving posted status updates until condition holds (30 s at most).</summary>
        private static bool Pump(Func<bool> condition)
        {
            for (int i = 0; i < 300 && !condition(); i++)
            {
                // DoEvents serves queued messages, including Invoke calls and the Answering timer;
                // the 100 ms sleep per round is what makes 300 rounds about 30 s.
                Application.DoEvents();
                Thread.Sleep(100);
            }
            return condition();
        }

        private static void LogIn(BelraTecForm form, string email, string password = Password)
        {
            Get<TextBox>(form, "EmailTextBox").Text = email;
            Get<TextBox>(form, "PasswordTextBox").Text = password;
            // The same handler logs in or out depending on the form's state, which is why tests
            // call it again to log out.
            Call(form, "SubmitAndLogoutButton_Click", null, EventArgs.Empty);
        }

        private static bool Synced(BelraTecForm form)
        {
            // Uses the last-synced label as the sign that a sync has finished; Pump gives up after
            // about 30 s.
            return Pump(() => Get<Label>(form, "LastSyncedTimeLabel").Text.StartsWith("(last changed"));
        }

        /// <summary>Sets one of the engine stand-in's environment settings inside the embedded Python.</summary>
        private static void SetEngineSetting(string name, string value)
        {
            // Python.NET needs the GIL held for any Python call; Python code that reads os.environ
            // afterwards sees the new value.
            using (Py.GIL())
            using (PyObject os = Py.Import("os"))
            using (PyObject environ = os.GetAttr("environ"))
            {
                environ.SetItem(name, new PyString(value));
            }
        }

        [Fact]
        public void AnEmptyFieldIsRefusedWithTheCodesMessage()
        {
            Fresh("empty@example.com");
            WithForm(form =>
            {
                List<string> shown = Answering(DialogResult.OK, () => LogIn(form, "empty@example.com", ""));
                // With single sign-on checked no password is needed, so the empty email alone
                // brings the second message.
                Get<CheckBox>(form, "UseSingleSignOnCheckBox").Checked = true;
                shown.AddRange(Answering(DialogResult.OK, () => LogIn(form, "", "")));
                Assert.Equal(new string[] { Msg("SYNC_REQUIRE_EMAIL_ADDRESS_AND_PWD"), Msg("SYNC_REQUIRE_EMAIL_ADDRESS") }, shown);
                Assert.False(Get<bool>(form, "loggedin"));
                // No user-info file means neither refused attempt stored a last user.
                Assert.False(File.Exists(Path.Combine(s_appFolder, "UserInfo.xml")));
            });
        }

        [Fact]
        public void LogInShowsTheAccountWithItsFolderAndSettingsAndWritesShortcuts()
        {
            Fresh("login@example.com");
            // Both shortcut locations are created so they exist before the login writes into them.
            string[] shortcutFolders = { Environment.GetFolderPath(Environment.SpecialFolder.Desktop), Path.Combine(Environment.GetEnvironmentVariable("HOME"), "Links") };
            foreach (string folder in shortcutFolders)
                Directory.CreateDirectory(folder);
            BoxUtilObj.SetBoxUserRegistryDWORD("BelraTec", "Shortcuts", "My Box Files", 0);
            WithForm(form =>
            {
                LogIn(form, "login@example.com");
                Assert.True(Get<bool>(form, "loggedin"));
                Assert.Equal("login@example.com", Get<TextBox>(form, "EmailTextBox").Text);
                Assert.Equal(Msg("SYNC_LOGOUT"), Get<Button>(form, "SubmitAndLogoutButton").Text);
                Assert.NotNull(Get<object>(form, "_fileLockManager"));
                // _userSettings holds strings, so automatic sync reads as "True".
                Assert.Equal("True", Get<Dictionary<string, string>>(form, "_userSettings")["automaticSync"]);
                Assert.Equal(s_syncFolder, Get<string>(form, "m_strSyncRootFolderPath"));
                Assert.True(Directory.Exists(s_syncFolder));
                Assert.Equal(s_syncFolder, BoxUtilObj.GetSyncFolderPathOfLastLoggedInUser());
                foreach (string folder in shortcutFolders)
                {
                    using (ShellShortcut shortcut = new ShellShortcut(Path.Combine(folder, "My Box Files.lnk")))
                        Assert.Equal(s_syncFolder, shortcut.Path);
                }
                Assert.False(File.Exists("My Box Files.lnk"));
            });
        }

        [Fact]
        public void AWrongPasswordShowsTheEnginesFailureReply()
        {
            Fresh("wrong@example.com");
            WithForm(form =>
            {
                LogIn(form, "wrong@example.com");
                // Logs out again so PyBoxLogin can be called directly for the reply that the
                // failed login below will get.
                Call(form, "SubmitAndLogoutButton_Click", null, EventArgs.Empty);
                JContainer reply = (JContainer)Call(form, "PyBoxLogin", "wrong@example.com", "not" + Password, "");
                Assert.Equal("invalid_login", (string)reply["code"]);

                List<string> shown = Answering(DialogResult.OK, () => LogIn(form, "wrong@example.com", "not" + Password));
                // The message box shows exactly the engine's description, and the password box is
                // cleared for another try.
                Assert.Equal(new string[] { (string)reply["description"] }, shown);
                Assert.False(Get<bool>(form, "loggedin"));
                Assert.Equal("", Get<TextBox>(form, "PasswordTextBox").Text);
                Assert.True(Get<TextBox>(form, "EmailTextBox").Enabled);
            });
        }

        /// <summary>Does what a second start does: asks the running one over IPC to show its window.</summary>
        private static void ShowOverIpc(BelraTecForm form)
        {
            // IPCBelraTecForm is a non-public static, pointed at this test's form before
            // ShowBelraTec is called; DoEvents then lets the queued messages run.
            typeof(BelraTecForm).GetProperty("IPCBelraTecForm", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, form);
            new ServerMethods().ShowBelraTec();
            Application.DoEvents();
        }

        [Fact]
        public void AHiddenStartShowsOnRequestAndTheNextStartLogsTheLastUserIn()
        {
            // The first form logs in while hidden; the second, also started with -hidden, must
            // come up logged in from the stored session and stay invisible until asked.
            Fresh("auto@example.com");
            WithForm(form =>
            {
                Assert.False(form.Visible);
                ShowOverIpc(form);
                Assert.True(form.Visible);
                LogIn(form, "auto@example.com");
            }, "-hidden");
            WithForm(form =>
            {
                Assert.True(Get<bool>(form, "loggedin"));
                Assert.Equal("auto@example.com", Get<TextBox>(form, "EmailTextBox").Text);
                Assert.False(form.Visible);
                // Shown without starting up (logging in) again.
                object lockManager = Get<object>(form, "_fileLockManager");
                ShowOverIpc(form);
                Assert.True(form.Visible);
                // Assert.Same compares references, so a lock manager rebuilt by a fresh login
                // would fail here.
                Assert.Same(lockManager, Get<object>(form, "_fileLockManager"));
            }, "-hidden");
        }

        [Fact]
        public void SingleSignOnHandsTheRedirectsTicketToLogin()
        {
            Fresh("ann@sso.example");
            WithForm(form =>
            {
                // Sends addresses at sso.example through the sign-on window.
                SetEngineSetting("BELRATEC_SSO_DOMAINS", "sso.example");
                try
                {
                    // The sign-on page (not rendered on mono) ends by sending the browser to one of the two redirects.
                    Func<string, string, Action<Form>> redirect = (field, query) => window =>
                    {
                        if (window is RalleLinSingleSignOnForm)
                            Call(window, "BrowserControl_Navigating", null, new WebBrowserNavigatingEventArgs(new Uri(Get<string>(window, field) + query), ""));
                        else
                            window.DialogResult = DialogResult.OK;
                    };
                    Get<CheckBox>(form, "UseSingleSignOnCheckBox").Checked = true;
                    Answering(redirect("m_strLoggedInRedirectUrl", "?ticket=T-1"), () => LogIn(form, "ann@sso.example", ""));
                    Assert.True(Get<bool>(form, "loggedin"));

                    Call(form, "SubmitAndLogoutButton_Click", null, EventArgs.Empty);
                    // The error redirect ends in a message, the last one shown, and turns single
                    // sign-on off again.
                    List<string> shown = Answering(redirect("m_strErrorRedirectUrl", "?error=not_sso_user"), () => LogIn(form, "ann@sso.example", ""));
                    Assert.Equal(Msg("SYNC_SSO_IS_NOT_ENABLED_ON"), shown.Last());
                    Assert.False(Get<bool>(form, "loggedin"));
                    Assert.False(Get<CheckBox>(form, "UseSingleSignOnCheckBox").Checked);
                }
                finally
                {
                    // Cleared in finally so a failed assertion does not leave single sign-on on
                    // for later tests in the same process.
                    SetEngineSetting("BELRATEC_SSO_DOMAINS", "");
                }
            });
        }

        [Fact]
        public void LogOutEndsTheSessionAndShowsTheLoggedOutWindow()
        {
            Fresh("logout@example.com");
            WithForm(form =>
            {
                LogIn(form, "logout@example.com");
                Call(form, "SubmitAndLogoutButton_Click", null, EventArgs.Empty);
                Assert.False(Get<bool>(form, "loggedin"));
                Assert.Null(Get<object>(form, "_fileLockManager"));
                Assert.Equal(Msg("SYNC_SUBMIT"), Get<Button>(form, "SubmitAndLogoutButton").Text);
                Assert.True(Get<TextBox>(form, "EmailTextBox").Enabled);
                Assert.False(Get<ToolStripMenuItem>(form, "SyncTrayBarMenu").Enabled);
                // Empty credentials get need_login from the engine, so logging out also ended the
                // engine's session.
                Assert.Equal("need_login", (string)((JContainer)Call(form, "PyBoxLogin", "", "", ""))["code"]);
            });
        }

        [Fact]
        public void SyncStatusReachesTheWindowAndSyncPausesAndResumes()
        {
            Fresh("status@example.com");
            // The file exists before login so the first sync has something to upload and list as
            // recently updated.
            string file = Path.Combine(s_syncFolder, "Docs", "a.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "a");
            WithForm(form =>
            {
                LogIn(form, "status@example.com");
                Assert.True(Synced(form));
                string registryPath = Get<string>(form, "m_strUserDataRegistryPath");
                Assert.Equal(Get<Label>(form, "LastSyncedTimeLabel").Text, BoxUtilObj.GetRegistrySubKeyValueString(Registry.CurrentUser, registryPath, "LastSyncedTime", ""));
                Assert.Equal(Get<Label>(form, "SyncPanel_Online_SpaceUsed").Text, BoxUtilObj.GetRegistrySubKeyValueString(Registry.CurrentUser, registryPath, "StorageQuota", ""));
                Assert.EndsWith("used", Get<Label>(form, "SyncPanel_Online_SpaceUsed").Text);
                Assert.Equal("100.00%", Get<Label>(form, "SyncProgressPercentLabel").Text);
                Assert.Equal(file, Get<ToolStripMenuItem>(form, "RecentlyUpdatedFilesTrayBarMenu").DropDownItems[0].ToolTipText);
                Button button = Get<Button>(form, "SyncPauseResumeButton");
                Assert.Equal(Msg("SYNC_STOP_SYNC"), button.Text);

                Call(form, "SyncPauseResumeButton_Click", null, EventArgs.Empty);
                // Pump waits because the button text may change only after queued updates are
                // served.
                Assert.True(Pump(() => button.Text == Msg("SYNC_START_SYNC")));
                Assert.False(Get<bool>(form, "_isSyncing"));

                // Resumed from the tray, the sync meets a file over the account's upload limit.
                string big = Path.Combine(s_syncFolder, "Docs", "big.bin");
                try
                {
                    using (FileStream stream = File.Create(big))
                        stream.SetLength(6L * 1024 * 1024 * 1024);
                    Call(form, "SyncTrayBarMenu_Click", null, EventArgs.Empty);
                    Assert.True(Pump(() => Get<Label>(form, "SyncPanel_SyncAction_SyncItem").Text.StartsWith("Last sync had 1 upload errors.")));
                    Assert.Equal(Msg("SYNC_STOP_SYNC"), button.Text);
                }
                finally
                {
                    // Removed in finally so the oversized file cannot stay in the sync folder for
                    // later syncs or tests.
                    File.Delete(big);
                }

                // Offline, the reason shows and the button offers to start; back online, to pause.
                Label percent = Get<Label>(form, "SyncProgressPercentLabel");
                ToolStripStatusLabel statusBar = Get<ToolStripStatusLabel>(form, "currentActionToolStripStatusLabel");
                SetEngineSetting("BELRATEC_OFFLINE", "1");
                try
                {
                    // The first click pauses the running sync; the second tries to resume while
                    // offline, so the percent label takes the status-bar text and the button keeps
                    // offering to start.
                    Call(form, "SyncPauseResumeButton_Click", null, EventArgs.Empty);
                    Assert.True(Pump(() => button.Text == Msg("SYNC_START_SYNC")));
                    Call(form, "SyncPauseResumeButton_Click", null, EventArgs.Empty);
                    Assert.True(Pump(() => percent.Text == statusBar.Text && button.Text == Msg("SYNC_START_SYNC")));
                }
                finally
                {
                    SetEngineSetting("BELRATEC_OFFLINE", "");
                }
                // No click follows: once the offline setting is cleared, the button must return to
                // offering a pause by itself.
                Assert.True(Pump(() => button.Text == Msg("SYNC_STOP_SYNC")));
            });
        }

        [Fact]
        public void ASessionEndedByTheServerLogsTheWindowOut()
        {
            Fresh("ended@example.com");
            WithForm(form =>
            {
                LogIn(form, "ended@example.com");
                Assert.True(Synced(form));
                // Pauses first and waits until the button is usable again, so the resume below
                // starts from an idle form.
                Call(form, "SyncPauseResumeButton_Click", null, EventArgs.Empty);
                Assert.True(Pump(() => !Get<bool>(form, "_isSyncing") && Get<Button>(form, "SyncPauseResumeButton").Enabled));

                string stateFile = Path.Combine(s_appFolder, "SyncEngine.json");
                JObject state = JObject.Parse(File.ReadAllText(stateFile));
                // Blanking "current" in the saved engine state is what ends the session here; the
                // resume below then meets it.
                state["current"] = "";
                File.WriteAllText(stateFile, state.ToString());
                Call(form, "SyncPauseResumeButton_Click", null, EventArgs.Empty);
                List<string> shown = Answering(DialogResult.OK, () => Pump(() => !Get<bool>(form, "loggedin")));
                Assert.Single(shown);
                Assert.Equal(Msg("SYNC_SUBMIT"), Get<Button>(form, "SubmitAndLogoutButton").Text);
                Assert.Null(Get<object>(form, "_fileLockManager"));
            });
        }

        [Fact]
        public void LimitsAutoSyncAndLoggingLevelComeBackAtTheNextLogin()
        {
            Fresh("settings@example.com");
            WithForm(form =>
            {
                LogIn(form, "settings@example.com");
                Get<CheckBox>(form, "limitUploadCheckBox").Checked = true;
                Get<ComboBox>(form, "uploadRateDropList").SelectedIndex = 0;
                Get<CheckBox>(form, "limitDownloadCheckBox").Checked = true;
                Get<ComboBox>(form, "downloadRateDropList").SelectedIndex = 4;
                Get<CheckBox>(form, "AutoSyncCheckBox").Checked = false;
                ToolStripComboBox level = Get<ToolStripComboBox>(form, "LoggingLevelComboBox");
                // Picks the item by its localized text rather than by position.
                level.SelectedIndex = level.Items.IndexOf(Msg("SYNC_LOGGING_DEBUG"));
            });
            BoxLogger logger = (BoxLogger)typeof(BelraTecForm).GetField("m_logger", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // m_logger is static and outlives the form, so it is reset to Info to prove the second
            // form restores Debug from the saved settings.
            logger.LoggingLevel = BoxLogger.LoggingLevels.Info;
            WithForm(form =>
            {
                Assert.True(Get<bool>(form, "loggedin"));
                Assert.True(Get<CheckBox>(form, "limitUploadCheckBox").Checked);
                Assert.Equal(0, Get<ComboBox>(form, "uploadRateDropList").SelectedIndex);
                Assert.True(Get<CheckBox>(form, "limitDownloadCheckBox").Checked);
                Assert.Equal(4, Get<ComboBox>(form, "downloadRateDropList").SelectedIndex);
                Assert.False(Get<CheckBox>(form, "AutoSyncCheckBox").Checked);
                // Auto-sync was turned off, so the automatic login must not start syncing.
                Assert.False(Get<bool>(form, "_isSyncing"));
                Assert.Equal(BoxLogger.LoggingLevels.Debug, logger.LoggingLevel);
            });
        }

        [Fact]
        public void ForceUploadsAsksThenUploadsEvenUnchangedFiles()
        {
            Fresh("force@example.com");
            string file = Path.Combine(s_syncFolder, "Docs", "f.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "f");
            WithForm(form =>
            {
                LogIn(form, "force@example.com");
                Assert.True(Synced(form));
                // The same content on the server: only a forced upload writes it again.
                string stored = Path.Combine(s_appFolder, "force@example.com", "ServerFiles", "Docs", "f.txt");
                // Dates the server copy to 2000, so its write time can only match the local file's
                // again after a real upload.
                File.SetLastWriteTime(stored, new DateTime(2000, 1, 1));

                List<string> shown = Answering(DialogResult.OK, () => Call(form, "forceUploadsToolStripMenuItem_Click", null, EventArgs.Empty));
                Assert.Equal(new string[] { Msg("SYNC_CLEAR_CACHE_WARNING") }, shown);
                // The forced upload shows when the server copy takes the local file's last-write
                // time.
                Assert.True(Pump(() => File.GetLastWriteTime(stored) == File.GetLastWriteTime(file)));
            });
        }

        [Fact]
        public void TrashCleanupDeletesFilesOlderThan30DaysAndEmptyFoldersOnly()
        {
            Fresh("trash@example.com");
            WithForm(form =>
            {
                LogIn(form, "trash@example.com");
                string trash = Get<string>(form, "m_strRecycleBinFolderPath");
                string old = Path.Combine(trash, "Old", "old.txt"), kept = Path.Combine(trash, "Kept", "kept.txt");
                Directory.CreateDirectory(Path.Combine(trash, "Empty"));
                foreach (string path in new string[] { old, kept })
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllText(path, path);
                }
                // On mono a file's creation time is the earlier of its last write and change times.
                File.SetLastWriteTime(old, DateTime.Now.AddDays(-31));
                File.SetLastWriteTime(kept, DateTime.Now.AddDays(-29));

                // Calls the timer's handler directly instead of waiting for the cleanup timer to
                // fire.
                Call(form, "_cleanupTimer_Tick", null, EventArgs.Empty);
                // Old goes once its only file is removed and Empty because it holds nothing, while
                // Kept stays with its newer file.
                Assert.True(Pump(() => !Directory.Exists(Path.Combine(trash, "Old")) && !Directory.Exists(Path.Combine(trash, "Empty"))));
                Assert.True(File.Exists(kept));
            });
        }
    }
}
