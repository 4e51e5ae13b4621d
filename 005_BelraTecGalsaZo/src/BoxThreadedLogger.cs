/*
 * Moves log writes off the callers' threads. LogEntry queues a record stamped with its call time
 * and signals a worker thread, which swaps out the queue under a lock and writes each record
 * through the wrapped BoxLogger. Terminate signals a stop event, after which the worker drains the
 * queue again and exits, and Terminate can optionally wait for that. Failures fall back to a
 * direct BoxLogger entry, then to the Windows event log.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace BelraTec.GalsaZo
{
    public class BoxThreadedLogger
    {
        BoxLogger _logger;
        Thread _loggerThread;
        Object _lock = new Object();
        List<LogRec> _messageLogs = new List<LogRec>();
        AutoResetEvent _hasMessageEvent = new AutoResetEvent(false);
        EventWaitHandle _stoppedEvent = new EventWaitHandle(false, EventResetMode.ManualReset);

        public BoxThreadedLogger(BoxLogger logger)
        {
            _logger = logger;
            if (_logger != null)
            {
                // No worker is started for a null logger. The thread is a foreground thread, so
                // the process stays alive until Terminate lets it finish.
                _loggerThread = new Thread(doWork);
                _loggerThread.Start();
            }
        }

        public void LogEntry(BoxLogger.LoggingLevels logLevel, string logData, bool bAddPrefix =true)
        {
            // this function should not throw an exception.  put a try block around it
            try
            {
                lock (_lock)
                {
                    // The time is taken here, so entries show when they were queued rather than
                    // when they were written.
                    _messageLogs.Add(new LogRec(logLevel, logData, DateTime.Now, bAddPrefix));
                    _hasMessageEvent.Set();
                }
            }
            catch
            {
                try
                {
                    _logger.LogEntry(BoxLogger.LoggingLevels.error, "uncaught exception in LogEntry", bAddPrefix);
                }
                catch
                {
                    try
                    {
                        System.Diagnostics.EventLog.WriteEntry("RalleLin", "uncaught exception in LogEntry");
                    }
                    catch { }
                }
            }
        }

        private class LogRec
        {
            public DateTime logTime;
            public BoxLogger.LoggingLevels logLevel = BoxLogger.LoggingLevels.info;
            public string logData = String.Empty;
            public bool bAddPrefix = true;

            public LogRec(BoxLogger.LoggingLevels logLevel, string logData, DateTime logTime, bool bAddPrefix = true)
            {
                this.logLevel = logLevel;
                this.logData = logData;
                this.logTime = logTime;
                this.bAddPrefix = bAddPrefix;
            }
        }

        private void doWork()
        {
            List<LogRec> messagesToLog = null;
            var numWaitHandles = 2;
            var currWaitHandles = 0;
            var whichIsSignaled = 0;
            var handles = new EventWaitHandle[numWaitHandles];
            handles[0] = _hasMessageEvent;
            handles[1] = _stoppedEvent;

            // WaitAny returns 0 for a message and 1 for stop. After stop, currWaitHandles goes
            // from 0 to 1 and the loop drains the queue; it then skips the wait, goes to 2, drains
            // again and exits. That second pass picks up records queued while the first pass was
            // writing.
            while (currWaitHandles < numWaitHandles)
            {
                try
                {
                    if (0 == currWaitHandles)
                        whichIsSignaled = EventWaitHandle.WaitAny(handles);
                    if (1 == whichIsSignaled)
                        currWaitHandles++;

                    // need to move data to local list so the locked region is not so big
                    lock (_lock)
                    {
                        // Swapping in a fresh list keeps the lock short, and resetting the event
                        // discards a signal that this drain already covers.
                        messagesToLog = _messageLogs;
                        _messageLogs = new List<LogRec>();
                        _hasMessageEvent.Reset();
                    }

                    foreach (var logRec in messagesToLog)
                    {
                        _logger.LogEntry(logRec.logLevel, logRec.logData, logRec.logTime, logRec.bAddPrefix);
                    }
                }
                catch 
                {
                    try
                    {
                        _logger.LogEntry(BoxLogger.LoggingLevels.error, "uncaught exception in Log DoWork", true);
                    }
                    catch
                    {
                        try
                        {
                            System.Diagnostics.EventLog.WriteEntry("RalleLin", "uncaught exception in Log DoWork");
                        }
                        catch { }
                    }
                }
            }
        }

        public void Terminate(bool waitUntilTerminated)
        {
            _stoppedEvent.Set();
            if (waitUntilTerminated && _loggerThread != null)
            {
                _loggerThread.Join();
            }
        }
    }
}
