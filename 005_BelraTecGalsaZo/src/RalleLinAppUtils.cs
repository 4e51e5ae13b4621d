using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace BelraTec.GalsaZo
{
    // ********************************************************** //
    //  Class: RalleLinAppUtilsException
    //
    // Custom RalleLinAppUtils Exception
    // ********************************************************** //

    class RalleLinAppUtilsException : Exception
    {
        // Constructor
        public RalleLinAppUtilsException(string functionName, string message)
            : base("RalleLinAppUtils: " + functionName + "(): " + message)
        {
        }
    }

    // For getting the main window handle to the RalleLin Helper process
    // and for other utility functions in general for RalleLin application
    
    /// <summary>
    /// RalleLin Application Utilities
    /// </summary>
    public static class RalleLinAppUtils
    {
        #region Enumerations
        /// <summary>
        /// Flag values passed to SendMessageTimeout; only ABORTIFHUNG and ERRORONEXIT are used
        /// here.
        /// </summary>
        [Flags]
        private enum SendMessageTimeoutFlags : uint
        {
	        SMTO_NORMAL	            = 0x0,
	        SMTO_BLOCK	            = 0x1,
	        SMTO_ABORTIFHUNG	    = 0x2,
	        SMTO_NOTIMEOUTIFNOTHUNG = 0x8,
            SMTO_ERRORONEXIT        = 0x20
        }
        #endregion

        #region Delegates
        // Delegates and Callback functions ///////////////////////////////////////////////////

        /// <summary>
        /// Delegate for EnumWindows function
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="lParam"></param>
        /// <returns></returns>
        private delegate bool EnumWindowsProc(IntPtr hWnd, int lParam);

        /// <summary>
        /// Delegate for On Window Found event
        /// </summary>
        /// <param name="hWnd"></param>
        private delegate void OnWindowFoundEvent(IntPtr hWnd);

        #endregion

        #region DLL imports
        // DLL imports /////////////////////////////////////////////////////////////////////////////
        
        /// <summary>
        /// Register windows message
        /// </summary>
        /// <param name="lpString"></param>
        /// <returns></returns>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern uint RegisterWindowMessage(string lpString);

        /// <summary>
        /// Send a message with timeout
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="Msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="fuFlags"></param>
        /// <param name="uTimeout"></param>
        /// <param name="lpdwResult"></param>
        /// <returns></returns>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
            private static extern IntPtr SendMessageTimeout(IntPtr hWnd, uint Msg, UIntPtr wParam, IntPtr lParam,
            SendMessageTimeoutFlags fuFlags, uint uTimeout, out UIntPtr lpdwResult);

        /// <summary>
        /// Enumerate windows
        /// </summary>
        /// <param name="lpEnumFunc"></param>
        /// <param name="lParam"></param>
        /// <returns></returns>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int EnumWindows(EnumWindowsProc lpEnumFunc, int lParam);

        /// <summary>
        /// Get window process ID
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="lpdwProcessId"></param>
        /// <returns></returns>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);
        #endregion 

        #region Events
        // Events //////////////////////////////////////////////////////////////////////////////
        // for enumerating windows: called when a valid window was found
        static OnWindowFoundEvent _onWindowFound = null;
        #endregion

        #region Members

        // Name of the "is running" registered window message
        private const string ctIsBoxAppRunningMsg = "IsBoxAppRunningMessage";

        // Am I running message: RalleLinHelper is running if it cares about this message and responds
        // within some timeout
        private static readonly uint _isBoxAppRunningMsg = RegisterWindowMessage(ctIsBoxAppRunningMsg);


        #endregion 

        #region Properties

        /// <summary>
        /// Management "Are you Alive" message
        /// </summary>
        public static UInt32 IsBoxAppRunningMsg { get { return _isBoxAppRunningMsg; } }

        #endregion 

        #region Static Member Functions
        // Static Member Functions /////////////////////////////////////////////////////////////////////

        /// <summary>
        /// callback for EnumWindows()
        /// </summary>
        private static bool OnEnumWindow(IntPtr hWnd, int lParam)
        {
            // Matches on the owning process; the first window found for that process is the one
            // reported.
            uint processID;
            if (GetWindowThreadProcessId(hWnd, out processID) != 0 && processID == lParam)
            {
                // found it, raise on window found event
                if (_onWindowFound != null) _onWindowFound(hWnd);
                // Stopping after the first match means only one window per process is reported.
                return false;   // return false to stop enumerating windows
            }
            else
                return true;    // return true to continue enumerating windows
        }

        /// <summary>
        /// Get the main window handle of any process
        /// </summary>
        /// <param name="processID"></param>
        /// <param name="hWnd"></param>
        public static void GetAppMainWindowHandle(int processID, ref IntPtr hWnd)
        {
            // if the hWnd exists then validate the process since someone else may own this hWnd
            uint wndProcessId;
            // A handle passed in is kept only if it still belongs to processID, because window
            // handles can be reused by other processes; a destroyed window (result 0) is looked up
            // again.
            if (hWnd != IntPtr.Zero)
            {
                uint result = GetWindowThreadProcessId(hWnd, out wndProcessId);
                if (result == 0 || wndProcessId != processID)
                {
                    hWnd = IntPtr.Zero;
                }
            }
            // if the hWnd doesn't exist then look for it
            if (hWnd == IntPtr.Zero)
            {
                try
                {
                    IntPtr hTopLevelWnd = IntPtr.Zero;
                    // The callback goes through a shared static field, so concurrent searches from
                    // different threads can overwrite each other's result.
                    _onWindowFound = new OnWindowFoundEvent(delegate(IntPtr hFoundWnd)
                    {
                        hTopLevelWnd = hFoundWnd;
                    });
                    EnumWindows(new EnumWindowsProc(OnEnumWindow), processID);
                    if (hTopLevelWnd != IntPtr.Zero)
                        hWnd = hTopLevelWnd;
                }
                catch
                {
                    throw new RalleLinAppUtilsException("GetRalleLinHelperMainFrmWindowHandle", "Error while getting the top level window handle to RalleLinHelper.");
                }
            }
        }

        /// <summary>
        /// Whether the process runs the named program. A program run by mono carries the runtime's
        /// process name, so there the program file on its command line is compared.
        /// </summary>
        private static bool IsInstanceOf(Process instance, String appName)
        {
            try
            {
                if (instance.ProcessName.ToLower() == appName.ToLower())
                    return true;
                if (instance.ProcessName.StartsWith("mono"))
                {
                    foreach (String arg in File.ReadAllText("/proc/" + instance.Id + "/cmdline").Split('\0'))
                    {
                        if (arg.ToLower().EndsWith(".exe"))
                            return Path.GetFileName(arg).ToLower() == appName.ToLower() + ".exe";
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// The processes other than this one that run the named program.
        /// </summary>
        public static Process[] GetOtherInstances(String appName)
        {
            int currentID = Process.GetCurrentProcess().Id;
            return Array.FindAll(Process.GetProcesses(), instance => instance.Id != currentID && IsInstanceOf(instance, appName));
        }

        /// <summary>
        /// Tries each process with this name in turn and stops at the first one that has a window;
        /// hWnd is left unchanged if none has one.
        /// </summary>
        public static void GetAppMainWindowHandle(String appName, ref IntPtr hWnd)
        {
            String name = appName;
            int pid = -1;
            Process[] processes= Process.GetProcesses();
            foreach (Process instance in processes)
            {
                if (IsInstanceOf(instance, name))
                {
                    pid = instance.Id;
                    GetAppMainWindowHandle(pid, ref hWnd);
                    if (IntPtr.Zero != hWnd)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Send a message to the Box application to see if it is running
        /// </summary>
        /// <param name="hWnd"></param>
        /// <returns></returns>
        public static bool IsBoxAppRunning(IntPtr hWnd)
        {
            bool isBoxAppRunning = false;
            // A zero message ID means registration failed, and then the app is reported as not
            // running without sending anything.
            if (hWnd != IntPtr.Zero && IsBoxAppRunningMsg != 0)
            {
                // Send a message to the RalleLin Helper Application to check if it is running
                UIntPtr result;
                // Waits up to 10 seconds and fails early if the target is hung or exits; a nonzero
                // reply means the app handled the message.
                IntPtr processResult = SendMessageTimeout(hWnd, IsBoxAppRunningMsg, UIntPtr.Zero, IntPtr.Zero, SendMessageTimeoutFlags.SMTO_ABORTIFHUNG | SendMessageTimeoutFlags.SMTO_ERRORONEXIT, 10000, out result);
                if (processResult != IntPtr.Zero)
                    isBoxAppRunning = result != UIntPtr.Zero;
                else
                {
                    // A failed or timed-out send is raised as an exception rather than returned as
                    // false.
                    throw new RalleLinAppUtilsException("IsBoxAppRunning", "Application is hung, killed, or closed.");
                }
            }
            return isBoxAppRunning;
        }
        
        /// <summary>
        /// Restart process if necessary
        /// </summary>
        /// <param name="appName"></param>
        /// <param name="appFilePath"></param>
        /// <param name="exitAllInstancesFirst"></param>
        public static void RestartApplication(
            string appName, string appFilePath, bool exitAllInstancesFirst)
        {
            // restart the helper application
            // first close all instances of the RalleLin Helper Application if they exist
            if (exitAllInstancesFirst)
            {
                // Closing first means the new instance starts only after the old ones have been
                // asked to exit or were killed.
                CloseApplication(appName);
            }

            // If the file exists restart it
            if (File.Exists(appFilePath))
            {
                try
                {
                    using (Process appProcess = new Process())
                    {
                        ProcessStartInfo appStartInfo = new ProcessStartInfo(appFilePath);
                        appProcess.StartInfo = appStartInfo;
                        appProcess.Start();
                    }
                }
                catch (Exception ex)
                {
                    throw new RalleLinAppUtilsException("RestartApplication", "Error while trying to start the RalleLinHelper process: " + ex.Message);
                }
            }
            else
            {
                // A missing executable throws before anything is started.
                throw new RalleLinAppUtilsException("RestartApplication", "Application executable at: \"" + appFilePath + "\" is not found.");
            }
        }

        /// <summary>
        /// Close the process
        /// </summary>
        /// <param name="appName"></param>
        public static void CloseApplication(String appName)
        {                       
            String name = appName;
            Process[] processes = GetOtherInstances(name);
            foreach (Process instance in processes)
            using (instance)
            {
                // close it, or kill it if it does not close
                if (IsInstanceOf(instance, name))
                {

                    // get the hWnd and make sure it is the right process
                    IntPtr hTopLevelWnd = IntPtr.Zero;
                    _onWindowFound = new OnWindowFoundEvent(delegate(IntPtr hFoundWnd)
                    {
                        hTopLevelWnd = hFoundWnd;
                    });
                    EnumWindows(new EnumWindowsProc(OnEnumWindow), instance.Id);

                    // Only processes that own a top-level window are closed; processes without one
                    // are left running.
                    if (hTopLevelWnd != IntPtr.Zero)
                    {
                        try
                        {
                            // Asks the window to close first and kills only if the close request
                            // could not be sent.
                            if (!instance.CloseMainWindow())
                            {
                                instance.Kill();
                            }
                            // Waits at most 10 seconds per process; a process still running after
                            // that is left as is.
                            instance.WaitForExit(10000);
                        }
                        catch (Exception ex)
                        {
                            throw new RalleLinAppUtilsException("RestartApplication", "Error while trying to kill a hung RalleLinHelper process: " + ex.Message);
                        }
                    }
                }
            }
        }

        #endregion 

    }
}
