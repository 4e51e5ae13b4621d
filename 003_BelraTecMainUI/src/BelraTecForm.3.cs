/*
 * Implements the C# half of a bridge between this form and an embedded Python sync module
 * (m_pyAppInitModule), called through Python.NET. PyBoxInitialize passes the Python Initialize
 * function the app name, an OS-specifics callback, a log callback, a cache-reset flag read from
 * the registry and exported root CA certificate data. Only when Python answers with status
 * "success" does it run SetupPyBoxCallbacks, which hands Python the delegates it later calls back
 * into, such as OnTwoWayMergeWarning, OnSetFileAttribute and OnMachineUniqueIdentifierCallback.
 * The other PyBox methods take the GIL, call one Python function and parse its string result as
 * JSON, usually checking a "status" field. The last methods support NetSparkle auto-update: they
 * build the appcast URL, pick the update allowed by the server, close the form and show the
 * result.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Diagnostics;
using System.Collections.Generic;
using System.Management;

using BelraTec.GalsaZo;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Python.Runtime;

using AppLimit.NetSparkle;

using System.Threading;

namespace BelraTec.MainUI
{
    public partial class BelraTecForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Python calls this through the two-way merge delegate. Replace strips every "\\?\"
        /// long-path marker, so @"\\?\C:\Sync\Problems" becomes @"C:\Sync\Problems" before the
        /// existence check and the dialog. It returns false for a missing folder and true once the
        /// modeless ProblemItemsForm has been asked to show. It does not wait for the user to close
        /// it.
        /// </summary>
        bool OnTwoWayMergeWarning(string problemItemsPath)
        {
            problemItemsPath = problemItemsPath.Replace(@"\\?\", "");

            if (!Directory.Exists(problemItemsPath))
            {
                LogInfoEntry(problemItemsPath + " does not exist");
                return false;
            }

            // show problem items Dialog
            ProblemItemsForm dlg = new ProblemItemsForm();
            dlg.Initialize( problemItemsPath );

            // When the call arrives on a thread other than the form's, Show is marshaled to the UI
            // thread and Invoke blocks until it has run. The dialog object itself was built and
            // initialized on the calling thread; only Show is marshaled.
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker ( () =>  dlg.Show() ));
            }
            else
            {
                dlg.Show();
            }

            return true;
        }

        /// <summary>
        /// Runs on the form's synchronization context, dispatched by OnFolderForRootFolderFiles.
        /// The result path is set to "Default Sync Folder" under m_strSyncRootFolderPath before the
        /// modal RootLevelFilesForm2 opens. ShowDialog blocks until the user closes it, so the
        /// caller's Send does not return before then.
        /// </summary>
        void ProcessFolderForRootFolderFiles( object state)
        {
            _folderForRootFolderFilesPath = Path.Combine( m_strSyncRootFolderPath, "Default Sync Folder" );

            using (RootLevelFilesForm2 dlg = new RootLevelFilesForm2())
            {
                dlg.ShowDialog();
            }
        }

        /// <summary>
        /// Python calls this when it needs a folder for files found at the root level. Send is
        /// synchronous: it runs ProcessFolderForRootFolderFiles on the UI context and returns only
        /// when that handler is done. That is why the field read on the return line already holds
        /// the value the handler set.
        /// </summary>
        string OnFolderForRootFolderFiles(string rootFolderPath, string fileNames)
        {
            rootFolderPath = rootFolderPath.Replace(@"\\?\", "");

            // Cleared first so a path left over from an earlier call is never returned if the
            // handler does not set it.
            _folderForRootFolderFilesPath = string.Empty;

            formSynchronizationContext.Send(new SendOrPostCallback(ProcessFolderForRootFolderFiles),
                            new PyFolderForRootFolderFilesRec(rootFolderPath, fileNames));

            return _folderForRootFolderFilesPath;
        }

        /// <summary>
        /// The proxy lookup for the given URL is left entirely to BoxUtilObj.GetWebProxySettings2,
        /// which also decides the string format.
        /// </summary>
        string OnGetProxySettings(string url)
        {
            // get the system proxy
            return BelraTec.GalsaZo.BoxUtilObj.GetWebProxySettings2(url);
        }

        /// <summary>
        /// Reads the file's current attributes and changes only the System and Hidden bits, keeping
        /// all others. Example: Archive|Hidden (0x22) with isSystem true and isHidden false becomes
        /// 0x26 after the OR with System (0x04), then 0x24 (Archive|System) after clearing Hidden
        /// (0x02).
        /// </summary>
        void OnSetFileAttribute(string filePath, bool isSystem, bool isHidden)
        {
            // The long-path marker is removed so FileInfo and File.SetAttributes get a plain path.
            filePath = filePath.Replace(@"\\?\", "");

            FileInfo fileInfo1 = new FileInfo(filePath);
            FileAttributes attributes2 = fileInfo1.Attributes;

            if (isSystem)
                attributes2 |= FileAttributes.System;
            else
                attributes2 &= ~FileAttributes.System;

            if (isHidden)
                attributes2 |= FileAttributes.Hidden;
            else
                attributes2 &= ~FileAttributes.Hidden;

            File.SetAttributes(filePath, attributes2);
        }
        
        /// <summary>
        /// Reports the current process's working set, the physical memory in use, in bytes. It
        /// returns 0 only when no Process object is obtained.
        /// </summary>
        long OnGetProcessMemoryUsage()
        {
            Process process = Process.GetCurrentProcess();
            if (process != null) {
                return process.WorkingSet64;
            }
            return 0;
        }

        /// <summary>
        /// Builds a machine identifier from WMI. It concatenates the SerialNumber of every
        /// Win32_PhysicalMedia entry whose Tag contains PHYSICALDRIVE0. If that yields nothing, it
        /// uses the ProcessorId of every processor instead. WMI failures are logged and rethrown to
        /// the caller.
        /// </summary>
        string OnMachineUniqueIdentifierCallback()
        {
            string id = string.Empty;

            try
            {
                using (ManagementObjectSearcher mbs = new ManagementObjectSearcher("select * from Win32_PhysicalMedia where Tag like '%PHYSICALDRIVE0%'"))
                using (ManagementObjectCollection results = mbs.Get())
                foreach (ManagementObject mo in results)
                {

                    // Serial numbers can be absent on some media, so null values are skipped
                    // instead of being turned into text.
                    if (mo["SerialNumber"] != null)
                        id += mo["SerialNumber"].ToString();
                }

                // The processor fallback runs only when no disk serial was found. With two
                // processors reporting the same id, that id appears twice in the result.
                if (string.IsNullOrEmpty(id))
                {
                    using (ManagementObjectSearcher mbs = new ManagementObjectSearcher("select * from Win32_Processor"))
                    using (ManagementObjectCollection results = mbs.Get())
                    foreach (ManagementObject mo in results)
                    {
                        if (mo["ProcessorId"] != null)
                            id += mo["ProcessorId"].ToString();
                    }
                }

                // Trim removes only leading and trailing whitespace. Padding inside a serial, or
                // between concatenated values, stays.
                id = id.Trim();
            }
            catch( Exception e ) 
            { 
                LogException( e, "BelraTecForm::OnMachineUniqueIdentifierCallback() callback: ", "" );
                throw e;
            }

            return id;
        }

        /// <summary>
        /// Initializes the Python sync module. Both the engine and m_pyAppInitModule must be ready;
        /// otherwise it only logs which one is missing and returns without throwing. Registry and
        /// certificate errors are reported but do not stop it. Any error from the Python call is
        /// logged and rethrown.
        /// </summary>
        private void PyBoxInitialize(String app_name)
        {
            Py.GILState gstate = null;

            try
            {
                if (PythonEngine.IsInitialized && (m_pyAppInitModule != null))
                {
                    LogInfoEntry("BelraTecForm::PyBoxInitialize: python initialized. Call invoke method into python script.");

                    //
                    //
                    //  Pass any calls that are specific to OS up. BoxPython framework is common for both Mac and Windows
                    if(_pyGetOSSpecificsCallback == null)
                        _pyGetOSSpecificsCallback = new PyGetOSSpecificsCallback(OnGetOSSpecifics);

                    // 0 tells Python not to reset. A non-zero ClearCache value is passed on as-is;
                    // a registry value of 2, for example, becomes Python int 2.
                    long reset_on_first_sync = 0;  // safe value for python - C# does not usually need to reset the cache
                    try
                    {
                        //
                        //  This may be set by the uninstaller to force clearing of the local cache on first sync after next login
                        //
                        int uiClearCache = BelraTec.GalsaZo.BoxUtilObj.GetBoxUserRegistryDWORD(
                        "RalleLin",
                        "", // no specific user
                        "ClearCache",
                        0 ); // default value

                        // Read-then-clear makes the reset happen on one start only. If writing 0
                        // back fails, the catch below logs it and reset_on_first_sync keeps the
                        // value already read.
                        if (uiClearCache != 0)
                        {
                            LogInfoEntry(string.Format("BelraTecForm::PyBoxInitialize: ClearCache Registry set to {0}. so set reset_on_first_sync flag to uiClearCache value from registry, and reset the registry flag", uiClearCache));
                            reset_on_first_sync = uiClearCache;

                            // reset the reg value after reading so we don't do this again
                            BelraTec.GalsaZo.BoxUtilObj.SetBoxUserRegistryDWORD(
                            "RalleLin",
                            "", // no specific user
                            "ClearCache",
                            0);
                        }
                    }
                    catch (Exception e)
                    {
                        LogAndReportException(e, "BelraTecForm::PyBoxInitialize: ", "Error when reading ClearCache Registry entry");
                    }

                    // Get Root Certificate data
                    var rootCADerString = "";
                    // A failed certificate export is only reported. Initialization goes on and
                    // passes whatever rootCADerString holds.
                    try
                    {
                        // exception if unable to create file, read certificates, etc.
                        rootCADerString = BoxUtilObj.ExportTrustedCARootCertficates();
                    }
                    catch (Exception e)
                    {
                        LogAndReportException(e, "BelraTecForm::PyBoxInitialize: ", "Error when exporting Trusted CA Root Certificates from the Windows Cert Store");
                    }

                    if(_pyLogMessageCallback == null)
                        _pyLogMessageCallback = new PyLogMessageCallback(OnPyLogMessage);

                    // The GIL is taken only after the registry and certificate work, so Python is
                    // not blocked while those run. It must be held before any Py objects are
                    // created, and the finally block releases it.
                    gstate = Py.GIL();

                    // The tuple order must match the parameters of the Python Initialize function:
                    // name, OS-specifics callback, log callback, reset flag, CA data.
                    using (PyString appname = new PyString(app_name))
                    using (PyInt bResetOnFirstSync = new PyInt(reset_on_first_sync))
                    using (PyString rootCADerData = new PyString(rootCADerString))
                    using (PyTuple initargs = new PyTuple( new PyObject[] { appname , 
                        PyObject.FromManagedObject(_pyGetOSSpecificsCallback),
                        PyObject.FromManagedObject(_pyLogMessageCallback),
                        bResetOnFirstSync,
                        rootCADerData } ))
                    using (PyObject ret = m_pyAppInitModule.InvokeMethod("Initialize", initargs))
                    {
                        if (ret == null)
                        {
                            LogErrorEntry("BelraTecForm::PyBoxInitialize: Python script Initialize returned null object");
                        }
                        else
                        {
                            // The Python result is turned into text and parsed as JSON. A Python
                            // None prints as "None" and is treated like an empty string. In that
                            // case, and when ret is null, the method returns normally without
                            // registering the callbacks.
                            string strJson = ((object)ret).ToString();
                            if (!String.IsNullOrEmpty(strJson) && strJson != "None")
                            {
                                // returned json string is not empty - return user container read from json
                                JContainer uContainer = JsonConvert.DeserializeObject<JContainer>(strJson);

                                string status = (string)GetValueFromJSONContainer(uContainer, "status");
                                // Only "success" leads to callback registration, which still runs
                                // under this GIL. Any other status throws
                                // PyEngineNotInitializedEx, which the outer catch logs and
                                // rethrows.
                                if (status == "success")
                                {
                                    SetupPyBoxCallbacks();
                                }
                                else
                                {
                                    // status success means success!
                                    string resultStr = (string)GetValueFromJSONContainer(uContainer, "status");
                                    throw new PyEngineNotInitializedEx(resultStr);
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (!PythonEngine.IsInitialized)
                        LogErrorEntry("Python was not initialized properly.");

                    if (m_pyAppInitModule == null)
                        LogErrorEntry("Python module WinAppInit is not loaded.");
                }

            }
            catch (Exception e)
            {
                LogException(e, "BelraTecForm::PyBoxInitialize: ", "Error on Invoke method");
                throw;
            }
            finally
            {
                // gstate stays null when the engine or module was not ready, because the GIL was
                // never taken then.
                if (gstate != null)
                    gstate.Dispose();
            }
        }

        /// <summary>
        /// Registers each C# delegate with its matching Python setter. Every delegate is created
        /// the first time only and kept in a form field, so later calls pass the same instance
        /// again. The method calls into Python without taking the GIL itself; PyBoxInitialize calls
        /// it while still holding the GIL.
        /// </summary>
        private void SetupPyBoxCallbacks()
        {
            //   Set callback function for python status update.
            if (_pyStatusUpdateCallback == null)
                _pyStatusUpdateCallback = new PyStatusUpdateCallback(OnPyStatusUpdate);

            m_pyAppInitModule.InvokeMethod("SetStatusUpdateCallback",
                             PyObject.FromManagedObject(_pyStatusUpdateCallback));

            //   Set callback function for python lockfile event.
            if (_pyLockFileCallback == null)
                _pyLockFileCallback = new PyLockFileCallback(OnPyLockFile);

            m_pyAppInitModule.InvokeMethod("SetLockFileCallback",
                             PyObject.FromManagedObject(_pyLockFileCallback));

            //   Set callback function for python unlockfile event.
            if (_pyUnlockFileCallback == null)
                _pyUnlockFileCallback = new PyUnlockFileCallback(OnPyUnlockFile);

            m_pyAppInitModule.InvokeMethod("SetUnlockFileCallback",
                                PyObject.FromManagedObject(_pyUnlockFileCallback));

            // user login
            if (_pyUserLoginCallback == null)
                _pyUserLoginCallback = new PyUserEventCallback(OnUserLogin);

            m_pyAppInitModule.InvokeMethod("SetUserLoginCallback",
                                PyObject.FromManagedObject(_pyUserLoginCallback));

            // user logout
            if (_pyUserLogoutCallback == null)
                _pyUserLogoutCallback = new PyUserEventCallback(OnUserLogout);

            m_pyAppInitModule.InvokeMethod("SetUserLogoutCallback",
                                PyObject.FromManagedObject(_pyUserLogoutCallback));


            // system callback
            if (_pyIsItemSystemCallback == null)
                _pyIsItemSystemCallback = new PyIsItemSystemCallback(OnIsItemSystem);

            m_pyAppInitModule.InvokeMethod("SetIsItemSystemCallback",
                                PyObject.FromManagedObject(_pyIsItemSystemCallback));

            // hidden callback
            if (_pyIsItemHiddenCallback == null)
                _pyIsItemHiddenCallback = new PyIsItemHiddenCallback(OnIsItemHidden);

            m_pyAppInitModule.InvokeMethod("SetIsItemHiddenCallback",
                                PyObject.FromManagedObject(_pyIsItemHiddenCallback));

            

            // file locked callback
            if (_pyIsItemLockedCallback == null)
                _pyIsItemLockedCallback = new PyIsItemLockedCallback(OnIsItemLocked);

            m_pyAppInitModule.InvokeMethod("SetIsItemLockedCallback",
                                PyObject.FromManagedObject(_pyIsItemLockedCallback));

            //  file deletion callback
            if (_pyDeleteItemCallback == null)
                _pyDeleteItemCallback = new PyDeleteItemCallback(DeleteItem);

            m_pyAppInitModule.InvokeMethod("SetDeleteItemCallback",
                                PyObject.FromManagedObject(_pyDeleteItemCallback));

            // MigrateSpecificUserWithNewAuthTokenCallback callback
            if (_pyMigrateSpecificUserWithNewAuthTokenCallback == null)
                _pyMigrateSpecificUserWithNewAuthTokenCallback = new PyMigrateSpecificUserWithNewAuthTokenCallback(MigrateSpecificUserWithNewAuthToken);

            m_pyAppInitModule.InvokeMethod("SetMigrateSpecificUserWithNewAuthTokenCallback",
                                PyObject.FromManagedObject(_pyMigrateSpecificUserWithNewAuthTokenCallback));

            //  folder location callback
            if (_pyDeskTopFolderDirectoryCallback == null)
                _pyDeskTopFolderDirectoryCallback = new PyDeskTopFolderDirectoryCallback(DeskTopFolderDirectory);

            m_pyAppInitModule.InvokeMethod("SetDeskTopFolderDirectoryCallback",
                                PyObject.FromManagedObject(_pyDeskTopFolderDirectoryCallback));

            // two way merge warning
            if (_pyTwoWayMergeWarningCallback == null)
                _pyTwoWayMergeWarningCallback = new PyTwoWayMergeWarningCallback(OnTwoWayMergeWarning);

            m_pyAppInitModule.InvokeMethod("SetTwoWayMergeWarningCallback",
                                PyObject.FromManagedObject(_pyTwoWayMergeWarningCallback));

            // user prompt for root files
            if (_pyFolderForRootFolderFilesCallback == null)
                _pyFolderForRootFolderFilesCallback = new PyFolderForRootFolderFilesCallback(OnFolderForRootFolderFiles);

            m_pyAppInitModule.InvokeMethod("SetFolderForRootFolderFilesCallback",
                                PyObject.FromManagedObject(_pyFolderForRootFolderFilesCallback));

            // StoreMasterSecret callback
            if (_pyEncryptAuthTokenCallback == null)
                _pyEncryptAuthTokenCallback = new PyEncryptAuthTokenCallback(OnPyEncryptAuthToken);

            m_pyAppInitModule.InvokeMethod("SetEncryptAuthTokenCallback",
                                PyObject.FromManagedObject(_pyEncryptAuthTokenCallback));

            // FetchMasterSecret callback
            if (_pyDecryptAuthTokenCallback == null)
                _pyDecryptAuthTokenCallback = new PyDecryptAuthTokenCallback(OnPyDecryptAuthToken);

            m_pyAppInitModule.InvokeMethod("SetDecryptAuthTokenCallback",
                                PyObject.FromManagedObject(_pyDecryptAuthTokenCallback));

            // proxy setting callback
            if (_pyGetProxySettingsCallback == null)
                _pyGetProxySettingsCallback = new PyGetProxySettingsCallback(OnGetProxySettings);

            m_pyAppInitModule.InvokeMethod("SetGetProxySettingsCallback",
                                PyObject.FromManagedObject(_pyGetProxySettingsCallback));

            // file attribute callback
            if (_pySetFileAttributeCallback == null)
                _pySetFileAttributeCallback = new PySetFileAttributeCallback(OnSetFileAttribute);

            m_pyAppInitModule.InvokeMethod("SetSetFileOSSpecificFileAttributeCallback",
                                PyObject.FromManagedObject(_pySetFileAttributeCallback));

            //  working_set memory callback
            if (_pyGetProcessMemoryUsageCallback == null)
                _pyGetProcessMemoryUsageCallback = new PyGetProcessMemoryUsageCallback(OnGetProcessMemoryUsage);

            m_pyAppInitModule.InvokeMethod("SetGetProcessMemoryUsageCallback",
                                PyObject.FromManagedObject(_pyGetProcessMemoryUsageCallback));

            // GetMachineInPhysicalOrVirtualMachineProcessor callback
            if (_pyMachineUniqueIdentifierCallback == null)
                _pyMachineUniqueIdentifierCallback = new PyMachineUniqueIdentifierCallback(OnMachineUniqueIdentifierCallback);

            m_pyAppInitModule.InvokeMethod("SetMachineUniqueIdentifierCallback",
                                PyObject.FromManagedObject(_pyMachineUniqueIdentifierCallback));
        }

        /// <summary>
        /// Calls the Python Login function with login, password and ticket in that order and
        /// returns the parsed JSON. It returns null when the engine or module is not ready, when
        /// Python returns null, an empty string or "None", or when any exception occurs, since the
        /// catch logs and swallows it. The status field is not checked here, so callers must check
        /// it themselves.
        /// </summary>
        private JContainer PyBoxLogin(string login, string password, string ticket)
        {
            JContainer uContainer = null;
            
            Py.GILState gstate = null;

            try
            {
                if (PythonEngine.IsInitialized && (m_pyAppInitModule != null))
                {
                    LogInfoEntry("BelraTecForm::PyBoxLogin: python initialized. Call invoke method into python script.");
                   
                    
                    gstate = Py.GIL();

                    using (PyString email = new PyString(login))
                    using (PyString pass = new PyString(password))
                    using (PyString tik = new PyString(ticket))
                    using (PyTuple loginargs = new PyTuple( new PyObject[] {email, pass, tik }))
                    using (PyObject ret = m_pyAppInitModule.InvokeMethod("Login", loginargs))
                    {
                        if (ret == null)
                        {
                            LogErrorEntry("BelraTecForm::PyBoxLogin: Python script Login returned null object");
                        }
                        else
                        {
                            string strJson = ((object)ret).ToString();
                            if (!String.IsNullOrEmpty(strJson) && strJson != "None")
                            {
                                // returned json string is not empty - return user container read from json

                                uContainer = JsonConvert.DeserializeObject<JContainer>(strJson);
                            }
                        }
                    }
                }
                else
                {
                    if (!PythonEngine.IsInitialized)
                        LogErrorEntry("Python was not initialized properly.");

                    if (m_pyAppInitModule == null)
                        LogErrorEntry("Python module WinAppInit is not loaded.");
                }

            }
            catch (Exception e)
            {
                // Exceptions are not rethrown; the caller sees only a null container.
                LogException(e, "BelraTecForm::PyBoxLogin: ", "Error on Invoke method");
            }
            finally
            {
                if (gstate != null)
                    gstate.Dispose();
            }

            return uContainer;
        }

        /// <summary>
        /// Sends sync settings to the Python SetCurrentSyncSettings function. Every key and value
        /// becomes a Python string in a dict, passed as the single positional argument. A
        /// non-"success" status throws, but the catch in this method logs it, so the caller is
        /// never told of the failure. A null settings dictionary fails in the foreach and is caught
        /// the same way.
        /// </summary>
        private void PyBoxSetSyncSettings( Dictionary<string, string> settings )
        {
            LogInfoEntry("BelraTecForm::PyBoxSetSyncSettings().");

            Py.GILState gstate = null;

            try
            {
                if (PythonEngine.IsInitialized && (m_pyAppInitModule != null))
                {
                    // we are in the main thread, get the lock to install a thread state,
                    // so we can execute the python methods.
                    gstate = Py.GIL();
                    

                    using (PyDict pysettings = new PyDict())
                    {
                        //  Create a python dictionary from the settings passed in
                        foreach (var entry in settings)
                        {
                            pysettings.SetItem(new PyString(entry.Key), new PyString(entry.Value));
                        }

                        // Wrapping the dict in a one-element tuple makes Python receive it as one
                        // argument, not as keyword expansion.
                        using(PyTuple loginargs = new PyTuple( new PyObject[] { pysettings } ))
                        {

                            LogInfoEntry("BelraTecForm::PyBoxSetSyncSettings(): calling SetCurrentSyncSettings() in python...");

                            using (PyObject ret = m_pyAppInitModule.InvokeMethod("SetCurrentSyncSettings", loginargs))
                            {
                                if (ret == null)
                                {
                                    LogErrorEntry("BelraTecForm::PyBoxSetSyncSettings: Python SetCurrentSyncSettings() returned a null object");
                                }
                                else
                                {
                                    string strJson = ((object)ret).ToString();
                                    // A null result, an empty string or "None" is accepted
                                    // silently; only a JSON status other than "success" counts as
                                    // an error.
                                    if (!String.IsNullOrEmpty(strJson) && strJson != "None")
                                    {
                                        var uContainer = JsonConvert.DeserializeObject<JContainer>(strJson);

                                        string status = (string)GetValueFromJSONContainer(uContainer, "status");
                                        if (status != "success")
                                        {
                                            // status success means success!
                                            string resultStr = (string)GetValueFromJSONContainer(uContainer, "status");
                                            throw new Exception(resultStr);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (!PythonEngine.IsInitialized)
                        LogErrorEntry("Python was not initialized properly.");

                    if (m_pyAppInitModule == null)
                        LogErrorEntry("Python module WinAppInit is not loaded.");
                }

            }
            catch (Exception e)
            {
                LogException(e, "BelraTecForm::PyBoxSetSyncSettings: ", "Error on Invoke method");
            }
            finally
            {
                // The completion message is logged only when the GIL was taken, that is, only when
                // the Python call was actually attempted.
                if (gstate != null)
                {
                    gstate.Dispose();

                    LogInfoEntry("BelraTecForm::PyBoxSetSyncSettings(): done calling SetCurrentSyncSettings() in python...");
                }
            }
        }

        /// <summary>
        /// Passes login, auth token, root folder path and a dict of user settings to the Python
        /// SetLegacyUser function and returns the parsed JSON. The container is assigned before the
        /// status check. So for a response like {"status":"failed"} the thrown exception is caught
        /// and logged, and the caller still gets that container back. It returns null when nothing
        /// was parsed or the call failed earlier.
        /// </summary>
        private JContainer PyBoxSetLegacyUser(string login, string auth_token, string root_folder_path, Dictionary<string, string> user_settings)
        {
            Py.GILState gstate = null;

            JContainer uContainer = null;

            try
            {
                if (PythonEngine.IsInitialized && (m_pyAppInitModule != null))
                {
                    LogInfoEntry("BelraTecForm::PyBoxSetLegacyUser().");

                    gstate = Py.GIL();

                    using (PyString login1 = new PyString(login))
                    using (PyString authToken = new PyString(auth_token))
                    using (PyString rootFolderPath = new PyString(root_folder_path))
                    using (PyDict userSettings = new PyDict())
                    {
                        //  Create a python dictionary from the settings passed in
                        foreach (var entry in user_settings)
                        {
                            // Keys go through the SetItem overload that takes a C# string key;
                            // values are wrapped as Python strings.
                            userSettings.SetItem(entry.Key, new PyString(entry.Value));
                        }

                        using (PyTuple loginargs = new PyTuple(new PyObject[] { login1, authToken, rootFolderPath, userSettings }))
                        {

                            using (PyObject ret = m_pyAppInitModule.InvokeMethod("SetLegacyUser", loginargs))
                            {
                                if (ret == null)
                                {
                                    LogErrorEntry("BelraTecForm::PyBoxSetLegacyUser: Python SetLegacyUser() returned a null object");
                                }
                                else
                                {
                                    string strJson = ((object)ret).ToString();
                                    if (!String.IsNullOrEmpty(strJson) && strJson != "None")
                                    {
                                        uContainer = JsonConvert.DeserializeObject<JContainer>(strJson);

                                        string status = (string)GetValueFromJSONContainer(uContainer, "status");
                                        if (status != "success")
                                        {
                                            // status success means success!
                                            string resultStr = (string)GetValueFromJSONContainer(uContainer, "status");
                                            throw new Exception(resultStr);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (!PythonEngine.IsInitialized)
                        LogErrorEntry("Python was not initialized properly.");

                    if (m_pyAppInitModule == null)
                        LogErrorEntry("Python module WinAppInit is not loaded.");
                }

            }
            catch (Exception e)
            {
                LogException(e, "BelraTecForm::PyBoxSetSyncSettings: ", "Error on Invoke method");
            }
            finally
            {
                if (gstate != null)
                {
                    gstate.Dispose();
                }
            }

            return uContainer;
        }

     
        /// <summary>
        /// Asks Python for one setting of the current user's service. The GIL is held only around
        /// PyBoxInvoke; the JSON is read after it is released. For
        /// {"status":"success","value":"on"} it returns "on". Any other status is logged and thrown
        /// as BoxPyMethodFailedEx, which this method does not catch.
        /// </summary>
        private string PyBoxGetCurrentUserServiceSetting(string settingName)
        {
            JContainer retVal;
            using (Py.GIL())
            {
                retVal = PyBoxInvoke("GetCurrentUserServiceSetting", new PyString(settingName));
            }
            LogDebugEntry(string.Format("GetCurrentUserServiceSetting returned: {0}",
                    retVal));

            string status = (string)GetValueFromJSONContainer(retVal, "status");

            if (status == "success")
            {
                string settingValue = (string)GetValueFromJSONContainer(retVal, "value");

                return settingValue;
            }
            else
            {
                string errorMsg = string.Format("GetCurrentUserServiceSetting returned failure: {0}",
                            retVal);
                LogErrorEntry(errorMsg);
                throw new BoxPyMethodFailedEx(errorMsg);
            }

        }
        /// <summary>
        /// Builds the NetSparkle appcast URL. The prefix comes from the auto_update_url_prefix app
        /// setting; if reading the config throws, the error is reported and the built-in prefix is
        /// used. The process bitness picks the file: IntPtr.Size 8 gives Win64.xml and 4 gives
        /// Win32.xml, so prefix P yields "P/static/sync/updates/windows/Win64.xml" in a 64-bit
        /// process.
        /// </summary>
        private string GetSparkleAppcastUrl()
        {
            // Initialize on pre value
            string appcast_prefix = "https://updates.example";

            BoxConfigManager appConfig;
            try
            {
                appConfig = BoxConfigManager.CreateBoxConfigManager(BelraTec.GalsaZo.BoxUtilObj.GetBoxAppConfigPath("RalleLin"));
                appcast_prefix = appConfig.AppSettings["auto_update_url_prefix"];
            }
            catch(Exception e)
            {
                LogAndReportException(e,"BelraTecForm::GetNetSparkleAppcastURL: ", "Unable to get the auto-update url prefix from the config file");
            }

            var numberOfBits = (System.IntPtr.Size * 8);

            string appcastURL = string.Format("{0}/static/sync/updates/windows/Win{1}.xml",
                appcast_prefix, numberOfBits);

            LogDebugEntry(string.Format("BelraTecForm::GetSparkleAppCastURL: SparkleAppCastURL: {0}",
                appcastURL));

            return appcastURL;
        }

        private void CloseBeforeStartingUpdate()
        {
            // Hands off to CloseForm; what the false argument controls is decided there.
            CloseForm( false );
        }

        /// <summary>
        /// Picks the newest appcast item that CompareTo ranks above the current best and whose
        /// version does not exceed the server's newVersion. The search starts from a placeholder
        /// carrying the installed version, so if nothing qualifies that placeholder is returned,
        /// not null. Null comes back for an empty list, when the server version is unavailable, or
        /// on any exception. Example: installed 4.0.1, server 4.0.3, items 4.0.4, 4.0.2, 4.0.3 in
        /// that order: 4.0.4 is over the cap, 4.0.2 is taken, then 4.0.3 replaces it.
        /// </summary>
        private NetSparkleAppCastItem BestValidUpdateInAppcast( List<NetSparkleAppCastItem> appCastItems, NetSparkleConfiguration config)
        {
            //  if there are no updates - we need to update to nothing
                if (appCastItems.Count == 0)
                {
                    LogDebugEntry("BelraTecForm::BestValidUpdateInAppcast: no appcast items, nothing to upgrade");
                    return null;
                }

                try
                {
                    //  Get the version that the server determined is the correct one for this client
                    //      if there is a problem getting it - return null
                    BoxPyMethods.VersionsReturnedValues vrv = null;
                    try
                    {
                        // On failure vrv stays null and the check below turns that into "nothing
                        // to upgrade".
                        BoxPyMethods.Current.GetAppsMeVersions(out vrv);
                    }
                    catch(Exception e)
                    {
                        LogAndReportException(e,"BelraTecForm::BestValidVersionInAppCast: ", "Unable to get version setting from GetAppsMeVersions, nothing to upgrade");
                    }
                    if(vrv == null)
                    {
                        LogDebugEntry("BelraTecForm::BestValidVersionInAppCast: unable to get version setting from GetAppsMeVersions, nothing to upgrade");
                        return null;
                    }

                    LogDebugEntry(string.Format("BelraTecForm::BestValidVersionInAppCast: newVersion = {0}, try to find matching version in appcast",
                        vrv.newVersion));
                    // System.Version throws on a malformed string; the outer catch then logs it
                    // and returns null. The same applies to item versions in the loop.
                    var version = new System.Version(vrv.newVersion);

                    NetSparkleAppCastItem best = new NetSparkleAppCastItem();
                    best.Version = config.InstalledVersion;

                    //  if the version that is better than current and better than best yet is <= the version server wants, then use that one
                    foreach (NetSparkleAppCastItem item in appCastItems)
                    {
                        if (item.CompareTo(best) > 0)
                        {
                            if(new System.Version(item.Version) <= version )
                            {
                                LogDebugEntry("BelraTecForm::BestValidVersionInAppCast: found a matching version");
                                best = item;
                            }
                        }
                    }

                    return best;
                }
                catch (Exception e)
                {
                    LogException(e, "BestValidUpdateInAppcast", "Exception");
                    return null;
                }
        }

        /// <summary>
        /// Shows the outcome of an update check. NoUpdate shows an information box. NetworkError
        /// and ErrorInstalling share one path that differs only in the log text, and end in a
        /// modeless AutoUpdateFailureForm. Other enum values show nothing.
        /// </summary>
        private void AfterUpdateDisplayMessageBox(AfterUpdateMessageBoxType afterUpdateMessageBoxType)
        {
            switch (afterUpdateMessageBoxType)
            {
                case AfterUpdateMessageBoxType.NoUpdate:
                    
                    string msg = String.Format(MessageStr.SYNC_IS_UP_TO_DATE, s_strBelraTecAppName);
                    ShowMessageBox(msg, s_strBelraTecAppName, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);                    
                    break;

                
                case AfterUpdateMessageBoxType.NetworkError:
                case AfterUpdateMessageBoxType.ErrorInstalling:

                    if(afterUpdateMessageBoxType == AfterUpdateMessageBoxType.NetworkError)
                        LogInfoEntry("BelraTecForm::AfterUpdateDisplayMessageBox: Error downloading Desktop Sync update");
                    else
                        LogInfoEntry("BelraTecForm::AfterUpdateDisplayMessageBox: Error updating Desktop Sync");
                   
                    AutoUpdateFailureForm form = new AutoUpdateFailureForm();
                    // Both format arguments are the app name, and the link text gets the company
                    // name.
                    form.FormMainLabel = String.Format(MessageStr.SYNC_UPDATE_FAILED,
                        s_strBelraTecAppName,
                        s_strBelraTecAppName);
                    form.FormLinkLable = String.Format( MessageStr.SYNC_UPDATE_FAILED_DOWNLOAD_LINK_TEXT, s_strBoxCompanyName);

                    // incase the url has changed , update it here
                    if(!String.IsNullOrEmpty(m_urlRalleLinDownloadURL))
                        form.RalleLinDownloadURL = m_urlRalleLinDownloadURL;
                    form.Show();
                    break;
            }
        }

		
    }
}
