/*
 * Hosts an embedded Python sync engine through pythonnet and turns its callbacks into changes to
 * the tray and status UI. InitializePython prepares the process environment, starts the
 * interpreter, imports WinAppInitImport from the application folder, releases the interpreter lock
 * and starts the engine. PyBoxInvoke then calls module functions by name under the lock and parses
 * their text result as JSON, and ShutdownPython asks the engine to shut down before disposing the
 * module and restoring the saved thread state. Status updates from the engine are posted through
 * formSynchronizationContext and applied by the ProcessStatusUpdate switch on the form's thread.
 * The other handlers answer requests for logging, token encryption, OS paths, file locks, file
 * attributes and deletes, and they share m_pyAppInitModule, m_pyBeginAllowThreadState,
 * _fileLockManager, _isSyncing and loggedin.
 */
namespace BelraTec.MainUI
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Management;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;
    using BelraTec.GalsaZo;
    using Microsoft.Win32;
    using Microsoft.Win32.SafeHandles;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Python.Runtime;

    /// <summary>
    /// This is the main UI window, which is marked as serializable
    /// because some class instances need to be passed across appdomains
    /// using Marshaling (MarshalByRefObject).
    /// </summary>
    public partial class BelraTecForm : Form
    {
        /// <summary>
        /// Initializes Python Engine and loads Python code
        /// responsible for doing sync.
        /// </summary>
        private void InitializePython()
        {
            // The method has two try blocks, and each one logs and rethrows. A failure while
            // starting the interpreter therefore stops before the module is imported, and any
            // failure reaches the caller.
            LogInfoEntry("Initializing Python Engine...");

            try
            {
                // Logs the inherited values before they are changed, so the log shows what the
                // process started with.
                LogDebugEntry(string.Format("On init python: Current Env Variables that are set: PYTHONPATH='{0}', PYTHONHOME='{1}', PATH='{2}'.", Environment.GetEnvironmentVariable("PYTHONPATH", EnvironmentVariableTarget.Process), Environment.GetEnvironmentVariable("PYTHONHOME", EnvironmentVariableTarget.Process), Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Process)));

                // Passing an empty string to SetEnvironmentVariable removes the variable for this
                // process only. With PYTHONPATH and PYTHONHOME gone, the interpreter uses its own
                // defaults plus the folder that is inserted into sys.path below.
                Environment.SetEnvironmentVariable("PYTHONPATH", string.Empty, EnvironmentVariableTarget.Process);
                Environment.SetEnvironmentVariable("PYTHONHOME", string.Empty, EnvironmentVariableTarget.Process);

                // Puts the executable's folder first on PATH, so native libraries next to the
                // executable are found before those in other PATH entries. Example: with the
                // executable in C:\App and PATH "C:\Windows", PATH becomes "C:\App;C:\Windows".
                Environment.SetEnvironmentVariable("PATH", Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + ";" + Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Process), EnvironmentVariableTarget.Process);

                //Run Python with basic optimizations turned on.
                Environment.SetEnvironmentVariable("PYTHONOPTIMIZE", "1", EnvironmentVariableTarget.Process);

                // PYTHONOPTIMIZE=1, set just above, has the effect of Python's -O switch: assert
                // statements are skipped and __debug__ is False. Engine code must not rely on
                // asserts doing work.
                LogDebugEntry(string.Format("After Changing them: Current Env Variables that are set: PYTHONPATH='{0}', PYTHONHOME='{1}', PATH='{2}'.", Environment.GetEnvironmentVariable("PYTHONPATH", EnvironmentVariableTarget.Process), Environment.GetEnvironmentVariable("PYTHONHOME", EnvironmentVariableTarget.Process), Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Process)));

                // The interpreter is started only once per process. If it is already running, this
                // block is skipped, but the module is still imported below.
                if (!PythonEngine.IsInitialized)
                {
                    // pythonnet finds the Python library from PYTHONNET_PYDLL, else by this name.
                    if (string.IsNullOrEmpty(Runtime.PythonDLL))
                    {
                        // This fallback library name is used only when no name was set before this
                        // point. The loader must be able to find it, for example in the executable
                        // folder that was put on PATH above.
                        Runtime.PythonDLL = "libpython3.11.so.1.0";
                    }
                    PythonEngine.Initialize();
                }

                // Second check: Initialize returning without an error is not taken as proof that
                // the interpreter started.
                if (!PythonEngine.IsInitialized)
                {
                    throw new Exception("Python did not initialize");
                }

                LogInfoEntry("Python was successfully initialized");
            }
            catch (Exception exc)
            {
                LogException(exc, "BelraTec::InitializePython", "When initializing");
                // Rethrowing keeps the second try block from running without an interpreter.
                throw;
            }

            try
            {
                // The first block throws when the interpreter is not running, so this test holds
                // whenever the code gets here.
                if (PythonEngine.IsInitialized)
                {
                    // The sys.path change and the import both change interpreter state, so they
                    // run inside the Py.GIL block that follows.
                    LogInfoEntry("BelraTec::InitPython: loading WinAppInitImport module");
                    using (Py.GIL())
                    {
                        // The engine's Python files are installed next to the executable.
                        using (PyObject sysModule = Py.Import("sys"))
                        using (PyObject sysPath = sysModule.GetAttr("path"))
                        using (PyString appFolder = new PyString(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)))
                        {
                            // Inserting at index 0 puts the application folder ahead of every
                            // other sys.path entry. WinAppInitImport, and any module it imports
                            // with a clashing name, is taken from there first. The Python None
                            // returned by insert is disposed at once. OnGetOSSpecifics returns the
                            // same folder for "sync_app_home_path".
                            sysPath.InvokeMethod("insert", new PyInt(0), appFolder).Dispose();
                        }
                        // A failed import raises an exception, which is logged by the catch below
                        // and rethrown.
                        m_pyAppInitModule = Py.Import("WinAppInitImport");
                    }
                    // BeginAllowThreads releases the interpreter lock held by this thread so the
                    // engine's own threads can run. Each PyBoxInvoke takes the lock back with
                    // Py.GIL, and ShutdownPython returns this saved state through
                    // EndAllowThreads.
                    m_pyBeginAllowThreadState = PythonEngine.BeginAllowThreads();
                    // BoxPyMethods gets a reference to the same module object, so both refer to
                    // the instance that ShutdownPython later disposes.
                    BoxPyMethods.BoxPyModule = m_pyAppInitModule;
                }

                // Guards against the import producing no module object, so PyBoxInitialize is
                // never reached without one.
                if (m_pyAppInitModule == null)
                    throw new Exception("Unable to load WinAppInit module.");

                LogInfoEntry("BelraTecForm::InitializePython: WinAppInitImport module loaded correctly. call PyWinAppInit.Initialize");

                //Invoke Initialize method of module WinAppInitImport, which inturn launches SpCoreSyncEngine.
                PyBoxInitialize(s_strBelraTecAppName);


            }
            catch (Exception exc)
            {
                // The exception is logged and rethrown. By this point BeginAllowThreads may
                // already have run, leaving a saved state for ShutdownPython to restore.
                LogException(exc, "RalleLinV2::InitializePython", "Unable to load WinAppInit module.");
                throw;
            }

        }

        /// <summary>
        /// Shutdown Python and calling Stop Sync
        /// It was seen that if we don't stop sync before
        /// shutting down python, it hangs this UI app,
        /// which makes it hard to exit out.
        /// </summary>
        private void ShutdownPython()
        {
            try
            {
                LogInfoEntry("ShutdownPython: Entering...");
                // When the interpreter never started, nothing is done and no log entry follows.
                if (PythonEngine.IsInitialized)
                {
                    LogInfoEntry("ShutdownPython: Python initialized. So first Stop Sync and kill all python threads.");

                    // Shutdown is called with no arguments. PyBoxInvoke takes the lock itself and
                    // returns null when the result is empty, "None" or an error it has already
                    // logged.
                    JContainer jResult = PyBoxInvoke("Shutdown");
                    if (jResult != null)
                    {
                        //Check status 
                        string status = (string)GetValueFromJSONContainer(jResult, "status");
                        // A missing "status" gives null, which also differs from "success". Either
                        // way the "code" value is thrown as the message, the catch at the end only
                        // logs it, and the disposal and EndAllowThreads steps below are skipped.
                        if (status != "success")
                        {
                            string failureStatusCode = (string)GetValueFromJSONContainer(jResult, "code");
                            throw new Exception(failureStatusCode);
                        }
                    }
                    else
                    {
                        LogInfoEntry("ShutdownPython: Shutdown PySync returned an null");
                    }

                    if (m_pyAppInitModule != null)
                    {
                        LogInfoEntry("ShutdownPython: Dispose WinAppInit Module");
                        // Disposing a PyObject releases its Python reference, which needs the
                        // interpreter lock, so it runs inside Py.GIL.
                        using (Py.GIL())
                        {
                            m_pyAppInitModule.Dispose();
                        }
                        // Once this is null, PyBoxInvoke refuses further calls and logs that the
                        // module is not loaded.
                        m_pyAppInitModule = null;
                    }

                    LogInfoEntry("ShutdownPython: Shutdown PythonEngine (close the Python Intrepretor.)");
                    // Zero means BeginAllowThreads never ran or its state has already been
                    // restored. Clearing the field after restoring lets a second shutdown call
                    // skip this step.
                    if (m_pyBeginAllowThreadState != System.IntPtr.Zero)
                    {
                        // EndAllowThreads hands the saved thread state back, so this thread holds
                        // the interpreter lock again.
                        PythonEngine.EndAllowThreads(m_pyBeginAllowThreadState);
                        m_pyBeginAllowThreadState = System.IntPtr.Zero;
                    }
                }
            }
            catch (Exception exc)
            {
                // Every error is swallowed here, so ShutdownPython never throws to its caller.
                LogException(exc, "BelraTecForm::ShutdownPython: ", "");
            }

        }

        /// <summary>
        /// Tries to get a value from a Json formatted string.
        /// </summary>
        /// <param name="jsonContainer"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private object GetValueFromJSONContainer(JContainer jsonContainer, object key)
        {
            // Returns the plain .NET value stored under a top-level key. The result is null for a
            // null container, a missing key, a nested object or a JSON null. JObject containers
            // take string keys and JArray containers take int indexes.
            object jResult = null;
            object jkey = key;
            if (jsonContainer == null)
                return jResult;

            try
            {
                // The indexer is evaluated again for each check. An array value fails the JValue
                // cast, is logged and yields null. Numbers come back as long or double and text as
                // string, so callers' casts must match. Example: for {"status":"success"} and key
                // "status" the result is "success".
                if (jsonContainer[jkey] != null && (jsonContainer[jkey].Type != JTokenType.Object))
                {
                    JValue jobj = (JValue)jsonContainer[jkey];
                    jResult = jobj.Value;
                }
            }
            catch (Exception exc)
            {
                LogException(exc, "GetValueFromJSONContainer: ", "");
            }

            return jResult;
        }

        /// <summary>
        /// Tries to get a value from a Json formatted string using keyChain.
        /// </summary>
        /// <param name="jsonContainer"></param>
        /// <param name="keyChain"></param>
        /// <returns></returns>
        private object GetValueFromJSONContainerUsingKeyChain(JContainer jsonContainer, object[] keyChain)
        {
            // Every key except the last walks one level down into nested objects, and the last key
            // is read as a value. Any exception inside is logged and null is returned.
            object jResult = null;
            try
            {
                JContainer jCrawlerContainer = jsonContainer;
                // An empty chain makes iLastIndex -1, so the loop is skipped and keyChain[-1]
                // throws. That is logged and gives null, and a null keyChain likewise throws
                // inside the try.
                int iNumKeys = keyChain.Length;
                int iLastIndex = iNumKeys - 1;
                // Example: keys {"a","b","c"} on {"a":{"b":{"c":5}}} step into "a" and then "b",
                // and "c" returns 5 as a long.
                for (int i = 0; i < iLastIndex; i++)
                {
                    object currKey = keyChain[i];
                    JToken jtChildObjJToken = jCrawlerContainer[currKey];
                    // A missing key gives a null token, so reading Type throws and the result is
                    // null. Reaching a value that is not an object, such as a number under "a",
                    // stops the walk with a null result.
                    if (jtChildObjJToken.Type == JTokenType.Object)
                    {
                        jCrawlerContainer = (JContainer)jtChildObjJToken;
                    }
                    else
                    {
                        jCrawlerContainer = null;
                        break;
                    }
                }

                if (jCrawlerContainer != null)
                {
                    JToken jtValueJToken = jCrawlerContainer[keyChain[iLastIndex]];
                    // The same value rules as GetValueFromJSONContainer apply here. Objects give
                    // null, and arrays fail the cast and are logged.
                    if (jtValueJToken.Type != JTokenType.Object)
                    {
                        JValue jvValueJObj = (JValue)jtValueJToken;
                        jResult = jvValueJObj.Value;
                    }
                }
            }
            catch (Exception exc)
            {
                LogException(exc, "GetValueFromJSONContainerUsingKeyChain", "");
            }

            return jResult;
        }


        /// <summary>
        /// PyBoxInvokes the corresponding method from python 
        /// and processes the returned value as JSON object.
        /// </summary>
        /// <returns>
        /// Returns a JSON object.
        /// </returns>
        private JContainer PyBoxInvoke(string pyFuncName)
        {
            // The empty array becomes an empty tuple, so the Python function is called with no
            // arguments.
            PyObject[] pyEmptyArray = new PyObject[0];
            return PyBoxInvoke(pyFuncName, pyEmptyArray);
        }


        /// <summary>
        /// PyBoxInvokes the corresponding method from python 
        /// and processes the returned value as JSON object.
        /// </summary>
        /// <returns>
        /// Returns a JSON object.
        /// </returns>
        private JContainer PyBoxInvoke(string pyFuncName, params PyObject[] @params)
        {
            // This method never throws. Every failure is logged and ends in a null result, so
            // callers must check for null.
            JContainer jResult = null;
            IntPtr pPyObject = IntPtr.Zero;
            // The lock is held in a variable instead of a using block so that the finally releases
            // it on every path, including errors during the Python call or the JSON parse.
            Py.GILState pGilState = null;
            try
            {
                // A call needs both a running interpreter and a loaded module; otherwise each
                // missing part is logged and null is returned.
                if (PythonEngine.IsInitialized && m_pyAppInitModule != null)
                {
                    LogInfoEntry("BelraTecForm::PyBoxInvoke: python initialized. Call invoke method into python script.");

                    // BeginAllowThreads released the lock after initialization, so each call takes
                    // it for the length of the Python call and the conversion of its result.
                    pGilState = Py.GIL();

                    // The arguments are passed as positional parameters of one tuple. InvokeMethod
                    // looks the function up on the module by name, so an unknown name raises a
                    // Python error that is caught below.
                    using (PyTuple @param = new PyTuple(@params))
                    {
                        using (PyObject pyObject = m_pyAppInitModule.InvokeMethod(pyFuncName, @param))
                        {
                            if (pyObject == null)
                            {
                                LogErrorEntry("BelraTecForm::PyBoxInvoke: Python script Login returned null object");
                            }

                            // The result is turned into its Python str() text and that text is
                            // parsed. A Python None prints as "None" and, like an empty string,
                            // leaves the result null.
                            string result = pyObject.ToString();
                            if (!string.IsNullOrEmpty(result) && result != "None")
                            {
                                // Deserializing into JContainer expects a top-level JSON object or
                                // array.
                                jResult = JsonConvert.DeserializeObject<JContainer>(result);
                            }
                        }
                    }
                }
                else
                {
                    if (!PythonEngine.IsInitialized)
                    {
                        LogErrorEntry("Python was not initialized properly.");
                    }
                    if (m_pyAppInitModule == null)
                    {
                        LogErrorEntry("Python module WinAppInit is not loaded.");
                    }
                }
            }
            catch (Exception exc)
            {
                LogException(exc, "BelraTecForm::PyBoxInvoke: ", "Error on Invoke method");
            }
            finally
            {
                // The lock is released only when it was taken; the early branch for an
                // uninitialized engine never takes it.
                if (pGilState != null)
                {
                    pGilState.Dispose();
                }
            }

            return jResult;
        }

        /// <summary>
        /// Shows the current action in the status bar and in the tray icon text.
        /// Long texts are shortened so they fit in the status bar.
        /// </summary>
        /// <param name="actionStatusStr">Text for the status bar</param>
        /// <param name="notificationIconStr">Text for the tray icon; the status bar text is used when empty</param>
        private void UpdateStatusBarText(string actionStatusStr, string notificationIconStr = "")
        {
            // The capacity of 91 covers the 87 kept characters, the three dots and one spare.
            // Example: a 100-character text shows as 87 characters plus "...", 90 in all, while 87
            // characters or fewer are left unchanged. A null text gives an empty builder.
            StringBuilder statusText = new StringBuilder(actionStatusStr, 91);
            if (statusText.Length > 87)
            {
                statusText.Length = 87;
                statusText.Append("...");
            }
            currentActionToolStripStatusLabel.Text = statusText.ToString();

            // When no tray text is given, the full text is used, not the shortened status bar
            // text.
            if (string.IsNullOrEmpty(notificationIconStr))
            {
                notificationIconStr = actionStatusStr;
            }
            // The tray tooltip is the version string, a line break, then the text.
            SetNotificationIconText(m_strBelraTecDefaultVersionString + "\n" + notificationIconStr);
        }

        /// <summary>
        /// Switches the sync button and the tray menu item between start and stop,
        /// and enables both.
        /// </summary>
        /// <param name="state"></param>
        private void SetSyncStartButton(StartButtonState state)
        {
            // Any state other than kStart shows the stop text.
            if (state == StartButtonState.kStart)
            {
                // The chained assignment gives the button and the tray menu item the same text.
                SyncPauseResumeButton.Text = SyncTrayBarMenu.Text = MessageStr.SYNC_START_SYNC;
            }
            else
            {
                SyncPauseResumeButton.Text = SyncTrayBarMenu.Text = MessageStr.SYNC_STOP_SYNC;
            }

            // Both controls are always enabled here, so any call undoes the disabling done by the
            // "found" false branch of kSyncPointLocalFolderStatus.
            SyncPauseResumeButton.Enabled = true;
            SyncTrayBarMenu.Enabled = true;
        }

        /// <summary>
        /// Shows the description of the last sync action.
        /// </summary>
        /// <param name="lastSyncActionDes"></param>
        private void ApplyLastSyncAction(string lastSyncActionDes)
        {
            SyncPanel_SyncAction_SyncItem.Text = lastSyncActionDes;
            // The tray shows the general syncing message, not the per-action description.
            UpdateStatusBarText(lastSyncActionDes, MessageStr.SYNC_SYNCING);
        }

        /// <summary>
        /// Clears the progress and status texts.
        /// </summary>
        private void ResetStatusText()
        {
            SyncProgressPercentLabel.Text = "0%";
            SyncProgressBar.Style = ProgressBarStyle.Blocks;
            SyncProgressBar.Value = SyncProgressBar.Minimum;
            SyncPanel_SyncAction_SyncItem.Text = "";
            SyncPanel_FileTransfer.Text = "";
            // With both texts empty, the tray tooltip becomes only the version string and a line
            // break.
            UpdateStatusBarText("", "");
        }

        /// <summary>
        /// Actually does the UI update.
        /// </summary>
        /// <param name="state"></param>
        private void ProcessStatusUpdate(object state)
        {
            // loggedin is read when the posted callback runs on the form's thread, not when it was
            // posted. Updates still queued at logout are dropped once logout has taken effect.
            if (!loggedin)
            {
                //Toolbar events show up after signedout. So, ignoring to prevent system error.
                return;
            }
            // The state is the PyStatusUpdateRec built in OnPyStatusUpdate, and its int statusCode
            // is compared against PyStatusUpdateType values.
            PyStatusUpdateRec statusUpdate = (PyStatusUpdateRec)state;
            switch (statusUpdate.statusCode)
            {
                case (int)PyStatusUpdateType.kSyncStart:
                    {
                        // _isSyncing is read later by the connection-status and folder-status
                        // cases to choose the icon and the button state.
                        _isSyncing = true;
                        UpdateStatusBarText(MessageStr.SYNC_SYNCING, "");
                        SyncTabPicture.Image = BelraTec.MainUI.Properties.Resources.icon_sync;
                        SetSyncStartButton(StartButtonState.kStop);
                        SyncProgressPercentLabel.Text = string.Format("{0:d}%", 0);
                        SyncProgressBar.Style = ProgressBarStyle.Blocks;
                        SyncProgressBar.Value = SyncProgressBar.Minimum;
                        SyncPanel_SyncAction_SyncItem.Text = statusUpdate.description;

                        notifyIconBelraTec.Icon = BelraTec.MainUI.Properties.Resources.toolbar_syncing;
                        // The tray text is rebuilt from the status label, so it carries the
                        // shortened text set by UpdateStatusBarText.
                        SetNotificationIconText(m_strBelraTecDefaultVersionString + "\n" + currentActionToolStripStatusLabel.Text);


                        break;
                    }
                case (int)PyStatusUpdateType.kSyncEnd:
                    {
                        // Sync end marks the engine idle, fills the bar to Maximum and clears the
                        // per-item texts.
                        _isSyncing = false;
                        UpdateStatusBarText(MessageStr.SYNC_COMPLETE, "");
                        SyncTabPicture.Image = BelraTec.MainUI.Properties.Resources.icon_synced;
                        SetSyncStartButton(StartButtonState.kStart);
                        SyncProgressPercentLabel.Text = "100%";
                        SyncProgressBar.Style = ProgressBarStyle.Blocks;
                        SyncProgressBar.Value = SyncProgressBar.Maximum;
                        SyncPanel_SyncAction_SyncItem.Text = "";
                        SyncPanel_FileTransfer.Text = "";
                        // The icon changes to the synced one, and the tooltip below again takes
                        // the shortened label text.
                        notifyIconBelraTec.Icon = BelraTec.MainUI.Properties.Resources.toolbar_synced;
                        SetNotificationIconText(m_strBelraTecDefaultVersionString + "\n" + currentActionToolStripStatusLabel.Text);

                        // First do client side refresh for root dir, including root dir and the first tier immediate sub dir
                        GalsaZo.BoxUtilObj.RefreshExplorer(m_strSyncRootFolderPath);

                        break;
                    }
                case (int)PyStatusUpdateType.kSyncError:
                    {
                        // An error also counts as not syncing, so later status cases show the
                        // start button and the synced icon.
                        _isSyncing = false;
                        // Set error message and do not removed it. Leave it in UI so user know what is pending
                        // Change back to start sync button so the user can retry it
                        UpdateStatusBarText(statusUpdate.description, "");
                        SyncTabPicture.Image = BelraTec.MainUI.Properties.Resources.icon_sync;
                        SetSyncStartButton(StartButtonState.kStart);
                        // On error the percent label shows the error description instead of a
                        // percentage.
                        SyncProgressPercentLabel.Text = statusUpdate.description;
                        SyncProgressBar.Style = ProgressBarStyle.Blocks;
                        SyncProgressBar.Value = SyncProgressBar.Minimum;
                        SyncPanel_SyncAction_SyncItem.Text = statusUpdate.description;
                        SyncPanel_FileTransfer.Text = "";

                        SetNotificationIconText(m_strBelraTecDefaultVersionString + "\n" + currentActionToolStripStatusLabel.Text);

                        break;
                    }

                case (int)PyStatusUpdateType.kSyncAction:
                    {
                        try
                        {
                            // The icon is switched even when the description is empty and the
                            // panel is left unchanged.
                            notifyIconBelraTec.Icon = BelraTec.MainUI.Properties.Resources.toolbar_syncing;
                            //Update progress indicator
                            if (statusUpdate.description != "")
                            {
                                ApplyLastSyncAction(statusUpdate.description);
                            }
                        }
                        catch (Exception exc)
                        {
                            LogException(exc, "SyncAction in ProcessStatusUpdate", "");
                        }

                        break;
                    }
                case (int)PyStatusUpdateType.kSyncProgress:
                    {
                        try
                        {
                            // statusValues must hold a flat JSON object of strings. A missing
                            // "progress" key throws KeyNotFoundException, which is logged and
                            // leaves the bar as it was.
                            Dictionary<string, string> syncActionAttributes = JsonConvert.DeserializeObject<Dictionary<string, string>>(statusUpdate.statusValues);
                            // InvariantCulture makes "45.5" parse the same whatever the user's
                            // decimal separator is.
                            double dProgressPercentage = Double.Parse(syncActionAttributes["progress"], System.Globalization.CultureInfo.InvariantCulture);
                            // Example: Maximum 100 and progress 45.678 give 45.678 and round to
                            // 46. Progress 120 gives 120 and is capped at 100. Math.Round rounds
                            // halves to even, so 12.5 becomes 12.
                            SyncProgressBar.Value = (int)(Math.Min(SyncProgressBar.Maximum,
                                Math.Round(SyncProgressBar.Maximum * (dProgressPercentage / 100))));
                            // F2 keeps two decimals, so 45.678 shows as "45.68%".
                            SyncProgressPercentLabel.Text = String.Format("{0:F2}%", dProgressPercentage);

                            //Update progress indicator
                            if (syncActionAttributes.ContainsKey("lastSyncAction"))
                            {
                                // The optional "lastSyncAction" key also updates the action panel
                                // and the tray text through ApplyLastSyncAction.
                                notifyIconBelraTec.Icon = BelraTec.MainUI.Properties.Resources.toolbar_syncing;
                                ApplyLastSyncAction(syncActionAttributes["lastSyncAction"]);
                            }
                        }
                        catch (Exception exc)
                        {
                            LogException(exc, "SyncProgress in ProcessStatusUpdate", "");
                        }

                        break;
                    }

                case (int)PyStatusUpdateType.kSyncFileTransferProgress:
                    {
                        // The file-transfer line takes the description as sent, with no parsing.
                        SyncPanel_FileTransfer.Text = statusUpdate.description;
                        break;
                    }

                case (int)PyStatusUpdateType.kSyncQuotaUpdate:
                    {
                        try
                        {
                            // The quota text is shown and then stored under HKCU in
                            // m_strUserDataRegistryPath as "StorageQuota".
                            SyncPanel_Online_SpaceUsed.Text = statusUpdate.description;
                            GalsaZo.BoxUtilObj.SetRegistrySubKeyValueString(Registry.CurrentUser, m_strUserDataRegistryPath, "StorageQuota", SyncPanel_Online_SpaceUsed.Text);
                        }
                        catch (Exception exc)
                        {
                            LogException(exc, "QuotaUpdate in ProcessStatusUpdate", "");
                        }

                        break;
                    }

                case (int)PyStatusUpdateType.kSyncLastSyncedTime:
                    {
                        try
                        {
                            // "time" must be a numeric string, read as Unix seconds. A fractional
                            // value is rounded to whole seconds, for example "100.6" to 101,
                            // before BoxUtilObj.FromUnixTime turns it into a DateTime.
                            Dictionary<string, string> lastModTime = JsonConvert.DeserializeObject<Dictionary<string, string>>(statusUpdate.statusValues);
                            long unixModTimeStamp = (long)Math.Round(Double.Parse(lastModTime["time"], System.Globalization.CultureInfo.InvariantCulture));
                            DateTime dateModTime = GalsaZo.BoxUtilObj.FromUnixTime(unixModTimeStamp);

                            // The date and time are formatted with the current culture, and the
                            // same display text is saved in the registry as "LastSyncedTime".
                            string txtLastSyncTime = String.Format("(last changed: {0} {1})", dateModTime.ToShortDateString(), dateModTime.ToLongTimeString());

                            LastSyncedTimeLabel.Text = txtLastSyncTime;
                            LastSyncedTimeLabel.Show();

                            GalsaZo.BoxUtilObj.SetRegistrySubKeyValueString(Registry.CurrentUser, m_strUserDataRegistryPath, "LastSyncedTime", txtLastSyncTime);
                        }
                        catch (Exception exc)
                        {
                            LogException(exc, "LastSyncTimeUpdate in ProcessStatusUpdate", "");
                        }
                        break;
                    }

                case (int)PyStatusUpdateType.kSyncLastUpdatedFile:
                    {
                        try
                        {
                            //Remove deleted items first
                            for (int i = RecentlyUpdatedFilesTrayBarMenu.DropDownItems.Count - 1; i >= 0; i--)
                            {
                                // The loop runs backward so that removing an entry does not shift
                                // the entries not yet visited. Each entry's tooltip holds its full
                                // path, and entries whose file is gone are dropped before anything
                                // is added.
                                if (!File.Exists(RecentlyUpdatedFilesTrayBarMenu.DropDownItems[i].ToolTipText))
                                {
                                    RecentlyUpdatedFilesTrayBarMenu.DropDownItems.RemoveAt(i);
                                }
                            }

                            Dictionary<string, string> lastModTime = JsonConvert.DeserializeObject<Dictionary<string, string>>(statusUpdate.statusValues);
                            // A missing "path" key throws KeyNotFoundException, which is logged,
                            // and the menu keeps only the pruning done above.
                            string lastUpdatedFilePath = lastModTime["path"];

                            //add new item if it exists
                            if (File.Exists(lastUpdatedFilePath))
                            {
                                // Only files that exist on disk are added. The duplicate check
                                // ignores case through ToLower, and a file already listed is not
                                // moved to the top.
                                bool fileAlreadyExists = false;
                                foreach (ToolStripMenuItem subMenu in RecentlyUpdatedFilesTrayBarMenu.DropDownItems)
                                {
                                    if (subMenu.ToolTipText.ToLower() == lastUpdatedFilePath.ToLower())
                                    {
                                        fileAlreadyExists = true;
                                        break;
                                    }
                                }

                                if (!fileAlreadyExists)
                                {
                                    // The menu is enabled as soon as it receives its first entry.
                                    RecentlyUpdatedFilesTrayBarMenu.Enabled = true;
                                    ToolStripMenuItem fileNameSubMenu =
                                        new ToolStripMenuItem(Path.GetFileName(lastUpdatedFilePath));
                                    // The tooltip keeps the full path for the existence and
                                    // duplicate checks, while the label shows only the file name.
                                    fileNameSubMenu.ToolTipText = lastUpdatedFilePath;
                                    //Open most recent files at top of list
                                    if (RecentlyUpdatedFilesTrayBarMenu.DropDownItems.Count < 10)
                                    {
                                        // New entries go to index 0, so the newest file is at the
                                        // top.
                                        RecentlyUpdatedFilesTrayBarMenu.DropDownItems.Insert(0, fileNameSubMenu);
                                    }
                                    else
                                    {
                                        // The list is capped at 10: with 10 entries the bottom one
                                        // at index 9, the oldest, is removed and the new one is
                                        // put on top, keeping the count at 10.
                                        RecentlyUpdatedFilesTrayBarMenu.DropDownItems.RemoveAt(9);
                                        RecentlyUpdatedFilesTrayBarMenu.DropDownItems.Insert(0, fileNameSubMenu);
                                    }
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            LogException(exc, "LastSyncedFile in ProcessStatusUpdate", "");
                        }

                        break;
                    }

                case (int)PyStatusUpdateType.kSyncActionComplete:
                    {
                        //Refresh the explorer
                        try
                        {
                            // The refresh runs only when both "srcItemPath" and "dstItemPath" are
                            // present; otherwise the update is ignored.
                            Dictionary<string, string> syncActionAttributes = JsonConvert.DeserializeObject<Dictionary<string, string>>(statusUpdate.statusValues);
                            if (syncActionAttributes.ContainsKey("srcItemPath") && syncActionAttributes.ContainsKey("dstItemPath"))
                            {
                                OnSyncActionComplete(syncActionAttributes["srcItemPath"], syncActionAttributes["dstItemPath"]);
                            }
                        }
                        catch (Exception exc)
                        {
                            LogException(exc, "SyncActionComplete in ProcessStatusUpdate", "");
                        }

                        break;
                    }

                case (int)PyStatusUpdateType.kSyncConflictReport:
                    {
                        // Show the html report in a report window.
                        try
                        {
                            // The "html" value is shown in a new non-modal RalleLinReport window
                            // for each report. Show returns at once, so several reports can be
                            // open together.
                            Dictionary<string, string> htmlReport = JsonConvert.DeserializeObject<Dictionary<string, string>>(statusUpdate.statusValues);
                            RalleLinReport reportForm = new RalleLinReport();
                            reportForm.SetSyncReport(htmlReport["html"]);
                            reportForm.Show();
                        }
                        catch (Exception exc)
                        {
                            LogException(exc, "SyncConflictReport in ProcessStatusUpdate", "");
                        }

                        break;
                    }

                case (int)PyStatusUpdateType.kSyncInternetConnectionStatus:
                    {
                        try
                        {
                            Dictionary<string, string> connectionStatus = JsonConvert.DeserializeObject<Dictionary<string, string>>(statusUpdate.statusValues);
                            // "false" is matched without regard to case. Any other value, such as
                            // "true" or "no", takes the connected branch, and a missing key is
                            // logged.
                            if (connectionStatus["connected"].ToLower() == "false")
                            {
                                ResetStatusText();

                                string failureReason = statusUpdate.description;
                                string shortSummary = statusUpdate.shortDescription;
                                // The description goes to the status bar and shortDescription to
                                // the tray, but the tray text is replaced below.
                                UpdateStatusBarText(failureReason, shortSummary);

                                SyncProgressPercentLabel.Text = failureReason;
                                notifyIconBelraTec.Icon = BelraTec.MainUI.Properties.Resources.toolbar_offline;
                                // The final tooltip is the version string plus "Offline",
                                // replacing the text set just above.
                                SetNotificationIconText(m_strBelraTecDefaultVersionString + "\nOffline");

                                // The start button stays available while offline.
                                SetSyncStartButton(StartButtonState.kStart);
                            }
                            else
                            {
                                UpdateStatusBarText(statusUpdate.description, "");

                                SyncProgressPercentLabel.Text = "100%";
                                SyncProgressBar.Style = ProgressBarStyle.Blocks;
                                SyncProgressBar.Value = SyncProgressBar.Maximum;
                                // The icon and button follow _isSyncing, which was last set by
                                // kSyncStart, kSyncEnd or kSyncError.
                                if (_isSyncing)
                                {
                                    notifyIconBelraTec.Icon = BelraTec.MainUI.Properties.Resources.toolbar_syncing;
                                    SetSyncStartButton(StartButtonState.kStop);
                                }
                                else
                                {
                                    notifyIconBelraTec.Icon = BelraTec.MainUI.Properties.Resources.toolbar_synced;
                                    SetSyncStartButton(StartButtonState.kStart);
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            LogException(exc, "InternetConnectionStatus in ProcessStatusUpdate", "");
                        }

                        break;
                    }

                case (int)PyStatusUpdateType.kSyncPointLocalFolderStatus:
                    {
                        try
                        {
                            Dictionary<string, string> syncPointFound = JsonConvert.DeserializeObject<Dictionary<string, string>>(statusUpdate.statusValues);
                            // "false" is matched without regard to case, as in the connection
                            // case, and any other value counts as found.
                            if (syncPointFound["found"].ToLower() == "false")
                            {
                                ResetStatusText();

                                // ResetStatusText clears the action panel first, and this line
                                // then fills it with the settings hint.
                                SyncPanel_SyncAction_SyncItem.Text = MessageStr.SYNC_IN_SETTINGS_TAB_CLICK_CHANGE;
                                string failureReason = statusUpdate.description;
                                string shortSummary = statusUpdate.shortDescription;
                                UpdateStatusBarText(failureReason, shortSummary);

                                SyncProgressPercentLabel.Text = failureReason;
                                notifyIconBelraTec.Icon = BelraTec.MainUI.Properties.Resources.toolbar_offline;
                                // The tray tooltip takes the folder-not-found message, replacing
                                // the text set by UpdateStatusBarText above.
                                SetNotificationIconText(m_strBelraTecDefaultVersionString + "\n" + MessageStr.SYNC_MY_BOX_FILES_FOLDER_NOT_FOUND);

                                // Both controls stay disabled until the next SetSyncStartButton
                                // call enables them, for example on kSyncStart or in the "found"
                                // branch.
                                SyncPauseResumeButton.Enabled = false;  // disable sync start button as we can't sync here
                                SyncTrayBarMenu.Enabled = false;
                            }
                            else
                            {
                                UpdateStatusBarText(statusUpdate.description, "");

                                SyncProgressPercentLabel.Text = "100%";
                                SyncProgressBar.Style = ProgressBarStyle.Blocks;
                                SyncProgressBar.Value = SyncProgressBar.Maximum;
                                if (_isSyncing)
                                {
                                    notifyIconBelraTec.Icon = BelraTec.MainUI.Properties.Resources.toolbar_syncing;
                                    SetSyncStartButton(StartButtonState.kStop);
                                }
                                else
                                {
                                    notifyIconBelraTec.Icon = BelraTec.MainUI.Properties.Resources.toolbar_synced;
                                    SetSyncStartButton(StartButtonState.kStart);
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            LogException(exc, "SyncPointLocalFolderStatus in ProcessStatusUpdate", "");
                        }

                        break;
                    }

                case (int)PyStatusUpdateType.kSyncRealSyncEnd:
                    {
                        try
                        {
                            string details = string.Empty;
                            // Use a summary for activity report on the toolbar
                            Dictionary<string, string> syncReport = JsonConvert.DeserializeObject<Dictionary<string, string>>(statusUpdate.statusValues);
                            // The failure counts come from string values, and each key is
                            // optional.
                            int uploadFailureCount;
                            if (syncReport.ContainsKey("Upload Failures"))
                            {
                                // Convert.ToInt32 throws on text that is not an integer. That is
                                // logged and leaves the panel as it was. Example: {"Upload
                                // Failures":"2","Download Failures":"0"} gives "Last sync had 2
                                // upload errors.\n".
                                uploadFailureCount = Convert.ToInt32(syncReport["Upload Failures"]);
                                if (uploadFailureCount > 0)
                                {
                                    details = String.Format("Last sync had {0} upload errors.\n", uploadFailureCount);
                                }
                            }

                            int downloadFailureCount;
                            if (syncReport.ContainsKey("Download Failures"))
                            {
                                downloadFailureCount = Convert.ToInt32(syncReport["Download Failures"]);
                                if (downloadFailureCount > 0)
                                {
                                    // The download line is appended after any upload line.
                                    details += String.Format("Last sync had {0} download errors.", downloadFailureCount);
                                }
                            }
 
                            // Use a summary if available, otherwise clear an earlier summary
                            if (!String.IsNullOrEmpty(details) || SyncPanel_SyncAction_SyncItem.Text.StartsWith("Last sync had"))
                            {
                                // An earlier summary is recognized by its "Last sync had" prefix.
                                // When there are no failures now, that summary is cleared, and any
                                // other panel text is left alone.
                                SyncPanel_SyncAction_SyncItem.Text = details;
                            }
                        }
                        catch (Exception exc)
                        {
                            LogException(exc, "RealSyncEnd in ProcessStatusUpdate", "");
                        }

                        break;
                    }

                case (int)PyStatusUpdateType.kReleasePrivateMemory:
                    {
                        BelraTecForm.LogDebugEntry("ReleasePrivateMemory request from Python.");
                        // The request is only logged here and passed on to
                        // PageProcessMemoryToPageFile.
                        PageProcessMemoryToPageFile();
                        break;
                    }

                case (int)PyStatusUpdateType.kSyncLoggedOutError:
                    {
                        BelraTecForm.LogDebugEntry("Sync logged out error encountered. Logout the user and prompt the user to log back in.");
                        // The UI changes to the logged-out state before the message box appears.
                        // MessageBox.Show blocks the form's thread until the user dismisses it, so
                        // posted updates wait until then.
                        SetLoggedOutUIState();
                        MessageBox.Show(this, statusUpdate.description, BelraTecForm.s_strBelraTecAppName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        break;
                    }
                case (int)PyStatusUpdateType.kLocalEventMerged:
                    {
                        BelraTecForm.LogDebugEntry("Local event merged status received. No action required.");
                        break;
                    }


                default:
                    // Codes that match no case are only logged and change nothing on screen.
                    LogErrorEntry(String.Format("Unknown status update {0} received from python sync engine.", statusUpdate.statusCode));
                    break;
            }
        }

        /// <summary>
        /// Found a bug when file was copied into Box, the palce where it is
        /// supposed to get copied to, would not show the item until the explorer
        /// was refreshed (That logic was not implemented). This will trigger a refresh
        /// on the box explorer for the provided relative path.
        /// </summary>
        /// <param name="srcItemPath">Relative Source item path</param>
        /// <param name="dstItemPath">Relative Destination item path</param>
        private void OnSyncActionComplete(string srcItemPath, string dstItemPath)
        {
            // Remove full path prefix if it is still there
            srcItemPath = srcItemPath.Replace(@"\\?\", "");
            // Replace removes the long-path prefix wherever it appears, not only at the start.
            // Both paths are then taken as relative to the sync root.
            dstItemPath = dstItemPath.Replace(@"\\?\", "");

            // An empty path is skipped. Example: root "C:\Sync" and source "Docs\a.txt" refresh
            // "C:\Sync\Docs\a.txt", and a rooted path passes through Path.Combine unchanged.
            if (!srcItemPath.Equals(""))
            {
                // Refresh Box and do an fShellChanged to refresh the shell Explorer 
                GalsaZo.BoxUtilObj.RefreshExplorer(Path.Combine(m_strSyncRootFolderPath, srcItemPath));
            }

            // The destination is refreshed the same way, so a move refreshes both its old and its
            // new location.
            if (!dstItemPath.Equals(""))
            {
                // Refresh Box and do an fShellChanged to refresh the shell Explorer 
                GalsaZo.BoxUtilObj.RefreshExplorer(Path.Combine(m_strSyncRootFolderPath, dstItemPath));
            }
        }

        /// <summary>
        /// Called by SPCoresyncEngine via remote delegate object to handle status update
        /// </summary>
        /// <param name="statusCode"></param>
        /// <param name="statusValues"></param>
        private void OnPyStatusUpdate(int statusCode, string statusValues, string description, string shortDescription)
        {
            // Post queues the work and returns at once, so the engine's thread never waits on the
            // UI. ProcessStatusUpdate runs later on the form's thread, with updates taken in the
            // order they were posted.
            formSynchronizationContext.Post(new SendOrPostCallback(ProcessStatusUpdate),
                new PyStatusUpdateRec(statusCode, statusValues, description, shortDescription));
        }

        /// <summary>
        /// Called by Python Sync Engine to handle log message
        /// </summary>
        /// <param name="loggingLevel"></param>
        /// <param name="logMessage"></param>
        private void OnPyLogMessage(int loggingLevel, string logMessage)
        {
            // The int is cast straight to the enum with no range check, so an unknown level is
            // passed on as it is.
            LogEntry((BoxLogger.LoggingLevels)loggingLevel, logMessage, false);
        }

        /// <summary>
        /// Used by the Sync Engine to encrypt tokens.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="email"></param>
        /// <returns></returns>
        private string OnPyEncryptAuthToken(string email, string data)
        {
            // Encryption is left to UserInfo.Encrypt, and its result is returned as it comes back.
            string encodedValue = BelraTec.GalsaZo.UserInfo.Encrypt(data);
            return encodedValue;
        }

        /// <summary>
        /// Used by the Sync Engine to decrypt tokens.
        /// </summary>
        /// <param name="email"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private string OnPyDecryptAuthToken(string email, string data)
        {
            // Decryption is left to UserInfo.Decrypt, and its result is returned as it comes back.
            string decodedValue = BelraTec.GalsaZo.UserInfo.Decrypt(data);
            return decodedValue;
        }

        /// <summary>
        /// Returns the OS specific value for a setting.
        /// </summary>
        /// <param name="settingName"></param>
        /// <returns></returns>
        private string OnGetOSSpecifics(string settingName)
        {

            // The names are compared exactly and with case. An unknown name returns an empty
            // string, which callers must treat as no value.
            if (settingName == "default_sync_folder_location")
            {
                // SpecialFolder.Personal is the user's Documents folder.
                return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            else if (settingName == "appdata_folder_path")
            {
                return BoxUtilObj.GetAppDataFolderPath();
            }
            else if (settingName == "local_appdata_folder_path")
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            }
            else if (settingName == "desktop_folder_path")
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }
            else if (settingName == "logs_directory_path")
            {
                // The log folder comes from the logger.
                return m_logger.GetLogsFolderPath();
            }
            else if (settingName == "sync_app_home_path")
            {
                // This is the same folder that InitializePython puts first on sys.path.
                return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }

            return string.Empty;
        }

        #region File locking

        /// <summary>
        /// Strips the long-path prefix and hands the lock to _fileLockManager. Without a manager,
        /// which is the case before OnUserLogin or after OnUserLogout, the call does nothing.
        /// </summary>
        private void OnPyLockFile(string filePath, int currentUserID, string relativePath, int fileOwnerID, int lockOwnerID)
        {
            // Remove full path prefix if it is still there
            filePath = filePath.Replace(@"\\?\", "");

            if (_fileLockManager != null)
            {
                _fileLockManager.LockFile(filePath, currentUserID, relativePath, fileOwnerID, lockOwnerID);
            }
        }

        /// <summary>
        /// Strips the long-path prefix and unlocks through _fileLockManager. Without a manager the
        /// call does nothing.
        /// </summary>
        private void OnPyUnlockFile(string filePath)
        {
            // Remove full path prefix if it is still there
            filePath = filePath.Replace(@"\\?\", "");
            
            if (_fileLockManager != null)
            {
                _fileLockManager.UnlockFile(filePath);
            }
        }

        /// <summary>
        /// The settings are applied first. A loggingLevel that is not a number makes
        /// Convert.ToInt32 throw out of this method before any lock manager is created.
        /// </summary>
        private void OnUserLogin(string login, int userID, string extraInfo)
        {
            // A null settings result skips the logging change, and the login still goes on.
            Dictionary<string, string> syncSettings = GetSyncSettings();
            if (syncSettings != null)
            {
                if (syncSettings.ContainsKey("loggingLevel"))
                {
                    // The stored string is parsed as an int and cast to the enum.
                    m_logger.LoggingLevel = (BoxLogger.LoggingLevels)Convert.ToInt32(syncSettings["loggingLevel"]);
                }
            }
            // Each login creates a new manager for the given user and replaces any earlier one.
            // Its locked-files cache is cleared at once.
            _fileLockManager = new FileLockUnlockManager(userID);
            _fileLockManager.ClearLockedFilesCache();
            // extraInfo is kept as the current user token until OnUserLogout clears it.
            _currentUserToken = extraInfo;
        }

        private void OnUserLogout(string login, int userID, string extraInfo)
        {
            _currentUserToken = string.Empty;
            if (_fileLockManager != null)
            {
                _fileLockManager.ClearLockedFilesCache();
                // With the manager set to null, OnPyLockFile and OnPyUnlockFile do nothing until
                // the next login.
                _fileLockManager = null;
            }
        }

        /// <summary>
        /// Given the item's path, gets the attributes and check for SYSTEM file attributes.
        /// </summary>
        /// <param name="itemPath"></param>
        /// <returns></returns>
        private bool OnIsItemSystem(string itemPath)
        {
            // Remove full path prefix if it is still there
            itemPath = itemPath.Replace(@"\\?\", "");

            // Files are checked before directories. A path that is neither keeps Normal, so the
            // method returns false.
            FileAttributes attributes = FileAttributes.Normal;
            if (File.Exists(itemPath))
            {
                FileInfo fileInfo = new FileInfo(itemPath);
                attributes = fileInfo.Attributes;
            }
            else if (Directory.Exists(itemPath))
            {
                // Item is a directory.
                DirectoryInfo dirInfo = new DirectoryInfo(itemPath);
                attributes = dirInfo.Attributes;
            }

            // Only the System flag is tested, and other attributes are ignored.
            if ((attributes & FileAttributes.System) != FileAttributes.System)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Given the item's path, gets the attributes and checks for HIDDEN attributes.
        /// </summary>
        /// <param name="itemPath"></param>
        /// <returns></returns>
        private bool OnIsItemHidden(string itemPath)
        {
            // Remove full path prefix if it is still there
            itemPath = itemPath.Replace(@"\\?\", "");

            // Same lookup as OnIsItemSystem: a path that does not exist keeps Normal and returns
            // false.
            FileAttributes attributes = FileAttributes.Normal;
            if (File.Exists(itemPath))
            {
                FileInfo fileInfo = new FileInfo(itemPath);
                attributes = fileInfo.Attributes;
            }
            else if (Directory.Exists(itemPath))
            {
                // Item is a directory.
                DirectoryInfo dirInfo = new DirectoryInfo(itemPath);
                attributes = dirInfo.Attributes;
            }

            // Only the Hidden flag is tested.
            if ((attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Strips the long-path prefix and reports the result of BoxUtilObj.IsFileLockedStrict for
        /// the path.
        /// </summary>
        private bool OnIsItemLocked(string itemPath)
        {
            // Remove full path prefix if it is still there
            itemPath = itemPath.Replace(@"\\?\", "");

            bool itemOpenForRW = BoxUtilObj.IsFileLockedStrict(itemPath);
            return itemOpenForRW;
        }

        /// <summary>
        /// Moves files to the recycle bin folder; folders are deleted.
        /// </summary>
        /// <param name="itemPath">The absolute path to the files or folder that you need to delete</param>
        private bool DeleteItem(string itemPath)
        {
            // The result is false only when an exception occurs. A path that does not exist
            // returns true with nothing done.
            bool success = true;

            try
            {
                // Remove full path prefix if it is still there
                itemPath = itemPath.Replace(@"\\?\", "");

                // Removes the sync root from the path and trims leading backslashes to get the
                // relative part. Example: root "C:\Sync" and item "C:\Sync\Docs\a.txt" give
                // "Docs\a.txt", so the bin path is "<bin folder>\Docs\a.txt".
                string baseOfItemPath = itemPath.Replace(m_strSyncRootFolderPath, "").TrimStart(new char[] { '\\' });
                // Find the folder path to the Recycle bin                
                string recycleBinItemPath = Path.Combine(m_strRecycleBinFolderPath, baseOfItemPath);

                // Directories are deleted in place, not moved to the recycle bin folder.
                if (BoxUtilObj.LongDirectoryExists(itemPath))
                {
                    BoxUtilObj.LongDeleteDirectory(itemPath, false);
                    // The directory is checked again after the delete. If it is still there, the
                    // exception is logged and false is returned.
                    if (BoxUtilObj.LongDirectoryExists(itemPath))
                    {
                        throw new Exception("Long delete on " + itemPath + " failed. Item is still there.");
                    }
                }
                else if (BoxUtilObj.LongFileExists(itemPath))
                {
                    // An earlier copy at the same bin path is deleted first so the move target is
                    // free. The bin keeps only the newest copy for each relative path.
                    if (BoxUtilObj.LongFileExists(recycleBinItemPath))
                    {
                        BoxUtilObj.LongDeleteFile(recycleBinItemPath);
                    }

                    //Now create directory hierarchy in the recycle bin.
                    BoxUtilObj.LongCreateDirectory(BoxUtilObj.LongGetFolderFromFilePath(recycleBinItemPath));

                    // The parent folders were created on the line above, so the move lands in the
                    // same relative layout inside the bin.
                    BoxUtilObj.LongMoveFile(itemPath, recycleBinItemPath);
                }
            }
            catch (Exception exc)
            {
                LogException(exc, "BelraTecForm::DeleteItem() callback: ", "");
                success = false;
            }

            return success;
        }

        #endregion File locking

        /// <summary>
        /// Returns the path of the desktop directory.
        /// </summary>
        /// <returns></returns>
        private string DeskTopFolderDirectory()
        {
            // DesktopDirectory is the folder on disk that holds desktop items, while
            // OnGetOSSpecifics uses SpecialFolder.Desktop for "desktop_folder_path".
            return Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
        }
    }
}
