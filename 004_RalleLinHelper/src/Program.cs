/*
 * Starts the helper as a single hidden Windows Forms process, or, when started with /close while
 * another copy runs, tells that copy to close. A named mutex plus a scan for other processes
 * decides which start is the first. Only the first start runs MainFrm, and it releases the mutex
 * when the message loop ends. Unhandled exceptions from UI threads and the AppDomain go to the
 * shared logger.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Reflection;
using BelraTec.GalsaZo;

namespace RalleLinHelper
{
    static class Program
    {
        // Single instance mutex
        private static Mutex _singleInstanceMutex = null;

        // Do not use BoxUtilObj.LogError, since we don't want to log it in RalleLinHelper-log as a yellow message
        private static void LogAndReportException(Exception ex, String callerPrefix, String additonalInfo)
        {
            // Reports with this assembly and s_logger, so startup errors and crash handlers use
            // the program-level logger.
            BoxUtilObj.LogAndReportException(s_logger, ex, callerPrefix, "", typeof(Program).Assembly, additonalInfo, true);
        }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(String[] args)
        {
            // Terminate instance if /close flag is passed as command line argument
            Boolean closeApp = false;
            // Matching ignores case and surrounding spaces, so " /CLOSE " counts as well.
            for(int i = 0; i < args.Length; i++)
            {
                String arg = args[i];
                if((!String.IsNullOrEmpty(arg)) && (arg.Trim().ToLower() == "/close"))
                {
                    closeApp = true;
                    break;
                }
            }

            Boolean isFirstInstance;
            // The mutex is owned only when isFirstInstance comes back true; a later start gets
            // false and does not own it.
            _singleInstanceMutex = new Mutex(true, "RalleLinHelper{3B65F629-BE75-4f9a-8C79-917196765587}", out isFirstInstance);
            // Named mutexes are not shared between processes everywhere: a running helper makes this start the second one
            isFirstInstance = isFirstInstance && RalleLinAppUtils.GetOtherInstances(Constants.ctApplicationName).Length == 0;
            // A first instance started with /close has nothing running to close, so it does
            // nothing and exits.
            if (isFirstInstance)
            {
                if (!closeApp)
                {
                    try
                    {
                        Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
                        AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
                        Application.EnableVisualStyles();
                        Application.SetCompatibleTextRenderingDefault(false);

                        Boolean isDebugMode = false;
                        for (int i = 0; i < args.Length; i++)
                        {
                            String arg = args[i];
                            if ((!String.IsNullOrEmpty(arg)) && (arg.Trim().ToLower() == "/debug"))
                            {
                                isDebugMode = true;
                                break;
                            }
                        }

                        MainFrm mainFrm = new MainFrm();
                        try
                        {
                            // To completely prevent the window from showing up, the if-part below should be executed always,
                            // and the form shouldn't be brought into front in the MainFrm_Shown function.
                            if (!isDebugMode)
                            {
                                mainFrm.ShowInTaskbar = false;
                                mainFrm.StartPosition = FormStartPosition.Manual;

                                // One pixel in size and placed 10 px past the bottom-right corner
                                // of the whole virtual screen, so the form is off every monitor
                                // while its message loop still runs.
                                mainFrm.Location = new Point(SystemInformation.VirtualScreen.Right + 10, SystemInformation.VirtualScreen.Bottom + 10);
                                mainFrm.Size = new Size(1, 1);
                            }

                            mainFrm.IsDebugMode = isDebugMode;
                        }
                        catch (Exception ex)
                        {
                            LogAndReportException(ex, Constants.ctApplicationName, "");
                        }
                        finally
                        {
                            // In finally, so the message loop runs even when the hiding setup
                            // above throws; the mutex stays held until Run returns.
                            Application.Run(mainFrm);
                        }
                    }
                    finally
                    {
                        if (isFirstInstance)
                        {
                            // Only the start that owns the mutex gets here, so ReleaseMutex runs
                            // on the thread that took it.
                            _singleInstanceMutex.ReleaseMutex();
                        }
                    }
                }
            }
            else
            {
                // A second start without /close exits without doing anything.
                if (closeApp)
                {
                    RalleLinAppUtils.CloseApplication(Constants.ctApplicationName);
                }
            }
        }

        /// <summary>
        /// Both handlers swallow their own failures, so a logging error does not raise another
        /// unhandled exception; ?. covers a logger that Initialize did not provide.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                if (e != null)
                {
                    s_logger?.LogInfoEntry("=====> Application.CurrentDomain_UnhandledException Event Received  =====>");

                    Exception ex = (Exception)e.ExceptionObject;
                    LogAndReportException(ex, "AppDomain.CurrentDomain: ", "");

                    s_logger?.LogInfoEntry("<===== Application.CurrentDomain_UnhandledException Event Received  <=====");
                }
            }
            catch
            { }            
        }

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            try
            {
                if (e != null)
                {
                    s_logger?.LogInfoEntry("=====> Application_ThreadException Event Received  =====>");

                    Exception ex = e.Exception;
                    LogAndReportException(ex, "Application.ThreadException: ", "");
                    
                    s_logger?.LogInfoEntry("<===== Application_ThreadException Event Received  <=====");
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Created by the static field initializer, so it is in place before Main first uses
        /// Program's static fields.
        /// </summary>
        private static BoxLogger s_logger = BoxLogger.Initialize(Constants.ctApplicationName);
    }
}
