/*
 * Starts the Windows Forms UI as a single instance. Main takes a named mutex and also checks for
 * another RalleLin process. The first instance sets up logging, loads saved exception reports,
 * hooks the global exception and exit handlers, runs BelraTecForm and then saves the reports. A
 * later instance instead calls ShowForm, which asks the running instance over an IPC remoting
 * channel to show itself, and then returns. Exceptions reaching the handlers go through
 * LogAndReportException, which uses the s_logger that Main sets.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.Remoting;
using System.Reflection;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Channels;

using BelraTec.CSharpPyUtils;
using BelraTec.GalsaZo;


namespace BelraTec.MainUI
{
    [Serializable]
    static class Program
    {
        /// <summary>
        /// Initial ownership is requested, but it is granted only when this process created the
        /// named mutex.
        /// </summary>
        private static Mutex _singleInstanceMutex = null;
        /// <summary>
        /// Set only on the first-instance path; the handlers still test it for null before writing
        /// entries.
        /// </summary>
        private static BoxLogger s_logger;
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            bool createdNew;
            _singleInstanceMutex = new Mutex(true, "Cloud Mirror{9AEBBACF-A0F0-4085-AC5D-936B764C34FC}", out createdNew);
            // Named mutexes are not shared between processes everywhere: a running RalleLin makes this start the second one
            createdNew = createdNew && RalleLinAppUtils.GetOtherInstances("RalleLin").Length == 0;

            try
            {
                if (createdNew)
                {
                    s_logger = BoxLogger.Initialize("RalleLin");
                    try
                    {
                        // A failure while loading earlier reports is ignored, so the UI still
                        // starts.
                        BelraTec.GalsaZo.BoxUtilObj.LoadExceptionReports();
                    }
                    catch
                    {
                    }
                    
                    // Hooked before Application.Run, so exceptions on the UI thread and during
                    // shutdown reach the handlers below.
                    Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
                    Application.ApplicationExit += new EventHandler(Application_ApplicationExit);
                    AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
                    
                    Application.EnableVisualStyles();
                    // Both calls must come before the first window is created;
                    // SetCompatibleTextRenderingDefault throws once a window exists.
                    Application.SetCompatibleTextRenderingDefault(false);
                    try
                    {
                        // Blocks until the main form closes. An exception escaping the message
                        // loop is logged here, and execution then falls through to saving the
                        // reports.
                        Application.Run(new BelraTecForm(args));
                    }
                    catch (Exception ex)
                    {
                        LogAndReportException(ex, "Cloud Mirror::Main:Run ", "");
                    }
                    try
                    {
                        BelraTec.GalsaZo.BoxUtilObj.SaveExceptionReports();
                    }
                    catch
                    {
                    }
                }
                else
                {
                    ShowForm();
                }
            }
            finally
            {
                // ReleaseMutex throws unless the calling thread owns the mutex, so it is guarded
                // by the same flag that chose the first-instance path.
                if (createdNew)
                {
                    _singleInstanceMutex.ReleaseMutex();
                }
            }
        }

        private static void Application_ApplicationExit(object sender, EventArgs e)
        {
            // The static IPC form reference is null if that form was never created. When it is
            // set, CloseForm is called with false.
            if (BelraTecForm.IPCBelraTecForm != null)
            {
                BelraTecForm.IPCBelraTecForm.CloseForm(false);
            }
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                if (e != null)
                {
                    if (s_logger != null)
                    {
                        s_logger.LogInfoEntry("=====> Application.CurrentDomain_UnhandledException Event Received  =====>");
                    }

                    // ExceptionObject is typed as object. A non-Exception value makes this cast
                    // throw, and the catch below then ends the handler without reporting.
                    Exception ex = (Exception)e.ExceptionObject;
                    LogAndReportException(ex, "AppDomain.CurrentDomain: ", "");
                    
                    if (s_logger != null)
                    {
                        s_logger.LogInfoEntry("<===== Application.CurrentDomain_UnhandledException Event Received  <=====");
                    }
                }
            }
            catch
            {
            }
        }
        
        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            try
            {
                if (e != null)
                {
                    if (s_logger != null)
                    {
                        s_logger.LogInfoEntry("=====> Application_ThreadException Event Received  =====>");
                    }

                    Exception ex = (Exception)e.Exception;
                    LogAndReportException(ex, "Application.ThreadException: ", "");
                    
                    if (s_logger != null)
                    {
                        s_logger.LogInfoEntry("<===== Application_ThreadException Event Received  <=====");
                    }
                }
            }
            catch
            {
            }
        }
        
        private static void ShowForm()
        {
            try
            {
                IpcClientChannel clientCh = new IpcClientChannel();

                // Must be registered before ServerMethods is constructed. With the well-known
                // client type registered, new ServerMethods() yields a proxy to the object served
                // by the running instance on "BelraTecChannel", not a local object.
                ChannelServices.RegisterChannel(clientCh, false);
                RemotingConfiguration.RegisterWellKnownClientType(
                                            typeof(ServerMethods),
                                            "ipc://BelraTecChannel/ServerMethods");

                // The call runs in the other process. If no instance serves the channel, it
                // throws, and the empty catch lets this process exit quietly.
                ServerMethods foo2 = new ServerMethods();
                foo2.ShowBelraTec();
            }
            catch (Exception)
            { 
            }
        }
        
        private static void LogAndReportException(Exception ex, string callerPrefix, string additonalInfo)
        {
            // The Run catch and both exception handlers all funnel here, so changing what gets
            // reported means changing only this one call.
            BoxUtilObj.LogAndReportException(s_logger, ex, callerPrefix, "", typeof(Program).Assembly, additonalInfo, true);
        }
    }
}
