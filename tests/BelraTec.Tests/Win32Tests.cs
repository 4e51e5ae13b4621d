/*
 * These tests check the Windows-style calls as they behave on Linux: a registered message id,
 * main-window lookup by program name or process id, and proxy lookup from environment variables.
 * The window test starts a renamed copy of /bin/sleep and expects its process id back as the
 * handle. The proxy test clears the proxy variables, sets its own values, and restores the saved
 * ones afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using BelraTec.GalsaZo;
using Xunit;

namespace BelraTec.Tests
{
    /// <summary>
    /// The Windows calls of 005 as the programs make them, through the win32 stand-in.
    /// </summary>
    public class Win32Tests
    {
        [Fact]
        public void IsBoxAppRunningMsgIsRegistered()
        {
            // Registered window message ids fall in the range 0xC000 to 0xFFFF.
            Assert.True(RalleLinAppUtils.IsBoxAppRunningMsg >= 0xC000);
            // Reading it twice must give the same id.
            Assert.Equal(RalleLinAppUtils.IsBoxAppRunningMsg, RalleLinAppUtils.IsBoxAppRunningMsg);
        }

        [Fact]
        public void MainWindowFoundOnlyForRunningApp()
        {
            // a program of a name no other process has
            string name = "app" + Guid.NewGuid().ToString("N").Substring(0, 10);
            // A unique file name means a lookup by name can match only this process.
            File.Copy("/bin/sleep", Path.Combine(Path.GetTempPath(), name));
            // Sleeping 30 seconds keeps the process alive longer than the checks take.
            Process app = Process.Start(Path.Combine(Path.GetTempPath(), name), "30");
            try
            {
                // Process.Start can return before the new process runs the program
                for (int i = 0; i < 50 && !File.ReadAllText("/proc/" + app.Id + "/cmdline").Contains(name); i++)
                    System.Threading.Thread.Sleep(100);
                IntPtr hWnd = IntPtr.Zero;
                RalleLinAppUtils.GetAppMainWindowHandle(name, ref hWnd);
                // The lookup returns the process id as the handle.
                Assert.Equal(new IntPtr(app.Id), hWnd);

                // a handle of another process is dropped and looked up again
                hWnd = new IntPtr(1);
                // The starting handle 1 is not the app's own, so the lookup by id must replace it.
                RalleLinAppUtils.GetAppMainWindowHandle(app.Id, ref hWnd);
                Assert.Equal(new IntPtr(app.Id), hWnd);

                // so is the handle of a window that is gone
                Process ended = Process.Start("/bin/true");
                // Once it has exited, its id belongs to no running process.
                ended.WaitForExit();
                hWnd = new IntPtr(ended.Id);
                RalleLinAppUtils.GetAppMainWindowHandle(app.Id, ref hWnd);
                Assert.Equal(new IntPtr(app.Id), hWnd);
            }
            finally
            {
                // Killing the process here ensures it does not outlive a failed assertion.
                app.Kill();
            }

            IntPtr hNone = IntPtr.Zero;

            RalleLinAppUtils.GetAppMainWindowHandle("NoSuchApp" + Guid.NewGuid().ToString("N"), ref hNone);
            Assert.Equal(IntPtr.Zero, hNone);
        }

        [Fact]
        public void ProxyComesFromTheEnvironment()
        {
            // Both cases are listed so no proxy setting inherited from the host can leak in.
            string[] names = { "http_proxy", "https_proxy", "no_proxy", "HTTP_PROXY", "HTTPS_PROXY", "NO_PROXY" };
            string[] saved = Array.ConvertAll(names, Environment.GetEnvironmentVariable);
            try
            {
                Array.ForEach(names, name => Environment.SetEnvironmentVariable(name, null));
                Assert.Equal("", BoxUtilObj.GetWebProxySettings2("http://example.com/"));

                Environment.SetEnvironmentVariable("http_proxy", "http://proxy.test:3128/");
                Environment.SetEnvironmentVariable("https_proxy", "http://user@secure.test:8443");
                Environment.SetEnvironmentVariable("no_proxy", "localhost,.internal.test");
                // The scheme and trailing slash are stripped, leaving host:port.
                Assert.Equal("proxy.test:3128", BoxUtilObj.GetWebProxySettings2("http://example.com/"));
                // An https URL uses https_proxy, and the user part is dropped.
                Assert.Equal("secure.test:8443", BoxUtilObj.GetWebProxySettings2("https://example.com/"));
                // The host ends in .internal.test, which no_proxy excludes.
                Assert.Equal("", BoxUtilObj.GetWebProxySettings2("https://a.internal.test/"));
            }
            finally
            {
                // Environment variables are shared by the whole process, so they are put back even
                // if an assertion fails.
                for (int i = 0; i < names.Length; i++)
                    Environment.SetEnvironmentVariable(names[i], saved[i]);
            }
        }
    }
}
