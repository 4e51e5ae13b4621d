using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using System.Windows.Forms;
using BelraTec.GalsaZo;
using BelraTec.MainUI;
using Python.Runtime;
using Xunit;

namespace BelraTec.Tests
{
    /// <summary>
    /// RalleLin's start (engine stand-in, config, IPC, logged-out window), its helper watchdog and
    /// Exit. A BelraTecForm starts the embedded Python once per process, and the thread that made
    /// the first form holds Python's thread state, so every form is made, used and closed on one
    /// UI thread (OnUiThread), and each is closed through CloseForm before the next is made
    /// (WithForm). The form also starts RalleLinHelper; WithForm kills the helpers that appear.
    /// </summary>
    public class MainUITests
    {
        private static IntPtr s_pyThreadState = IntPtr.Zero;

        /// <summary>Runs work on the one UI thread (HelperTests') and waits for it; its exception is rethrown.</summary>
        internal static void OnUiThread(Action work)
        {
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                HelperTests.s_uiWork.Add(() => { try { work(); } catch (Exception e) { error = e; } done.Set(); });
                done.Wait();
            }
            if (error != null)
                throw new TargetInvocationException(error);
        }

        /// <summary>Makes a shown BelraTecForm, runs body with it and closes it, all on the UI thread.</summary>
        internal static void WithForm(Action<BelraTecForm> body, params string[] args)
        {
            HashSet<int> helpers = HelperPids();
            try
            {
                OnUiThread(() =>
                {
                    // The UI thread takes back the Python lock it let go after the last form.
                    if (s_pyThreadState != IntPtr.Zero)
                        PythonEngine.EndAllowThreads(s_pyThreadState);
                    s_pyThreadState = IntPtr.Zero;
                    BelraTecForm form = new BelraTecForm(args);
                    try
                    {
                        form.Show();
                        Application.DoEvents();
                        body(form);
                    }
                    finally
                    {
                        if (!form.IsDisposed)
                            Call(form, "CloseForm", false);
                        // The watchdog timer outlives the form; it would start helpers in later tests.
                        ((System.Windows.Forms.Timer)Get(form, "_ralleLinHelperCheckTimer")).Dispose();
                        // CloseForm leaves the Python lock with this thread; other threads (the
                        // runner's exit among them) need it while no form is open.
                        s_pyThreadState = PythonEngine.BeginAllowThreads();
                        CloseLeftForms();
                    }
                });
            }
            finally
            {
                foreach (int pid in HelperPids().Except(helpers))
                    Kill(pid);
            }
        }

        /// <summary>Disposes the windows a test left open on the UI thread: the next form, or the helper (whose Application.Exit would close them), starts with none.</summary>
        internal static void CloseLeftForms()
        {
            foreach (Form left in Application.OpenForms.Cast<Form>().ToList())
                left.Dispose();
        }

        internal static object Get(object obj, string name)
        {
            return obj.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(obj);
        }

        internal static object Call(object obj, string name, params object[] args)
        {
            return obj.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(obj, args);
        }

        /// <summary>The running RalleLinHelper processes (mono names them all after itself, so the command line tells).</summary>
        internal static HashSet<int> HelperPids()
        {
            HashSet<int> pids = new HashSet<int>();
            foreach (string proc in Directory.GetDirectories("/proc"))
            {
                int pid;
                try
                {
                    if (int.TryParse(Path.GetFileName(proc), out pid) && File.ReadAllText(Path.Combine(proc, "cmdline")).Contains("RalleLinHelper.exe"))
                        pids.Add(pid);
                }
                catch (IOException)
                {
                }
            }
            return pids;
        }

        internal static void Kill(int pid)
        {
            try
            {
                Process helper = Process.GetProcessById(pid);
                helper.Kill();
                helper.WaitForExit(10000);
            }
            catch (ArgumentException)
            {
            }
        }

        private static HashSet<int> WaitForNewHelpers(HashSet<int> known)
        {
            for (int i = 0; i < 100; i++)
            {
                HashSet<int> added = new HashSet<int>(HelperPids().Except(known));
                if (added.Count > 0)
                    return added;
                Thread.Sleep(100);
            }
            return new HashSet<int>();
        }

        [Fact]
        public void StartShowsTheLoggedOutWindowWithTheEngineUp()
        {
            File.Delete(Path.Combine(BoxUtilObj.GetAppDataFolderPath(), "BelraTec", "UserInfo.xml"));
            WithForm(form =>
            {
                Assert.NotNull(Get(form, "m_pyAppInitModule"));
                Assert.Equal(Path.Combine(BoxUtilObj.GetAppDataFolderPath(), "BelraTec", "UserInfo.xml"), Get(form, "m_strLastLoggedInUserInfoPath"));
                Assert.Contains("ipc://BelraTecChannel", ChannelServices.RegisteredChannels.OfType<IpcServerChannel>().Select(c => c.GetChannelUri()));
                Assert.True(form.Visible);
                Assert.False((bool)Get(form, "loggedin"));
                Assert.True((bool)Get(form, "loaded"));
                Assert.True(((TextBox)Get(form, "EmailTextBox")).Enabled);
                Assert.True(((TextBox)Get(form, "PasswordTextBox")).Enabled);
                Assert.Equal("Log in", ((Button)Get(form, "SubmitAndLogoutButton")).Text);
                Assert.True(((Panel)Get(form, "SettingsPanel")).Visible);
                Assert.False(((ToolStripMenuItem)Get(form, "OpenRootSyncingFolderTrayBarMenu")).Enabled);
            });
        }

        [Fact]
        public void WatchdogStartsTheHelperOnlyWhenItIsNotRunning()
        {
            HashSet<int> before = HelperPids();
            WithForm(form =>
            {
                // The form's start ran the watchdog once.
                HashSet<int> started = WaitForNewHelpers(before);
                if (before.Count == 0)
                    Assert.Single(started);
                HashSet<int> running = HelperPids();

                Call(form, "CheckOnRalleLinHelperProcess");
                Thread.Sleep(1000);
                Assert.Equal(running, HelperPids());

                foreach (int pid in running.Except(before))
                    Kill(pid);
                if (before.Count == 0)
                {
                    Call(form, "CheckOnRalleLinHelperProcess");
                    Assert.Single(WaitForNewHelpers(new HashSet<int>()));
                }
            });
        }

        [Fact]
        public void ExitFromTheTrayShutsTheEngineDown()
        {
            WithForm(form =>
            {
                // Answers the close warning with Yes once it shows.
                System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer();
                answer.Interval = 200;
                answer.Tick += delegate
                {
                    foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f != form && f.Modal).ToList())
                        open.DialogResult = DialogResult.Yes;
                };
                answer.Start();
                // The tray icon goes with the form (disposed, it leaves the tray)
                bool trayIconGone = false;
                ((NotifyIcon)Get(form, "notifyIconBelraTec")).Disposed += delegate { trayIconGone = true; };
                try
                {
                    Call(form, "ExitTrayBarMenu_Click", null, EventArgs.Empty);
                }
                finally
                {
                    answer.Dispose();
                }
                Assert.Null(Get(form, "m_pyAppInitModule"));
                Assert.True((bool)Get(form, "_isFormClosed"));
                Assert.True(form.IsDisposed);
                Assert.True(trayIconGone);
            });
        }
    }
}
