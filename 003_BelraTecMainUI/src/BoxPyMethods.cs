/*
 * Connects the UI to functions in a loaded Python module through Python.NET. Each public wrapper
 * takes the GIL, packs its arguments into a PyTuple and calls InvokePyMethod. InvokePyMethod
 * serializes callers on the shared Current instance, calls the named function and parses its
 * string result as JSON. A result whose "status" is not "success" becomes a BoxPyMethodFailedEx,
 * and the getters then read fields with GetValueFromJSONContainer. BoxPyModule is static state
 * that must be set before any call.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.Win32;
using System.Security.Principal;
using Python.Runtime;
using BelraTec.GalsaZo;

namespace BelraTec.MainUI
{
    class BoxPyMethods
    {
        /// <summary>
        /// Shared by all instances and null until assigned; InvokePyMethod throws while it is null.
        /// </summary>
        private static PyObject _boxPyModule = null;
        public static PyObject BoxPyModule
        {
            set
            {
                _boxPyModule = value;
            }
            get
            {
                return _boxPyModule;
            }
        }

        private static BoxPyMethods _defaultInstance;

        /// <summary>
        /// Builds the instance on first access and returns the same one afterwards. The lock in
        /// InvokePyMethod only serializes callers that go through this one instance.
        /// </summary>
        public static BoxPyMethods Current
        {
            get
            {
                return (_defaultInstance == null) ? _defaultInstance = new BoxPyMethods() : _defaultInstance;
            }
        }

        private void LogEntry(BoxLogger.LoggingLevels level, string msg)
        {
            // Goes to BelraTecForm instead of the class logger, as the trailing note explains.
            BelraTecForm.LogEntry(level, "BoxPyMethods: " + msg, true);  //can't use s_logger: the exception will get caught by the catch handler which calls LogException() and the program will hang.
        }

        private void LogException(Exception ex)
        {
            BelraTecForm.LogEntry(BoxLogger.LoggingLevels.Exception, "BoxPyMethods::Exception: " + ex.Message + ", Source: " + ex.Source + ", StackTrace: " + ex.StackTrace, true);  //can't use s_logger: the exception will get caught by the catch handler which calls LogException() and the program will hang.
        }

        /// <summary>
        /// Get the value of a key from a Json Container
        /// </summary>
        /// <System.requires> jsonContainer != null </System.requires>
        /// <System.requires> key != null </System.requires>
        /// <System.returns> Value of type JValue.Value </System.returns>
        private object GetValueFromJSONContainer(JContainer jsonContainer, object key)
        {
            // Null is returned for a null container, a missing key, an object value, or any
            // exception.
            object jValue = null;

            if (jsonContainer == null) { return jValue; }

            try
            {
                JToken value = jsonContainer[key];
                // Arrays also pass this test but fail the JValue cast below, so they are logged
                // and give null. Example: {"status":"success"} with key "status" yields "success".
                // A JSON integer comes back as a long.
                if ((value != null) && (value.Type != JTokenType.Object))
                {
                    jValue = ((JValue)jsonContainer[key]).Value;
                }
            }
            catch (Exception ex) { LogException(ex); }
            return jValue;
        }

        /// <summary>
        /// Get the value of a key from a Json Container using keyChain as path to key
        /// </summary>
        /// <System.requires> jsonContainer != null </System.requires>
        /// <System.requires> keyChain != null </System.requires>
        /// <System.returns> Value of type JValue.Value </System.returns>
        private object GetValueFromJSONContainerUsingKeyChain(JContainer jsonContainer, object[] keyChain)
        {
            object jValue = null;
            try
            {
                JContainer container = jsonContainer;
                int keyChainLen = keyChain.Length;
                // An empty keyChain makes this -1, so the loop is skipped and keyChain[-1] throws,
                // which the catch turns into null.
                int keyChainLen_Minus_1 = keyChainLen - 1;
                // Walks every key but the last, stepping only into object values. Example: keys
                // {"a","b"} on {"a":{"b":5}} step into a and then read b as 5. If a held 3, the
                // walk stops and null is returned.
                for (int k = 0; k < keyChainLen_Minus_1; k++)
                {
                    object key = keyChain[k];
                    // A missing key gives null here, so value.Type throws and the result is a
                    // logged null.
                    JToken value = container[key];
                    if (value.Type == JTokenType.Object)
                    {
                        container = value as JContainer;
                    }
                    else
                    {
                        container = null;
                        break;
                    }
                }

                if (container != null)
                {
                    JToken value = container[keyChain[keyChainLen_Minus_1]];
                    if (value.Type != JTokenType.Object)
                    {
                        jValue = ((JValue)value).Value;
                    }
                }
            }
            catch (Exception ex) { LogException(ex); }

            return jValue;
        }

        /// <summary>
        /// Invoke a Python method from the Box Python module
        /// </summary>
        /// <System.requires> methodName != null </System.requires>
        /// <System.requires> params != null </System.requires> 
        /// <System.returns> Json object </System.returns>
        public JContainer InvokePyMethod(string methodName, PyTuple @params)
        {
            // Serializes all calls through the single instance so only one thread drives the
            // Python module at a time. The callers hold the Python lock, and the call that holds
            // this lock needs the Python lock to finish, so it is let go while waiting here.
            IntPtr threadState = PythonEngine.BeginAllowThreads();
            lock (this)
            {
                PythonEngine.EndAllowThreads(threadState);
                // Both checks throw before the GIL is taken, so no Python call is attempted.
                if (PythonEngine.IsInitialized == false)
                {
                    LogEntry(BoxLogger.LoggingLevels.Exception, "Python Engine was not initialized properly.");
                    throw new PyEngineNotInitializedEx();
                }
                if (BoxPyMethods.BoxPyModule == null)
                {
                    LogEntry(BoxLogger.LoggingLevels.Exception, "Box python module WinAppInit is not loaded.");
                    throw new BoxPyModuleNotLoadedEx();
                }

                JContainer jsonObject = null;

                // Taken again because the caller's GIL was released and restored around the lock
                // wait. It is disposed in the finally block.
                Py.GILState gs = Py.GIL();

                try
                {
                    // using releases the Python result object once its text has been read.
                    using (PyObject bpyFuncRes = BoxPyModule.InvokeMethod(methodName, @params))
                    {
                        if (bpyFuncRes != null)
                        {
                            string jsonStr = bpyFuncRes.ToString();

                            // Python None stringifies to "None". That case and an empty string
                            // leave jsonObject null and return null without error.
                            if (!String.IsNullOrEmpty(jsonStr) && jsonStr != "None")
                            {
                                // JContainer accepts either a JSON object or a JSON array.
                                jsonObject = JsonConvert.DeserializeObject<JContainer>(jsonStr);

                                // A missing status reads as null and counts as a failure. A
                                // non-string status fails the cast and is logged and rethrown by
                                // the catch below.
                                string jvalue = (string)GetValueFromJSONContainer(jsonObject, "status");
                                if (jvalue != "success")
                                {
                                    // Takes the first non-empty value of details, description,
                                    // code, and finally the status text itself. Example:
                                    // {"status":"error","code":404} has neither text field, so the
                                    // message becomes "404".
                                    string failMsg = string.Empty;
                                    if (String.IsNullOrEmpty(failMsg)) 
                                    {   failMsg = (string)GetValueFromJSONContainer(jsonObject, "details");    }
                                    if (String.IsNullOrEmpty(failMsg)) 
                                    {   failMsg = (string)GetValueFromJSONContainer(jsonObject, "description");    }
                                    // Convert.ToString turns a missing code into an empty string,
                                    // so the next check still falls back to the status.
                                    if (String.IsNullOrEmpty(failMsg)) 
                                    {   failMsg = Convert.ToString(GetValueFromJSONContainer(jsonObject, "code"));   }
                                    if (String.IsNullOrEmpty(failMsg)) 
                                    {   failMsg = jvalue;   }

                                    throw new BoxPyMethodFailedEx(failMsg);
                                }
                            }
                        }
                        else
                        {
                            // No exception is thrown here; jsonObject stays null and null is
                            // returned.
                            LogEntry(BoxLogger.LoggingLevels.Exception, "Python " + methodName + " returned a null object");
                        }
                    }

                    return jsonObject;
                }
                catch (Exception ex)
                {
                    LogException(ex);
                    // throw; keeps the original stack trace after logging.
                    throw;
                }
                finally
                {
                    // Runs on success and on failure alike, after the return value is computed.
                    LogEntry(BoxLogger.LoggingLevels.Info, "Done calling python InvokeMethod().");
                    if (gs != null)
                    {
                        gs.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Holds the three strings that GetAppsMeVersions reads. A key absent from the JSON leaves
        /// its field null.
        /// </summary>
        public class VersionsReturnedValues
        {
            public string newVersion;
            public string downloadUrl;
            public string checksum;
        }

        /// <summary>
        /// Locks the file
        /// </summary>
        public void LockFile(string filePath, bool preventDownload, long duration)
        {
            LogEntry(BoxLogger.LoggingLevels.Info, "LockFile(): " + filePath);
            // The GIL must be held while the Python argument objects are built. InvokePyMethod
            // lets it go only while waiting for its lock.
            using (Py.GIL())
            using (PyTuple pyParams = new PyTuple(
                                new PyObject[]
                                { 
                                    new PyString(filePath), 
                                    preventDownload ? (PyInt)new PyInt(1) : new PyInt(0),
                                    new PyInt(duration) 
                                }))
            {
                // The boolean is sent as the integer 1 or 0. The JSON result is discarded, so
                // failures arrive only as exceptions.
                InvokePyMethod("LockFile", pyParams);
            }
        }//...LockFile()...

        /// <summary>
        /// Unlocks the file
        /// </summary>
        public void UnlockFile(string filePath)
        {
            LogEntry(BoxLogger.LoggingLevels.Info, "UnlockFile(): " + filePath);
            using (Py.GIL())
            using (PyTuple pyParams = new PyTuple(new PyObject[] { new PyString(filePath) }))
            {
                // Only a failure status matters; the returned JSON is ignored.
                InvokePyMethod("UnlockFile", pyParams);
            }
        }//...UnlockFile()...

        public void GetLockInfo(string filePath, out bool isLocked, out bool isDownloadable, out int lockOwnerID, out string lockOwnerName, out DateTime lockedOn, out DateTime expireOn)
        {
            // Defaults are set first so every out parameter has a value when the Python call
            // returns null.
            isLocked = false;
            isDownloadable = false;
            lockOwnerID = -1;
            lockOwnerName = "";
            lockedOn = BoxUtilObj.FromUnixTime(0);
            expireOn = BoxUtilObj.FromUnixTime(0);

            LogEntry(BoxLogger.LoggingLevels.Info, "GetLockInfo(): " + filePath);
            using (Py.GIL())
            using (PyTuple pyParams = new PyTuple(new PyObject[] { new PyString(filePath) }))
            {
                JContainer jsonFileLock = InvokePyMethod("GetLockInfo", pyParams);
                if (jsonFileLock != null)
                {
                    try
                    {
                        // Unboxing to bool throws if the key is missing or not a boolean. Such
                        // errors are logged and rethrown.
                        isLocked = (bool)GetValueFromJSONContainer(jsonFileLock, "isLocked");
                        isDownloadable = (bool)GetValueFromJSONContainer(jsonFileLock, "isDownloadable");
                        // A missing userID makes ToString throw. A value that doesn't parse leaves
                        // lockOwnerID at 0 from TryParse, not -1.
                        int.TryParse(GetValueFromJSONContainer(jsonFileLock, "userID").ToString(), out lockOwnerID);
                        lockOwnerName = (string)GetValueFromJSONContainer(jsonFileLock, "userName");
                        long ticks = 0;
                        // The cast needs lockedOn to arrive as a JSON string; a JSON number fails
                        // the cast and throws. An unparsable string leaves ticks at 0, the same
                        // input used for the defaults.
                        long.TryParse((string)GetValueFromJSONContainer(jsonFileLock, "lockedOn"), out ticks);
                        lockedOn = BoxUtilObj.FromUnixTime(ticks);
                        // TryParse writes its own result anyway, so an unparsable expireOn also
                        // gives 0.
                        ticks = 0;
                        long.TryParse((string)GetValueFromJSONContainer(jsonFileLock, "expireOn"), out ticks);
                        expireOn = BoxUtilObj.FromUnixTime(ticks);
                    }
                    catch (Exception ex) { LogException(ex); throw; }
                }
            }
        }//...GetLockInfo()...
        
        public void GetShareLink(string itemPath, out string sharedLink, out string directLink)
        {
            // Both links start empty, but keys missing below overwrite them with null.
            sharedLink = directLink = "";
            LogEntry(BoxLogger.LoggingLevels.Info, "GetShareLink(): " + itemPath);
            using (Py.GIL())
            using (PyTuple pyParams = new PyTuple(new PyObject[] { new PyString(itemPath) }))
            {
                JContainer jsonLinks = InvokePyMethod("GetShareLink", pyParams);
                if (jsonLinks != null)
                {
                    try
                    {
                        sharedLink = (string)GetValueFromJSONContainer(jsonLinks, "sharedLink");
                        directLink = (string)GetValueFromJSONContainer(jsonLinks, "directLink");
                    }
                    catch (Exception ex) { LogException(ex); throw; }
                }
            }
        }//...GetShareLink()...

        public void GetAppsMeVersions(out VersionsReturnedValues versionsReturnedValues)
        {
            LogEntry(BoxLogger.LoggingLevels.Info, "GetAppsMeVersions()");
            // Created before the call so the caller gets an object with null fields when the
            // result is null.
            versionsReturnedValues = new VersionsReturnedValues();
            JContainer jsonParams = null;
            
            using (Py.GIL())
            using (PyTuple pyParams = new PyTuple())
            {
                jsonParams = InvokePyMethod("GetAppsMeVersions", pyParams);
            }

            // Parsing happens after the GIL block ends, since reading the JSON is plain .NET work.
            if (jsonParams != null)
            {
                try
                {
                    versionsReturnedValues.newVersion = (string)GetValueFromJSONContainer(jsonParams, "version");
                    versionsReturnedValues.downloadUrl = (string)GetValueFromJSONContainer(jsonParams, "download_url");
                    versionsReturnedValues.checksum = (string)GetValueFromJSONContainer(jsonParams, "checksum");
                }
                catch (Exception ex) { LogException(ex); throw; }
            }
            
        }//...GetAppsMeVersions()...
    }//class BoxPyMethods...
}//namespace BelraTec.MainUI...
