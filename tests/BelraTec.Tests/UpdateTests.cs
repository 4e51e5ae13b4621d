using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using AppLimit.NetSparkle;
using BelraTec.GalsaZo;
using BelraTec.MainUI;
using Xunit;

namespace BelraTec.Tests
{
    /// <summary>
    /// 003's update jobs (issue 11): the version choice, the forced check from the tray item's
    /// handler (no tray here), the install and the -updated dialog. RalleLin builds its Sparkle with
    /// the configured feed and the entry assembly's version (here the test runner's), so the tests
    /// give the form one on their own feed with RalleLin.exe's version and the form's own delegates.
    /// The engine publishes a version through update_version in its state file.
    /// </summary>
    public class UpdateTests
    {
        private static readonly string s_strAppFolder = Path.Combine(BoxUtilObj.GetAppDataFolderPath(), "BelraTec");

        /// <summary>Runs body on a new user's first start, with version published by the engine.</summary>
        private static void WithPublishedVersion(string version, Action body)
        {
            Directory.CreateDirectory(s_strAppFolder);
            File.Delete(Path.Combine(s_strAppFolder, "UserInfo.xml"));
            File.WriteAllText(Path.Combine(s_strAppFolder, "SyncEngine.json"), "{\"update_version\": \"" + version + "\"}");
            try
            {
                body();
            }
            finally
            {
                File.Delete(Path.Combine(s_strAppFolder, "UserInfo.xml"));
                File.Delete(Path.Combine(s_strAppFolder, "SyncEngine.json"));
            }
        }

        /// <summary>Writes a feed of the versions, each with the dummy installer beside it; returns its URL.</summary>
        private static string Feed(params string[] versions)
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(UpdateTests).Assembly.Location), "..", "updates", "static", "sync", "updates", "windows", "DummyInstaller.exe"),
                Path.Combine(folder, "DummyInstaller.exe"));
            File.WriteAllText(Path.Combine(folder, "Win64.xml"), "<rss version=\"2.0\" xmlns:sparkle=\"http://www.andymatuschak.org/xml-namespaces/sparkle\"><channel>"
                + String.Concat(versions.Select(v => "<item><enclosure url=\"DummyInstaller.exe\" sparkle:version=\"" + v + "\" /></item>")) + "</channel></rss>");
            return new Uri(Path.Combine(folder, "Win64.xml")).AbsoluteUri;
        }

        /// <summary>Gives the form a Sparkle on feedUrl (made as the form makes its own); returns what it reports.</summary>
        private static List<AfterUpdateMessageBoxType> UseFeed(BelraTecForm form, string feedUrl)
        {
            List<AfterUpdateMessageBoxType> reported = new List<AfterUpdateMessageBoxType>();
            ((Sparkle)MainUITests.Get(form, "m_sparkleUpdater")).StopLoop();
            AfterUpdateDisplayMessageBoxDelegate display = (AfterUpdateDisplayMessageBoxDelegate)Delegate.CreateDelegate(typeof(AfterUpdateDisplayMessageBoxDelegate), form, "AfterUpdateDisplayMessageBox");
            Sparkle sparkle = new Sparkle(feedUrl, typeof(BelraTecForm).Assembly.Location, false,
                (BestValidUpdateInAppcastDelegate)Delegate.CreateDelegate(typeof(BestValidUpdateInAppcastDelegate), form, "BestValidUpdateInAppcast"),
                (CloseBeforeStartingUpdateDelegate)Delegate.CreateDelegate(typeof(CloseBeforeStartingUpdateDelegate), form, "CloseBeforeStartingUpdate"),
                type => { reported.Add(type); display(type); }, null);
            typeof(BelraTecForm).GetField("m_sparkleUpdater", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(form, sparkle);
            return reported;
        }

        /// <summary>Logs a new user in, which starts the update loop, then forces a check from the tray item.</summary>
        private static void LogInAndCheck(BelraTecForm form, Func<bool> done)
        {
            MainUITests.Call(form, "doLogin", "update@example.com", "secret", "");
            Assert.True(((ToolStripMenuItem)MainUITests.Get(form, "CheckForUpdateTrayBarMenu")).Enabled);
            MainUITests.Call(form, "CheckForUpdateTrayBarMenu_Click", null, EventArgs.Empty);
            // Answers the message box that the check shows.
            using (System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer())
            {
                answer.Interval = 200;
                answer.Tick += delegate
                {
                    foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f != form && f.Modal).ToList())
                        open.DialogResult = DialogResult.OK;
                };
                answer.Start();
                for (int i = 0; i < 300 && !done(); i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(50);
                }
            }
        }

        [Fact]
        public void BestValidUpdateInAppcastPicksTheHighestVersionNotAboveTheEngines()
        {
            WithPublishedVersion("4.0.5", () => MainUITests.WithForm(form =>
            {
                List<NetSparkleAppCastItem> items = new[] { "4.0.2", "4.1.0", "4.0.5", "4.0.3" }.Select(v => new NetSparkleAppCastItem { Version = v }).ToList();
                NetSparkleAppCastItem best = (NetSparkleAppCastItem)MainUITests.Call(form, "BestValidUpdateInAppcast", items, new NetSparkleConfiguration { InstalledVersion = "4.0.1" });
                Assert.Equal("4.0.5", best.Version);

                // Nothing newer than the installed version qualifies: the installed version comes back.
                best = (NetSparkleAppCastItem)MainUITests.Call(form, "BestValidUpdateInAppcast", items.Take(2).ToList(), new NetSparkleConfiguration { InstalledVersion = "4.0.2" });
                Assert.Equal("4.0.2", best.Version);
            }));
        }

        [Fact]
        public void ForcedCheckWithNoNewerItemSaysUpToDate()
        {
            WithPublishedVersion("4.0.5", () => MainUITests.WithForm(form =>
            {
                // In RalleLin's own process WebRequest reads the program's config (here the runner's).
                Assert.NotNull(System.Configuration.ConfigurationManager.OpenExeConfiguration(typeof(BelraTecForm).Assembly.Location).GetSection("system.net/defaultProxy"));
                List<AfterUpdateMessageBoxType> reported = UseFeed(form, Feed("4.0.0", "4.0.1"));
                LogInAndCheck(form, () => reported.Count > 0);
                Thread.Sleep(500);
                Assert.Equal(AfterUpdateMessageBoxType.NoUpdate, Assert.Single(reported));
                Assert.False(form.IsDisposed);
            }));
        }

        [Fact]
        public void ForcedCheckWithTheFeedUnreachableShowsTheFailureDialog()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            WithPublishedVersion("4.0.5", () => MainUITests.WithForm(form =>
            {
                List<AfterUpdateMessageBoxType> reported = UseFeed(form, "http://127.0.0.1:" + port + "/static/sync/updates/windows/Win64.xml");
                LogInAndCheck(form, () => Application.OpenForms.OfType<AutoUpdateFailureForm>().Any());
                // The login's own check reported nothing; the forced one the network error.
                Assert.Equal(AfterUpdateMessageBoxType.NetworkError, Assert.Single(reported));
                AutoUpdateFailureForm failure = Application.OpenForms.OfType<AutoUpdateFailureForm>().Single();
                Assert.Equal(MainUITests.Get(form, "m_urlRalleLinDownloadURL"), MainUITests.Get(failure, "_strRalleLinDownloadURL"));
                failure.Close();
            }));
        }

        [Fact]
        public void NewerVersionIsDownloadedAndStartedAfterTheFormCloses()
        {
            string marker = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("DUMMY_INSTALLER_MARKER", marker);
            WithPublishedVersion("4.0.5", () => MainUITests.WithForm(form =>
            {
                UseFeed(form, Feed("4.0.2", "4.0.5", "4.1.0"));
                // The check at login finds 4.0.5.
                MainUITests.Call(form, "doLogin", "update@example.com", "secret", "");
                for (int i = 0; i < 300 && !File.Exists(marker); i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(50);
                }
                Assert.True((bool)MainUITests.Get(form, "_isFormClosed"));
                Assert.True(File.Exists(marker));
            }));
            Environment.SetEnvironmentVariable("DUMMY_INSTALLER_MARKER", null);
        }

        [Fact]
        public void UpdatedStartShowsTheSuccessDialogWithTheReleaseNotes()
        {
            WithPublishedVersion("4.0.1", () => MainUITests.WithForm(form =>
            {
                AutoUpdateSuccessForm success = Application.OpenForms.OfType<AutoUpdateSuccessForm>().Single();
                Assert.EndsWith("/release-notes", (string)MainUITests.Get(success, "_strReleaseNotesURL"));
                Assert.Contains("4.0.1.0", ((Label)MainUITests.Get(success, "AutoUpdateSuccessLabel")).Text);
                success.Close();
            }, "-updated"));
        }
    }
}
