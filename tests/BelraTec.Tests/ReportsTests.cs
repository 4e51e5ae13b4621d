/*
 * Drives BelraTecForm in this process through reflection: private fields, handlers and message
 * strings are reached by name, and menu handlers are invoked directly. Answering runs a Windows
 * Forms timer that hands each newly shown dialog to a test callback while the work runs. Pump
 * keeps the UI thread processing messages until a condition holds, so that timer and the form's
 * own callbacks can fire. LoggedIn wraps each body in a login and a logout. Two tests start a
 * Python report server on a free port. Its URL reaches the engine through both this process's
 * environment and Python's os.environ.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using BelraTec.GalsaZo;
using BelraTec.MainUI;
using ICSharpCode.SharpZipLib.Zip;
using Python.Runtime;
using Xunit;

namespace BelraTec.Tests
{
    /// <summary>
    /// RalleLin (003) issue 10: moving the sync folder, the engine's reports, save logs, report a
    /// problem and the queued exception reports, through BelraTecForm's handlers and the engine
    /// stand-in. Dialogs are answered by a timer on the UI thread (no tray: menu items are clicked
    /// in code).
    /// </summary>
    public class ReportsTests
    {
        /// <summary>
        /// Instance members of any visibility. Field adds DeclaredOnly and walks the hierarchy
        /// itself.
        /// </summary>
        private static readonly BindingFlags s_any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// GetField on a derived type does not return private fields declared in base classes, so
        /// each type up to object is searched in turn. Null is returned when no type declares the
        /// name, which lets callers test the result with as or is.
        /// </summary>
        private static object Field(object obj, string name)
        {
            for (Type t = obj.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, s_any | BindingFlags.DeclaredOnly);
                if (field != null)
                    return field.GetValue(obj);
            }
            return null;
        }

        /// <summary>
        /// Reads a non-public static property of MessageStr by name, so assertions compare against
        /// the exact text the form shows.
        /// </summary>
        private static string Message(string name)
        {
            return (string)typeof(BelraTecForm).Assembly.GetType("BelraTec.MainUI.MessageStr")
                .GetProperty(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        /// <summary>Pumps the UI thread until condition holds (or 60 s pass).</summary>
        private static bool Pump(Func<bool> condition)
        {
            // At most 1200 rounds of 50 ms, about 60 s. DoEvents lets queued UI messages run,
            // including the Answering timer's ticks.
            for (int i = 0; i < 1200 && !condition(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            // The final check decides the result whether the loop ended early or timed out.
            return condition();
        }

        /// <summary>Runs work while a timer hands each window that opens over the main one to answer, once; answer returns false to see it again.</summary>
        private static void Answering(Func<Form, bool> answer, Action work)
        {
            // Forms for which answer returned true are remembered here and never handed over
            // again. A false result leaves the form to be offered on the next tick.
            HashSet<Form> answered = new HashSet<Form>();
            // A Windows Forms timer ticks on the UI thread. It fires inside the modal loop of a
            // dialog opened by work, and during Pump's DoEvents.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 200;
            timer.Tick += delegate
            {
                // The list is copied before answering, because answering may close forms and
                // change OpenForms. The main form and hidden forms are skipped.
                foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => !(f is BelraTecForm) && f.Visible && !answered.Contains(f)).ToList())
                {
                    if (answer(open))
                        answered.Add(open);
                }
            };
            timer.Start();
            try
            {
                work();
            }
            finally
            {
                // Disposing the timer stops it, so no later code gets its dialogs answered by this
                // callback.
                timer.Dispose();
            }
        }

        /// <summary>The text of a message box, null for other windows.</summary>
        private static string MessageBoxText(Form open)
        {
            // The type is matched by name, and the text is read from its msgbox_text field.
            return open.GetType().Name == "MessageBoxForm" ? (string)Field(open, "msgbox_text") : null;
        }

        /// <summary>A new user logs in as the login button does, runs body, and logs out.</summary>
        private static void LoggedIn(BelraTecForm form, string email, Action body)
        {
            // Logs in with the fixed password "secret" and an empty third argument. The loggedin
            // flag must be true before body runs.
            MainUITests.Call(form, "doLogin", email, "secret", "");
            Assert.True((bool)MainUITests.Get(form, "loggedin"));
            try
            {
                body();
            }
            finally
            {
                // The logout runs even when body fails, so the next test starts logged out.
                MainUITests.Call(form, "SubmitAndLogoutButton_Click", null, EventArgs.Empty);
            }
        }

        private static string AppData(params string[] names)
        {
            // For example, AppData(email, "ServerFiles", "Docs") gives <app
            // data>/BelraTec/<email>/ServerFiles/Docs.
            return Path.Combine(new[] { BoxUtilObj.GetAppDataFolderPath(), "BelraTec" }.Concat(names).ToArray());
        }

        private static string NewFolder()
        {
            // A Guid in the name keeps folders from separate runs apart.
            string path = Path.Combine(Path.GetTempPath(), "reports" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>Starts stubs/report_server.py on a free port and points the engine's box_report_error_url at it.</summary>
        private static Process StartReportServer(string folder)
        {
            // Binding to port 0 lets the OS choose a free port. The listener is stopped again so
            // the Python server can bind the same port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string script = Path.Combine(Path.GetDirectoryName(typeof(ReportsTests).Assembly.Location), "..", "..", "stubs", "report_server.py");
            ProcessStartInfo start = new ProcessStartInfo("python3", string.Format("\"{0}\" --port {1} --dir \"{2}\"", script, port, folder));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            Process server = Process.Start(start);
            // Blocks until the server writes its first line, which the test treats as the signal
            // that it is serving.
            server.StandardOutput.ReadLine();
            // The engine reads its settings from its environment, copied when Python started.
            string url = "http://127.0.0.1:" + port + "/report";
            Environment.SetEnvironmentVariable("BELRATEC_REPORT_URL", url);
            // Python copied the environment when it was initialized, so a running interpreter also
            // needs the new URL in os.environ. Setting it requires holding the GIL.
            if (PythonEngine.IsInitialized)
            {
                using (Py.GIL())
                {
                    Py.Import("os").GetAttr("environ").SetItem("BELRATEC_REPORT_URL", new PyString(url));
                }
            }
            return server;
        }

        private static void Stop(Process server)
        {
            // The server may already have been stopped, which is the case when a test stops it and
            // the finally block calls Stop again.
            if (!server.HasExited)
                server.Kill();
            server.WaitForExit();
        }

        [Fact]
        public void MovedSyncFolderTakesItsFilesAndIsUsedFromItsNewPlace()
        {
            string email = "move@example.com";
            MainUITests.WithForm(form => LoggedIn(form, email, () =>
            {
                string oldFolder = (string)MainUITests.Get(form, "m_strSyncRootFolderPath");
                Directory.CreateDirectory(Path.Combine(oldFolder, "Docs"));
                File.WriteAllText(Path.Combine(oldFolder, "Docs", "a.txt"), "a");
                string newParent = NewFolder();
                string newFolder = Path.Combine(newParent, Path.GetFileName(oldFolder));

                // Mono's folder picker is shown as a form whose owner field holds the
                // FolderBrowserDialog. Any other window is marked answered without a reply.
                Answering(open =>
                {
                    FolderBrowserDialog picker = Field(open, "owner") as FolderBrowserDialog;
                    if (picker == null)
                        return true;
                    // The parent folder is chosen, and the moved folder keeps its name under it.
                    picker.SelectedPath = newParent;
                    open.DialogResult = DialogResult.OK;
                    return true;
                }, () => MainUITests.Call(form, "SetRootSyncFolderLocation_Click", null, EventArgs.Empty));

                // The window takes input again once the progress dialog is gone.
                Assert.True((bool)typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUI").GetMethod("IsEnabled", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { form.Handle }));
                // The file must now be under the new place and the old folder gone.
                Assert.True(File.Exists(Path.Combine(newFolder, "Docs", "a.txt")));
                Assert.False(Directory.Exists(oldFolder));
                // The form and the last-user file must both name the new folder.
                Assert.Equal(newFolder, MainUITests.Get(form, "m_strSyncRootFolderPath"));
                // The helper follows the last-user file the engine rewrote.
                Assert.Equal(newFolder, BoxUtilObj.GetSyncFolderPathOfLastLoggedInUser());

                // The engine syncs from the new place.
                File.WriteAllText(Path.Combine(newFolder, "Docs", "b.txt"), "b");
                // Clearing the local tree cache makes the engine see b.txt. Pump then waits until
                // the file reaches ServerFiles under the account's app data folder.
                MainUITests.Call(form, "ClearLocalTreeCache");
                Assert.True(Pump(() => File.Exists(AppData(email, "ServerFiles", "Docs", "b.txt"))));
            }));
        }

        [Fact]
        public void MoveIntoAnExistingFolderAsksToMergeAndListsFailedAndProblemItems()
        {
            MainUITests.WithForm(form => LoggedIn(form, "merge@example.com", () =>
            {
                string oldFolder = (string)MainUITests.Get(form, "m_strSyncRootFolderPath");
                Directory.CreateDirectory(Path.Combine(oldFolder, "Docs", "Sub"));
                File.WriteAllText(Path.Combine(oldFolder, "Docs", "Sub", "s.txt"), "s");
                Directory.CreateDirectory(Path.Combine(oldFolder, "Notes"));
                File.WriteAllText(Path.Combine(oldFolder, "Notes", "n.txt"), "mine");
                string newParent = NewFolder();
                string target = Path.Combine(newParent, Path.GetFileName(oldFolder));
                // The target holds a file where the folder Docs/Sub goes, and another n.txt.
                Directory.CreateDirectory(Path.Combine(target, "Docs"));
                Directory.CreateDirectory(Path.Combine(target, "Notes"));
                // Sub is created as a file in the target, where the source has a folder of that
                // name, so moving Docs/Sub cannot succeed.
                File.WriteAllText(Path.Combine(target, "Docs", "Sub"), "a file");
                File.WriteAllText(Path.Combine(target, "Notes", "n.txt"), "theirs");

                List<string> asked = new List<string>();
                string report = null;
                List<string> problemItems = null;
                // Message boxes are answered Yes, the report is read and confirmed, the problem
                // list is read and closed, and the folder picker gets the new parent.
                Answering(open =>
                {
                    if (MessageBoxText(open) != null)
                    {
                        asked.Add(MessageBoxText(open));
                        open.DialogResult = DialogResult.Yes;
                    }
                    else if (open is ReportForm)
                    {
                        report = ((TextBox)Field(open, "reportTextBox")).Text;
                        open.DialogResult = DialogResult.OK;
                    }
                    else if (open is ProblemItemsForm)
                    {
                        problemItems = ((ListBox)Field(open, "itemsListBox")).Items.Cast<string>().ToList();
                        open.Close();
                    }
                    else if (Field(open, "owner") is FolderBrowserDialog)
                    {
                        ((FolderBrowserDialog)Field(open, "owner")).SelectedPath = newParent;
                        open.DialogResult = DialogResult.OK;
                    }
                    return true;
                }, () => MainUITests.Call(form, "SetRootSyncFolderLocation_Click", null, EventArgs.Empty));
                // The problem list is the last window of the move, so waiting for it means the
                // move has finished.
                Assert.True(Pump(() => problemItems != null));

                // Exactly one question is asked, the merge prompt formatted with the folder's
                // name.
                Assert.Equal(new[] { string.Format(Message("SYNC_NEW_LOCATION_MERGE"), Path.GetFileName(oldFolder)) }, asked);
                Assert.Contains(Message("SYNC_PATH") + Path.Combine(oldFolder, "Docs", "Sub"), report);
                Assert.True(File.Exists(Path.Combine(oldFolder, "Docs", "Sub", "s.txt")));
                // The clashing Notes folder and its n.txt are listed as problem items, and the
                // target keeps its own n.txt content.
                Assert.Equal(new[] { "Notes", Path.Combine("Notes", "n.txt") }, problemItems);
                Assert.Equal("theirs", File.ReadAllText(Path.Combine(target, "Notes", "n.txt")));
                // The sync root becomes the target even though some items failed.
                Assert.Equal(target, MainUITests.Get(form, "m_strSyncRootFolderPath"));
            }));
        }

        [Fact]
        public void SyncAsksWhereRootLevelFilesGoAndOpensTheConflictReport()
        {
            string email = "conflict@example.com";
            // File.Delete does nothing when SyncEngine.json is absent.
            File.Delete(AppData("SyncEngine.json"));
            // A new account's sync folder is made in Documents; the server holds Report.txt, the folder report.txt.
            string syncFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "My Box Files");
            Directory.CreateDirectory(Path.Combine(syncFolder, "Docs"));
            File.WriteAllText(Path.Combine(syncFolder, "Docs", "report.txt"), "mine");
            // top.txt sits directly in the sync root. The test expects that to bring up
            // RootLevelFilesForm2.
            File.WriteAllText(Path.Combine(syncFolder, "top.txt"), "top");
            Directory.CreateDirectory(AppData(email, "ServerFiles", "Docs"));
            File.WriteAllText(AppData(email, "ServerFiles", "Docs", "Report.txt"), "theirs");

            MainUITests.WithForm(form =>
            {
                bool asked = false, reportShown = false;
                Answering(open =>
                {
                    if (open is RootLevelFilesForm2)
                    {
                        asked = true;
                        open.DialogResult = DialogResult.OK;
                    }
                    else if (open is RalleLinReport)
                    {
                        // Mono's WebBrowser keeps no html: the window opens only when the update holds it.
                        reportShown = true;
                        open.Close();
                    }
                    return true;
                }, () => LoggedIn(form, email, () => Assert.True(Pump(() => reportShown))));

                Assert.True(asked);
                // After OK, the root-level file is expected under "Default Sync Folder" inside the
                // sync folder.
                Assert.True(File.Exists(Path.Combine(syncFolder, "Default Sync Folder", "top.txt")));
                // The server's item whose name differs only in letter case stays
                Assert.Equal("theirs", File.ReadAllText(AppData(email, "ServerFiles", "Docs", "Report.txt")));
            });
        }

        [Fact]
        public void AFileChangedHereAndOnTheServerKeepsBothCopiesAndIsReported()
        {
            string email = "both@example.com", syncFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "My Box Files");
            File.Delete(AppData("SyncEngine.json"));
            string local = Path.Combine(syncFolder, "Docs", "n.txt"), server = AppData(email, "ServerFiles", "Docs", "n.txt");
            // Any sync folder left from earlier runs is removed, so only Docs/n.txt exists.
            if (Directory.Exists(syncFolder))
                Directory.Delete(syncFolder, true);
            Directory.CreateDirectory(Path.GetDirectoryName(local));
            File.WriteAllText(local, "first");
            MainUITests.WithForm(form => LoggedIn(form, email, () =>
            {
                // The engine's status updates reach the form through a callback that also keeps the conflict reports.
                List<string> reports = new List<string>();
                // Binds the form's private OnPyStatusUpdate to the form, so the wrapper can
                // forward every update unchanged.
                BelraTecForm.PyStatusUpdateCallback toForm = (BelraTecForm.PyStatusUpdateCallback)Delegate.CreateDelegate(typeof(BelraTecForm.PyStatusUpdateCallback),
                    form, typeof(BelraTecForm).GetMethod("OnPyStatusUpdate", s_any));
                // Keeps the values of each kSyncConflictReport update under a lock, since the list
                // is also read by the polling on the UI thread, then forwards the update to the
                // form.
                BelraTecForm.PyStatusUpdateCallback onStatus = (code, values, description, shortDescription) =>
                {
                    if (code == (int)PyStatusUpdateType.kSyncConflictReport)
                        lock (reports) reports.Add(values);
                    toForm(code, values, description, shortDescription);
                };
                // Calls into Python need the GIL. The returned object is disposed at once.
                using (Py.GIL())
                    ((PyObject)MainUITests.Get(form, "m_pyAppInitModule")).InvokeMethod("SetStatusUpdateCallback", PyObject.FromManagedObject(onStatus)).Dispose();

                // The engine has uploaded the first version when it appears in ServerFiles. The
                // two sides are then changed after a 3 s pause.
                Assert.True(Pump(() => File.Exists(server)));
                Thread.Sleep(3000);
                File.WriteAllText(server, "theirs");
                File.WriteAllText(local, "mine");
                MainUITests.Call(form, "ClearLocalTreeCache");
                Answering(open =>
                {
                    if (open is RalleLinReport)
                        open.Close();
                    return true;
                }, () => Assert.True(Pump(() => { lock (reports) return reports.Count > 0; })));

                // Single requires exactly one file named like "n (conflict ...).txt" next to the
                // server copy.
                string kept = Path.GetFileName(Directory.GetFiles(Path.GetDirectoryName(server), "n (conflict *).txt").Single());
                // The report row pairs the relative path Docs/n.txt with the conflict copy's name.
                Assert.Contains("<td>" + Path.Combine("Docs", "n.txt") + "</td><td>" + kept + "</td>", reports.Single());
                // The server keeps the local text under the original name. The other side's text
                // is kept under the conflict name on both sides.
                Assert.Equal("mine", File.ReadAllText(server));
                Assert.Equal("theirs", File.ReadAllText(Path.Combine(Path.GetDirectoryName(server), kept)));
                Assert.Equal("theirs", File.ReadAllText(Path.Combine(Path.GetDirectoryName(local), kept)));
            }));
        }

        [Fact]
        public void SavedLogsZipHoldsTheLogsRegistryDumpUpdateLogDatabaseAndLockCache()
        {
            string email = "logs@example.com";
            string zip = Path.Combine(NewFolder(), "logs.zip");
            MainUITests.WithForm(form => LoggedIn(form, email, () =>
            {
                string logs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RalleLin", "Logs");
                // AppendAllText with empty text creates NetSparkle.log if it is missing and
                // otherwise leaves it unchanged.
                File.AppendAllText(Path.Combine(logs, "NetSparkle.log"), "");
                File.WriteAllText(AppData(email, "LockedFiles.json"), "{}");
                List<string> told = new List<string>();
                Answering(open =>
                {
                    // In Mono's save dialog the file name is typed into its fileNameComboBox, and
                    // the save is confirmed by clicking openSaveButton.
                    if (Field(open, "owner") is SaveFileDialog)
                    {
                        ((ComboBox)Field(Field(open, "owner"), "fileNameComboBox")).Text = zip;
                        ((Button)Field(Field(open, "owner"), "openSaveButton")).PerformClick();
                    }
                    else if (MessageBoxText(open) != null)
                    {
                        told.Add(MessageBoxText(open));
                        open.DialogResult = DialogResult.OK;
                    }
                    return true;
                }, () => MainUITests.Call(form, "CollectLogsMenuItem_Click", null, EventArgs.Empty));

                // Exactly one message appears, the success text.
                Assert.Equal(new[] { Message("SYNC_LOGS_SAVED_SUCCESSFULLY") }, told);
                using (ZipFile saved = new ZipFile(zip))
                {
                    List<string> names = saved.Cast<ZipEntry>().Select(entry => entry.Name).ToList();
                    Assert.Contains("RegistryDump.txt", names);
                    Assert.Contains("NetSparkle_AutoUpdate.log", names);
                    Assert.Contains("SyncEngine.json", names);
                    Assert.Contains("LockedFiles.json", names);
                    // At least one entry name must start with RalleLinLog.
                    Assert.Contains(names, name => name.StartsWith("RalleLinLog"));
                    // The update log is expected in the zip only as NetSparkle_AutoUpdate.log, and
                    // that name must not be left in the logs folder afterwards.
                    Assert.DoesNotContain("NetSparkle.log", names);
                    using (StreamReader dump = new StreamReader(saved.GetInputStream(saved.GetEntry("RegistryDump.txt"))))
                        Assert.Contains("userdata(" + email + ")", dump.ReadToEnd().ToLower());
                }
                Assert.False(File.Exists(Path.Combine(logs, "NetSparkle_AutoUpdate.log")));
            }));
        }

        [Fact]
        public void ProblemReportCountsAsSentOnlyWhenTheServerAnswersDone()
        {
            string folder = NewFolder();
            Process server = StartReportServer(folder);
            try
            {
                MainUITests.WithForm(form =>
                {
                    List<string> told = new List<string>();
                    Func<Form, bool> answer = open =>
                    {
                        if (open is ReportBugForm)
                        {
                            ((TextBox)Field(open, "reportTextBox")).Text = "Sync stops at night";
                            ((Button)Field(open, "sendButton")).PerformClick();
                        }
                        else if (MessageBoxText(open) != null)
                        {
                            told.Add(MessageBoxText(open));
                            open.DialogResult = DialogResult.OK;
                        }
                        return true;
                    };
                    ToolStripMenuItem item = (ToolStripMenuItem)MainUITests.Get(form, "ReportABugTrayBarMenu");
                    // The item must belong to the tray context menu, though it is clicked in code.
                    Assert.Contains(item, ((ContextMenuStrip)MainUITests.Get(form, "contextMenuStripNotifyIcon")).Items.Cast<ToolStripItem>());

                    // The first click runs while the server is up. Pump waits for the single reply
                    // message.
                    Answering(answer, () => { item.PerformClick(); Assert.True(Pump(() => told.Count == 1)); });
                    Assert.Equal(Message("SYNC_YOUR_REPORT_HAS_BEEN_SENT"), told[0]);
                    // The server must have written exactly one file, and that file holds the typed
                    // report.
                    Assert.Contains("Report: Sync stops at night", File.ReadAllText(Directory.GetFiles(folder).Single()));

                    // With the server stopped, the same click must produce the failure message
                    // instead.
                    Stop(server);
                    Answering(answer, () => { item.PerformClick(); Assert.True(Pump(() => told.Count == 2)); });
                    Assert.Equal(Message("SYNC_REPORT_FAILURE"), told[1]);
                });
            }
            finally
            {
                // Stop tolerates a server that has already exited, so this second call is
                // harmless.
                Stop(server);
            }
        }

        [Fact]
        public void ExceptionReportsDueAreSentAndTheQueueSaved()
        {
            // A report that a previous run saved, last sent two hours ago, and one queued just now.
            BoxErrorReportData due = new BoxErrorReportData();
            due.m_strErrorMessage = "Earlier fault " + Guid.NewGuid();
            due.m_longErrorCount = 3;
            // A file time two hours in the past.
            due.m_lastTimeErrorReportSent = DateTime.UtcNow.AddHours(-2).ToFileTimeUtc();
            string saved = AppData("ExceptionReports.xml");
            XmlSerializer serializer = new XmlSerializer(typeof(BoxErrorReportData[]));
            Directory.CreateDirectory(Path.GetDirectoryName(saved));
            using (FileStream file = File.Create(saved))
                serializer.Serialize(file, new[] { due });
            // Loads the saved queue, then adds a fresh report through the normal exception path.
            BoxUtilObj.LoadExceptionReports();
            string fresh = "Fresh fault " + Guid.NewGuid();
            BoxUtilObj.LogAndReportException(null, new InvalidOperationException(fresh), "ReportsTests: ", "", typeof(ReportsTests).Assembly);

            string folder = NewFolder();
            Process server = StartReportServer(folder);
            try
            {
                // Read errors, such as the file being missing or rewritten at that moment, give
                // null, so Pump simply tries again.
                Func<string, BoxErrorReportData> savedReport = text =>
                {
                    try
                    {
                        using (FileStream file = File.OpenRead(saved))
                            return ((BoxErrorReportData[])serializer.Deserialize(file)).FirstOrDefault(r => r.m_strErrorMessage.Contains(text));
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                };
                MainUITests.WithForm(form =>
                {
                    // The tick handler is called directly rather than waiting for the timer. Pump
                    // waits until the saved queue holds the fresh report.
                    MainUITests.Call(form, "ExceptionReportTimer_Tick", null, EventArgs.Empty);
                    Assert.True(Pump(() => savedReport(fresh) != null));
                });

                // Exactly one report must have reached the server, carrying the earlier fault and
                // its count of 3.
                string sent = File.ReadAllText(Directory.GetFiles(folder).Single());
                Assert.Contains("Count: 3", sent);
                Assert.Contains(due.m_strErrorMessage, sent);
                // After sending, the earlier report's count is reset to 0 and its last-sent time
                // falls within the past five minutes.
                Assert.Equal(0, savedReport(due.m_strErrorMessage).m_longErrorCount);
                Assert.True(DateTime.FromFileTimeUtc(savedReport(due.m_strErrorMessage).m_lastTimeErrorReportSent) > DateTime.UtcNow.AddMinutes(-5));
                // The fresh report is saved with a count of 1.
                Assert.Equal(1, savedReport(fresh).m_longErrorCount);
            }
            finally
            {
                Stop(server);
            }
        }
    }
}
