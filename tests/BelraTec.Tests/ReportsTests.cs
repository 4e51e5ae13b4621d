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
        private static readonly BindingFlags s_any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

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

        private static string Message(string name)
        {
            return (string)typeof(BelraTecForm).Assembly.GetType("BelraTec.MainUI.MessageStr")
                .GetProperty(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        /// <summary>Pumps the UI thread until condition holds (or 60 s pass).</summary>
        private static bool Pump(Func<bool> condition)
        {
            for (int i = 0; i < 1200 && !condition(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            return condition();
        }

        /// <summary>Runs work while a timer hands each window that opens over the main one to answer, once; answer returns false to see it again.</summary>
        private static void Answering(Func<Form, bool> answer, Action work)
        {
            HashSet<Form> answered = new HashSet<Form>();
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 200;
            timer.Tick += delegate
            {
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
                timer.Dispose();
            }
        }

        /// <summary>The text of a message box, null for other windows.</summary>
        private static string MessageBoxText(Form open)
        {
            return open.GetType().Name == "MessageBoxForm" ? (string)Field(open, "msgbox_text") : null;
        }

        /// <summary>A new user logs in as the login button does, runs body, and logs out.</summary>
        private static void LoggedIn(BelraTecForm form, string email, Action body)
        {
            MainUITests.Call(form, "doLogin", email, "secret", "");
            Assert.True((bool)MainUITests.Get(form, "loggedin"));
            try
            {
                body();
            }
            finally
            {
                MainUITests.Call(form, "SubmitAndLogoutButton_Click", null, EventArgs.Empty);
            }
        }

        private static string AppData(params string[] names)
        {
            return Path.Combine(new[] { BoxUtilObj.GetAppDataFolderPath(), "BelraTec" }.Concat(names).ToArray());
        }

        private static string NewFolder()
        {
            string path = Path.Combine(Path.GetTempPath(), "reports" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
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

                Answering(open =>
                {
                    FolderBrowserDialog picker = Field(open, "owner") as FolderBrowserDialog;
                    if (picker == null)
                        return true;
                    picker.SelectedPath = newParent;
                    open.DialogResult = DialogResult.OK;
                    return true;
                }, () => MainUITests.Call(form, "SetRootSyncFolderLocation_Click", null, EventArgs.Empty));

                Assert.True(File.Exists(Path.Combine(newFolder, "Docs", "a.txt")));
                Assert.False(Directory.Exists(oldFolder));
                Assert.Equal(newFolder, MainUITests.Get(form, "m_strSyncRootFolderPath"));
                // The helper follows the last-user file the engine rewrote.
                Assert.Equal(newFolder, BoxUtilObj.GetSyncFolderPathOfLastLoggedInUser());

                // The engine syncs from the new place.
                File.WriteAllText(Path.Combine(newFolder, "Docs", "b.txt"), "b");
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
                File.WriteAllText(Path.Combine(target, "Docs", "Sub"), "a file");
                File.WriteAllText(Path.Combine(target, "Notes", "n.txt"), "theirs");

                List<string> asked = new List<string>();
                string report = null;
                List<string> problemItems = null;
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
                Assert.True(Pump(() => problemItems != null));

                Assert.Equal(new[] { string.Format(Message("SYNC_NEW_LOCATION_MERGE"), Path.GetFileName(oldFolder)) }, asked);
                Assert.Contains(Message("SYNC_PATH") + Path.Combine(oldFolder, "Docs", "Sub"), report);
                Assert.True(File.Exists(Path.Combine(oldFolder, "Docs", "Sub", "s.txt")));
                Assert.Equal(new[] { "Notes", Path.Combine("Notes", "n.txt") }, problemItems);
                Assert.Equal("theirs", File.ReadAllText(Path.Combine(target, "Notes", "n.txt")));
                Assert.Equal(target, MainUITests.Get(form, "m_strSyncRootFolderPath"));
            }));
        }
    }
}
