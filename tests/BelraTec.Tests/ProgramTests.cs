/*
 * Runs the built RalleLin and RalleLinHelper executables under mono as separate processes and
 * checks how they behave toward each other. Start launches each process. When given a folder, it
 * points HOME, MONO_REGISTRY_PATH and TMPDIR at new subfolders of it, so two starts with the same
 * folder share those locations with each other but not with the test run. Its output and error
 * lines are collected asynchronously. Each test waits for a file the first process writes before
 * it acts, and its finally block ends whatever processes the test left running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using BelraTec.GalsaZo;
using Xunit;

namespace BelraTec.Tests
{
    /// <summary>
    /// RalleLin / RalleLinHelper as the real programs run by mono: a second start in a HOME, registry
    /// and IPC folder of their own, and the helper's end when its sync folder moves.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>Starts mono with the arguments in the install folder; with a folder, in a HOME, registry and TMPDIR made in it.</summary>
        private static Process Start(string folder, string arguments, StringBuilder output = null)
        {
            // The bare exe names in the arguments resolve against the working directory, which is
            // the folder holding the test assembly.
            ProcessStartInfo start = new ProcessStartInfo("mono", arguments);
            start.WorkingDirectory = Path.GetDirectoryName(typeof(ProgramTests).Assembly.Location);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            // With a null folder no variables are set, so the child inherits this process's HOME,
            // registry path and temp folder.
            foreach (string name in folder == null ? new string[0] : new[] { "HOME", "MONO_REGISTRY_PATH", "TMPDIR" })
                start.EnvironmentVariables[name] = Directory.CreateDirectory(Path.Combine(folder, name)).FullName;
            // The XDG variables are removed in every case, so config and data locations are
            // derived from HOME rather than from the parent's overrides.
            start.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            start.EnvironmentVariables.Remove("XDG_DATA_HOME");
            Process process = Process.Start(start);
            // Output and error events arrive on separate threads, so appends are serialized on the
            // process object. When no builder is given, the null-conditional call drops each line.
            DataReceivedEventHandler read = (s, e) => { lock (process) output?.AppendLine(e.Data); };
            process.OutputDataReceived += read;
            process.ErrorDataReceived += read;
            // Both streams are read asynchronously even when output is discarded, so a child that
            // writes a lot never blocks on a full pipe.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        [Fact]
        public void SecondRalleLinStartShowsTheRunningWindowAndEnds()
        {
            // A Guid-named folder gives each run its own HOME, registry and TMPDIR.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // Helper pids are recorded before the start, so the finally block kills only helpers
            // spawned during this test.
            var helpers = MainUITests.HelperPids();
            StringBuilder trace = new StringBuilder();
            // mono's --trace option logs calls to ServerMethods.ShowBelraTec into trace. That log
            // is how the test sees the second start reach the first instance.
            Process first = Start(folder, "--trace=M:BelraTec.MainUI.ServerMethods:ShowBelraTec RalleLin.exe -hidden", trace);
            try
            {
                // The test treats BelraTecChannel appearing in the shared TMPDIR as the sign that
                // the first instance is ready for a second start.
                Assert.True(HelperTests.WaitFor(() => File.Exists(Path.Combine(folder, "TMPDIR", "BelraTecChannel"))));
                using (Process second = Start(folder, "RalleLin.exe"))
                {
                    // The second start must end on its own within 60 s and report success with
                    // exit code 0.
                    Assert.True(second.WaitForExit(60000));
                    Assert.Equal(0, second.ExitCode);
                }
                Assert.Contains("ShowBelraTec", trace.ToString());
                // After the second start exits, the first instance must be the only other RalleLin
                // process.
                Assert.Equal(new[] { first.Id }, RalleLinAppUtils.GetOtherInstances("RalleLin").Select(p => p.Id));
            }
            finally
            {
                first.Kill();
                first.WaitForExit(10000);
                // Except leaves running any helper that existed before the test.
                foreach (int pid in MainUITests.HelperPids().Except(helpers))
                    MainUITests.Kill(pid);
            }
        }

        [Fact]
        public void HelperCloseEndsTheRunningHelper()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Process running = Start(folder, "RalleLinHelper.exe");
            try
            {
                // The helper's values.xml under the private HOME's Mono registry is awaited as the
                // sign that the helper has started.
                Assert.True(HelperTests.WaitFor(() => File.Exists(Path.Combine(folder, "HOME", ".mono", "registry", "CurrentUser", "software", "rallelin", "values.xml"))));
                // /close runs with the same folder, so it shares HOME, registry and TMPDIR with
                // the running helper.
                using (Process close = Start(folder, "RalleLinHelper.exe /close"))
                {
                    Assert.True(close.WaitForExit(60000));
                    Assert.Equal(0, close.ExitCode);
                }
                // The running helper must end within 10 s of the /close start.
                Assert.True(running.WaitForExit(10000));
            }
            finally
            {
                if (!running.HasExited)
                    running.Kill();
            }
        }

        [Fact]
        public void HelperEndsWhenTheSyncFolderMovesAndTheNextOneRecordsTheNewPlace()
        {
            string syncFolder = TestUser.Create();
            // With a null folder the helper sees this process's environment, and so the same user
            // files as TestUser.
            Process helper = Start(null, "RalleLinHelper.exe");
            try
            {
                // The helper is given 3 s to start before the first file is written.
                Thread.Sleep(3000);
                File.WriteAllText(Path.Combine(syncFolder, "a.txt"), "");
                Assert.True(HelperTests.Recorded("Created////\"" + Path.Combine(syncFolder, "a.txt") + "\"////\"\"////1"));
                // The engine moves the folder's items away and removes it, then writes the last-user file naming the new place
                Directory.Delete(syncFolder, true);
                Thread.Sleep(200);
                string moved = TestUser.Create();
                string userInfoFilePath = BoxUtilObj.GetLastLoggedInUserInfoFilePath();
                // Rewriting the last-user file with its own content changes only its write time.
                // The test expects the helper to react to that change and exit.
                File.WriteAllText(userInfoFilePath, File.ReadAllText(userInfoFilePath));
                Assert.True(helper.WaitForExit(20000));

                // RalleLin's watchdog starts the helper again
                helper = Start(null, "RalleLinHelper.exe");
                // The restarted helper gets the same 3 s before b.txt is written into the new
                // folder.
                Thread.Sleep(3000);
                File.WriteAllText(Path.Combine(moved, "b.txt"), "");
                Assert.True(HelperTests.Recorded("Created////\"" + Path.Combine(moved, "b.txt") + "\"////\"\"////1"));
            }
            finally
            {
                if (!helper.HasExited)
                    helper.Kill();
            }
        }
    }
}
