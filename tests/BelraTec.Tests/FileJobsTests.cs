using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BelraTec.GalsaZo;
using BelraTec.MainUI;
using BelraTec.ShellExtensions.OverlayIcon;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BelraTec.Tests
{
    /// <summary>
    /// The file jobs that Explorer's menu asks for over IPC (lock, lock info, unlock, share link, upload),
    /// through BelraTecForm's methods, logged in to the engine stand-in. Their dialogs open over the
    /// form; a timer on the UI thread answers each modal one with the test's answer.
    /// </summary>
    public class FileJobsTests
    {
        private const string Email = "files@example.com";

        /// <summary>Logs a fresh account in on a new form, runs body with a file in its sync folder, logs out.</summary>
        private static void LoggedIn(Action<BelraTecForm, string> body)
        {
            File.Delete(Path.Combine(BoxUtilObj.GetAppDataFolderPath(), "BelraTec", "SyncEngine.json"));
            File.Delete(Path.Combine(BoxUtilObj.GetAppDataFolderPath(), "BelraTec", "UserInfo.xml"));
            MainUITests.WithForm(form =>
            {
                MainUITests.Call(form, "doLogin", Email, "secret", "");
                try
                {
                    string file = Path.Combine(BoxUtilObj.GetSyncFolderPathOfLastLoggedInUser(), "Docs", "Plan.docx");
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.WriteAllText(file, "plan");
                    body(form, file);
                }
                finally
                {
                    MainUITests.Call(form, "SubmitAndLogoutButton_Click", null, EventArgs.Empty);
                }
            });
        }

        /// <summary>Runs job (a form method that works in the background) and pumps until done holds; answer gets each modal dialog.</summary>
        private static void Run(Action job, Action<Form> answer, Func<bool> done)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 200;
            timer.Tick += delegate
            {
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToList())
                    answer(dialog);
            };
            timer.Start();
            try
            {
                job();
                for (int i = 0; i < 300 && !done(); i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(50);
                }
                Assert.True(done());
            }
            finally
            {
                timer.Dispose();
            }
        }

        private static T Field<T>(Form form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private static bool OverlayShowsLocked(string file)
        {
            return ((IShellIconOverlayIdentifier)new BelraTecFileLocked()).IsMemberOf(file, 0) == 0;
        }

        [Fact]
        public void LockLockInfoAndUnlockMeetTheLockedOverlay()
        {
            LoggedIn((form, file) =>
            {
                // Lock, preventing downloads; a duration picked and then unchecked sets no expiration.
                Run(() => MainUITests.Call(form, "LockFile", file, IntPtr.Zero), dialog =>
                {
                    Field<CheckBox>(dialog, "preventDownloadCkb").Checked = true;
                    Field<CheckBox>(dialog, "expirationCkb").Checked = true;
                    Field<ComboBox>(dialog, "durationCmb").SelectedIndex = 3;
                    Field<CheckBox>(dialog, "expirationCkb").Checked = false;
                    Field<Button>(dialog, "continueBtn").PerformClick();
                }, () => OverlayShowsLocked(file));

                // Moving the sync folder lets go of the locks a while; the file this user locked stays free to edit after.
                FileLockUnlockManager manager = Field<FileLockUnlockManager>(form, "_fileLockManager");
                manager.BeginTempUnlock();
                manager.EndTempUnlock();
                Assert.False(BoxUtilObj.IsFileLockedStrict(file));

                // Lock info shows the lock's settings in the lock dialog; Continue there changes the lock to expire in one hour.
                bool[] shown = null;
                Run(() => MainUITests.Call(form, "GetLockInfo", file, IntPtr.Zero), dialog =>
                {
                    shown = new[] { dialog is LockFileForm, Field<CheckBox>(dialog, "preventDownloadCkb").Checked, Field<CheckBox>(dialog, "expirationCkb").Checked };
                    Field<CheckBox>(dialog, "expirationCkb").Checked = true;
                    Field<ComboBox>(dialog, "durationCmb").SelectedIndex = 3;
                    Field<Button>(dialog, "continueBtn").PerformClick();
                }, () => shown != null);
                Assert.Equal(new[] { true, true, false }, shown);
                string duration = null;
                Run(() => MainUITests.Call(form, "GetLockInfo", file, IntPtr.Zero), dialog =>
                {
                    duration = Field<CheckBox>(dialog, "expirationCkb").Checked ? Field<ComboBox>(dialog, "durationCmb").Text : "none";
                    Field<Button>(dialog, "cancelBtn").PerformClick();
                }, () => duration != null);
                Assert.Equal("1 hour", duration);

                Run(() => MainUITests.Call(form, "UnlockFile", file), dialog => { }, () => !OverlayShowsLocked(file));

                // Lock info of an unlocked file says so.
                string message = null;
                Run(() => MainUITests.Call(form, "GetLockInfo", file, IntPtr.Zero), dialog =>
                {
                    message = Field<string>(dialog, "msgbox_text");
                    dialog.DialogResult = DialogResult.OK;
                }, () => message != null);
                Assert.Equal(typeof(BelraTecForm).Assembly.GetType("BelraTec.MainUI.MessageStr")
                    .GetProperty("SYNC_FILE_IS_NO_LONGER_LOCKED", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null), message);

                // The engine's unlock of a file this run holds no record of clears the key the overlay reads.
                string key = Path.Combine(BoxUtilObj.GetUserDataRegistryPathOfLastLoggedInUser(), "LockedItems", BoxUtilObj.Base64EncodeFullPath(file));
                BoxUtilObj.SetBoxUserRegistryDWORD("BelraTec", key, "locked", 1);
                Assert.True(OverlayShowsLocked(file));
                MainUITests.Call(form, "OnPyUnlockFile", file);
                Assert.False(OverlayShowsLocked(file));

                // Another user's lock on a file that is open elsewhere is retried after 15 s, unless the file is unlocked by then.
                using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    MainUITests.Call(form, "OnPyLockFile", file, 1, BoxUtilObj.GetRelativePath(file), 2, 2);
                    MainUITests.Call(form, "OnPyUnlockFile", file);
                }
                for (int i = 0; i < 340; i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(50);
                }
                Assert.False(BoxUtilObj.IsFileLockedStrict(file));
            });
        }

        [Fact]
        public void ShareLinkReachesTheClipboardThroughShareLinkForm()
        {
            LoggedIn((form, file) =>
            {
                Clipboard.SetText("nothing yet");
                Form shareForm = null;
                Run(() => MainUITests.Call(form, "GetShareLink", file, IntPtr.Zero), dialog =>
                {
                    shareForm = dialog;
                    dialog.AcceptButton.PerformClick();
                }, () => Clipboard.GetText() != "nothing yet");
                Assert.IsType<ShareLinkForm>(shareForm);
                // The engine's link for the file, after the configured direct-link address.
                JObject state = JObject.Parse(File.ReadAllText(Path.Combine(BoxUtilObj.GetAppDataFolderPath(), "BelraTec", "SyncEngine.json")));
                Assert.Equal(AppProperties.Current.BoxDirectLinkURL + "/" + state["links"][Email + ":/Docs/Plan.docx"] + "/Plan.docx", Clipboard.GetText());
            });
        }

        [Fact]
        public void MenuRequestsAtTheSameTimeAllEnd()
        {
            LoggedIn((form, file) =>
            {
                // Explorer's menu (and the update check) reach the engine from several threads at once.
                Type methods = typeof(BelraTecForm).Assembly.GetType("BelraTec.MainUI.BoxPyMethods");
                object current = methods.GetProperty("Current").GetValue(null);
                Thread lockInfo = new Thread(() =>
                {
                    for (int i = 0; i < 20; i++)
                        methods.GetMethod("GetLockInfo").Invoke(current, new object[] { file, null, null, null, null, null, null });
                });
                Thread shareLink = new Thread(() =>
                {
                    for (int i = 0; i < 20; i++)
                        methods.GetMethod("GetShareLink").Invoke(current, new object[] { file, null, null });
                });
                lockInfo.IsBackground = shareLink.IsBackground = true;
                lockInfo.Start();
                shareLink.Start();
                Assert.True(lockInfo.Join(60000) && shareLink.Join(60000));
            });
        }

        [Fact]
        public void UploadPutsAFileFromOutsideOnTheServer()
        {
            LoggedIn((form, file) =>
            {
                string folder = Path.Combine(BoxUtilObj.GetAppDataFolderPath(), "BelraTec", Email, "ServerFiles", "Default Sync Folder");
                string outside = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
                File.WriteAllText(outside, "notes");
                // The upload keeps the id, the extension and then the folder
                Run(() => MainUITests.Call(form, "UploadFile", outside), dialog => { }, () => Field<string>(form, "lastFolderUploadedTo") != null);
                Assert.Equal("notes", File.ReadAllText(Path.Combine(folder, Path.GetFileName(outside))));
                Assert.Equal(".txt", Field<string>(form, "lastUploadedExt"));
                Assert.Equal("/Default Sync Folder", Field<string>(form, "lastFolderUploadedTo"));

                // A missing file: the engine's failure is logged, nothing reaches the server.
                string id = Field<string>(form, "lastUploadedID");
                MainUITests.Call(form, "UploadFile", outside + ".missing");
                Thread.Sleep(2000);
                Assert.Equal(new[] { Path.Combine(folder, Path.GetFileName(outside)) }, Directory.GetFiles(folder));
                Assert.Equal(id, Field<string>(form, "lastUploadedID"));
            });
        }

        [Fact]
        public void EngineFailureIsShown()
        {
            LoggedIn((form, file) =>
            {
                // A file outside the sync folder: the engine refuses the lock.
                string outside = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".docx");
                File.WriteAllText(outside, "");
                string message = null;
                Run(() => MainUITests.Call(form, "LockFile", outside, IntPtr.Zero), dialog =>
                {
                    if (dialog is LockFileForm)
                    {
                        Field<Button>(dialog, "continueBtn").PerformClick();
                        return;
                    }
                    message = Field<string>(dialog, "msgbox_text");
                    dialog.DialogResult = DialogResult.OK;
                }, () => message != null);
                Assert.Contains("is not a file in the My Box Files folder", message);
            });
        }
    }
}
