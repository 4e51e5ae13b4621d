// Dummy installer for local update runs: stands in for the RalleLin installer that the update feed
// names. It installs nothing. It writes a marker file (the path in DUMMY_INSTALLER_MARKER, else
// DummyInstaller.marker in the temp folder) with its own path, arguments and the time, so a run
// can see that the update was downloaded and started.
using System;
using System.IO;

namespace DummyInstaller
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string strMarkerPath = Environment.GetEnvironmentVariable("DUMMY_INSTALLER_MARKER");
            if (String.IsNullOrEmpty(strMarkerPath))
            {
                strMarkerPath = Path.Combine(Path.GetTempPath(), "DummyInstaller.marker");
            }
            File.AppendAllText(strMarkerPath, String.Format("{0} {1} started {2:u}{3}",
                typeof(Program).Assembly.Location, String.Join(" ", args), DateTime.Now, Environment.NewLine));
        }
    }
}
