/*
 * Drives the RalleLinHelper MainFrm on one shared STA background thread, which runs queued actions
 * in turn. MainUITests puts its forms on the same queue. Start queues the form's creation and
 * Application.Run, then blocks until the form is shown. Stop closes the form through Invoke and
 * waits for Run to return. While a form runs, the queue is blocked. The tests change the file
 * system or the registry, then poll the transactions file and RalleLin registry flags with
 * WaitFor.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using BelraTec.GalsaZo;
using RalleLinHelper;
using Xunit;

namespace BelraTec.Tests
{
    /// <summary>
    /// 004 RalleLinHelper: the hidden MainFrm runs its own message loop, as Program.Main runs it.
    /// </summary>
    public class HelperTests
    {
        // One UI thread runs every MainFrm in turn: mono's WinForms sync context serves only the first UI thread
        // (MainUITests runs its forms on it too)
        internal static readonly BlockingCollection<Action> s_uiWork = new BlockingCollection<Action>();
        /// <summary>
        /// The static initializer starts the thread the first time the type is used.
        /// </summary>
        private static readonly Thread s_uiThread = StartUiThread();

        private static Thread StartUiThread()
        {
            Thread thread = new Thread(() =>
            {
                // GetConsumingEnumerable blocks until work arrives and runs each action in turn,
                // so a queued Application.Run holds back later actions until its form closes.
                foreach (Action work in s_uiWork.GetConsumingEnumerable())
                {
                    work();
                }
            });
            // As a background thread, it does not keep the test process alive.
            thread.IsBackground = true;
            // The apartment state must be set before Start, and WinForms needs STA.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return thread;
        }

        private static MainFrm Start(out ManualResetEvent ended)
        {
            MainFrm mainFrm = null;
            ManualResetEvent shown = new ManualResetEvent(false), runEnded = new ManualResetEvent(false);
            s_uiWork.Add(() =>
            {
                // The form is made inside the queued action, so it belongs to the UI thread.
                mainFrm = new MainFrm();
                mainFrm.Shown += (s, e) => shown.Set();
                Application.Run(mainFrm);
                runEnded.Set();
            });
            // This waits up to 20 seconds for the Shown event, which fires only once the message
            // loop is running.
            Assert.True(shown.WaitOne(20000));
            ended = runEnded;
            return mainFrm;
        }

        private static void Stop(MainFrm mainFrm, ManualResetEvent ended)
        {
            // Close must run on the form's own thread, hence Invoke.
            mainFrm.Invoke(new Action(mainFrm.Close));
            Assert.True(ended.WaitOne(20000));
        }

        internal static bool WaitFor(Func<bool> condition)
        {
            // This polls up to 100 times at 200 ms, about 20 seconds in all.
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(200);
            }
            // A last check after the loop catches a condition that turned true during the final
            // sleep.
            return condition();
        }

        internal static bool Recorded(string line)
        {
            string filePath = BoxUtilObj.GetSyncFolderTransactionsFilePathOfLastLoggedInUser(null);
            // The line must match a whole line of the file exactly.
            return WaitFor(() => File.Exists(filePath) && Array.IndexOf(File.ReadAllLines(filePath), line) >= 0);
        }

        private static string SyncState(string fullPath)
        {
            string tree = BoxUtilObj.GetLastSyncTreeRegistryPathOfLastLoggedInUser();
            // The key is the sync-tree path plus the encoded item path; the value name is empty
            // and the default is null.
            return BoxUtilObj.GetBoxUserRegistryString("BelraTec", Path.Combine(tree, BoxUtilObj.Base64EncodeFullPath(fullPath)), "", null);
        }

        private static int Flag(string name)
        {
            // A result of -1 means the flag has never been written.
            return BoxUtilObj.GetBoxUserRegistryDWORD("RalleLin", string.Empty, name, -1);
        }

        [Fact]
        public void RecordsEachChangeAndMarksTheSyncTree()
        {
            string syncFolder = TestUser.Create();
            // Clearing the user's registry data makes every sync state below start out absent.
            BoxUtilObj.DeleteBoxUserRegistryKeySubTree("BelraTec", BoxUtilObj.GetUserDataRegistryPathOfLastLoggedInUser());
            string old = Path.Combine(syncFolder, "old"), oldFile = Path.Combine(old, "x.txt");
            string docs = Path.Combine(syncFolder, "docs"), file = Path.Combine(docs, "a.txt"), renamed = Path.Combine(docs, "b.txt");
            Directory.CreateDirectory(old);
            File.WriteAllText(oldFile, "");
            ManualResetEvent ended;
            MainFrm mainFrm = Start(out ended);

            Directory.CreateDirectory(docs);
            // The fields are separated by "////": the action, the quoted path, the quoted new
            // path, and a number (2 for this folder, 1 for files, 0 for the deletion).
            Assert.True(Recorded("Created////\"" + docs + "\"////\"\"////2"));
            File.WriteAllText(file, "1");
            Assert.True(Recorded("Created////\"" + file + "\"////\"\"////1"));
            File.AppendAllText(file, "2");
            Assert.True(Recorded("Edited////\"" + file + "\"////\"\"////1"));
            // A real rename: mono's File.Move links and unlinks
            Directory.Move(file, renamed);
            Assert.True(Recorded("Renamed////\"" + file + "\"////\"" + renamed + "\"////1"));
            File.Delete(oldFile);
            Assert.True(Recorded("Deleted////\"" + oldFile + "\"////\"\"////0"));
            Stop(mainFrm, ended);

            // Changed items are marked "0".
            Assert.Equal("0", SyncState(renamed));
            // A new folder stays "0" when a file is made in it
            Assert.Equal("0", SyncState(docs));
            Assert.Equal("0", SyncState(oldFile));
            // The parent of the deleted file and the sync root are marked "2".
            Assert.Equal("2", SyncState(old));
            Assert.Equal("2", SyncState(syncFolder));
        }

        [Fact]
        public void FollowsTheLastUserFile()
        {
            // With no last-user file, the helper starts with nothing to watch, so monitoring is
            // reported as down.
            File.Delete(Path.Combine(BoxUtilObj.GetAppDataFolderPath(), "BelraTec", "UserInfo.xml"));
            ManualResetEvent ended;
            MainFrm mainFrm = Start(out ended);
            Assert.Equal(1, Flag("FileMonitoringIsDownNow"));
            string syncFolder = TestUser.Create();
            // Once TestUser.Create writes a user, the helper picks it up and clears the flag.
            Assert.True(WaitFor(() => Flag("FileMonitoringIsDownNow") == 0));
            string file = Path.Combine(syncFolder, "n.txt");
            File.WriteAllText(file, "");
            Assert.True(Recorded("Created////\"" + file + "\"////\"\"////1"));

            syncFolder = TestUser.Create("other@example.com");
            // The engine writes the last-user file in place
            string userInfoFilePath = BoxUtilObj.GetLastLoggedInUserInfoFilePath();
            // Rewriting the file in place sends the change notice the helper reacts to.
            File.WriteAllText(userInfoFilePath, File.ReadAllText(userInfoFilePath));
            // This gives the helper time to switch to the new user's folder before the write
            // below.
            Thread.Sleep(2000);
            file = Path.Combine(syncFolder, "n.txt");
            File.WriteAllText(file, "");
            Assert.True(Recorded("Created////\"" + file + "\"////\"\"////1"));
            Stop(mainFrm, ended);
        }

        [Fact]
        public void UncleanStopRaisesTheFlagsAndClosingMarksACleanStop()
        {
            string syncFolder = TestUser.Create();
            // Both flags are set to 0 first, so the test can see the start change them; a
            // clean-shutdown flag of 0 stands for an unclean stop.
            BoxUtilObj.SetBoxUserRegistryDWORD("RalleLin", string.Empty, "RalleLinHelperCleanShutdown", 0);
            BoxUtilObj.SetBoxUserRegistryDWORD("RalleLin", string.Empty, "FileMonitoringWasDown", 0);
            ManualResetEvent ended;
            MainFrm mainFrm = Start(out ended);
            // A start after an unclean stop raises FileMonitoringWasDown.
            Assert.Equal(1, Flag("FileMonitoringWasDown"));
            Assert.Equal(0, Flag("RalleLinHelperCleanShutdown"));
            // A transactions file that cannot be written does not hold up the stop
            string transactions = BoxUtilObj.GetSyncFolderTransactionsFilePathOfLastLoggedInUser(null);
            File.Delete(transactions);
            // A directory in place of the transactions file makes writing the next change fail.
            Directory.CreateDirectory(transactions);
            File.WriteAllText(Path.Combine(syncFolder, "unwritten.txt"), "");
            Thread.Sleep(2000);
            Stop(mainFrm, ended);
            Directory.Delete(transactions);
            // Closing the form marks a clean stop, even though the write failed.
            Assert.Equal(1, Flag("RalleLinHelperCleanShutdown"));

            BoxUtilObj.SetBoxUserRegistryDWORD("RalleLin", string.Empty, "FileMonitoringWasDown", 0);
            mainFrm = Start(out ended);
            Stop(mainFrm, ended);
            // A start after that clean stop leaves FileMonitoringWasDown at 0.
            Assert.Equal(0, Flag("FileMonitoringWasDown"));
        }

        [Fact]
        public void WatcherErrorRetriesAndRenamedSyncFolderEndsTheHelper()
        {
            string syncFolder = TestUser.Create();
            ManualResetEvent ended;
            MainFrm mainFrm = Start(out ended);
            // The error handler is called through Invoke, on the form's thread, just as a watcher
            // error would be.
            mainFrm.Invoke(new Action(() => mainFrm.HandleFolderMonitoringError(new Exception("watcher error"), "test: ")));
            Assert.Equal(1, Flag("FileMonitoringIsDownNow"));
            // The retry brings monitoring back and clears the flag.
            Assert.True(WaitFor(() => Flag("FileMonitoringIsDownNow") == 0));
            string file = Path.Combine(syncFolder, "after.txt");
            File.WriteAllText(file, "");
            Assert.True(Recorded("Created////\"" + file + "\"////\"\"////1"));

            Directory.Move(syncFolder, syncFolder + ".old");
            // Once the sync folder is renamed, the helper ends its message loop by itself, with no
            // call to Stop.
            Assert.True(ended.WaitOne(20000));
            Assert.Equal(1, Flag("FileMonitoringIsDownNow"));
            Assert.Equal(1, Flag("FileMonitoringWasDown"));
        }
    }
}
