/*
 * Builds a throwaway HOME that holds the app's folders and shortcuts next to look-alike items. It
 * then runs the custom action through InstallerHost once plainly and once with /u, and checks that
 * only the app's items are removed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace BelraTec.Tests
{
    /// <summary>
    /// The custom action (006) as the installer runs it, through examples/InstallerHost in a HOME of its own.
    /// </summary>
    public class InstallerTests
    {
        /// <summary>
        /// Expected to be removed by /u; the Links entries differ in letter case and by a "(2)"
        /// suffix.
        /// </summary>
        private static readonly string[] s_boxItems = { ".config/BelraTec/u@x.y/f.txt", ".config/RalleLin/a",
            ".local/share/RalleLin/Logs/l.log", "Desktop/BelraTec.lnk", "Desktop/RalleLin Folder.lnk",
            "Links/My Box Files (2).lnk", "Links/my box files.lnk" };
        /// <summary>
        /// Names that share a folder or a prefix with the app's items but must survive.
        /// </summary>
        private static readonly string[] s_otherItems = { ".config/Other/keep", ".config/BelraTec.txt",
            "Desktop/Other.lnk", "Desktop/BelraTec.txt", "Links/RalleLin.lnk" };

        private static void RunHost(string home, string arguments)
        {
            string folder = Path.GetDirectoryName(typeof(InstallerTests).Assembly.Location);
            // Runs from the test assembly's folder, so InstallerHost.exe and CustomAction.dll must
            // sit beside it.
            ProcessStartInfo start = new ProcessStartInfo("mono", "InstallerHost.exe " + arguments + " CustomAction.dll");
            start.WorkingDirectory = folder;
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.EnvironmentVariables["HOME"] = home;
            // Without these, the config and data folders would follow the XDG variables instead of
            // the given HOME.
            start.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            start.EnvironmentVariables.Remove("XDG_DATA_HOME");
            using (Process process = Process.Start(start))
            {
                // Output is read to the end before WaitForExit, so a full pipe cannot stall the
                // child.
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        [Fact]
        public void UninstallRemovesOnlyTheAppDataAndShortcuts()
        {
            string home = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            foreach (string item in s_boxItems.Concat(s_otherItems))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(home, item)));
                File.WriteAllText(Path.Combine(home, item), "");
            }

            // The run without /u must leave every item in place.
            RunHost(home, "");
            Assert.All(s_boxItems.Concat(s_otherItems), item => Assert.True(File.Exists(Path.Combine(home, item))));

            RunHost(home, "/u");
            Assert.False(Directory.Exists(Path.Combine(home, ".config/BelraTec")));
            Assert.False(Directory.Exists(Path.Combine(home, ".config/RalleLin")));
            Assert.False(Directory.Exists(Path.Combine(home, ".local/share/RalleLin")));
            Assert.All(s_boxItems, item => Assert.False(File.Exists(Path.Combine(home, item)), item));
            Assert.All(s_otherItems, item => Assert.True(File.Exists(Path.Combine(home, item)), item));
            Directory.Delete(home, true);
        }
    }
}
