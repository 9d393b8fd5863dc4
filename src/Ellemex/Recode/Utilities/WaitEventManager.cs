/*
 * Uses a named system event as an ownership marker: the first caller to create the event with a
 * given name holds it, and later callers find that it already exists. WaitOnOthers retries
 * creation until it succeeds or its timeout passes. LockForever keeps a successful holder in a
 * static list so the name stays held, and WaitOnOthersToFinish waits and then releases at once.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;

namespace Ellemex.Recode.Utilities
{
    public class WaitEventManager : IDisposable
    {
        /// <summary>
        /// Holders added here keep their handles open, so their names stay owned while they remain
        /// in the list.
        /// </summary>
        private static ObservableCollection<WaitEventManager> _allWaitHandles = new ObservableCollection<WaitEventManager>();
        public static ObservableCollection<WaitEventManager> AllWaitHandles {get => _allWaitHandles; set => _allWaitHandles = value;}
        private EventWaitHandle _eventWaitHandle;
        private string _waitEventName;
        private bool _eventCreated;
        private bool _disposed;
        public bool EventCreated
        {
            get => _eventCreated;
            set => _eventCreated = value;
        }

        public WaitEventManager(string waitEventName)
        {
            _waitEventName = waitEventName;
        }
        // משתנה שילוחל עלייו מרכיב של מילת מפתח אאוניקית
        public static bool LockForever(string eventName)
        {
            eventName = eventName.Trim();
            if (eventName.Length <= 0)
            {
                return false;
            }
            WaitEventManager we = new WaitEventManager(eventName);
            if (we.WaitOnOthers(0))
            {
                AllWaitHandles.Add(we);
                return true;
            }
            we.Dispose();
            return false;

        }
        // שולחים לקרוא לפונקציה הזאת עם המילת מפתח כאן הייחודי של האובייקט
        public static void WaitOnOthersToFinish(string eventName, long miliSecounds)
        {
            WaitEventManager we = new WaitEventManager(eventName);
            we.WaitOnOthers(miliSecounds);
            // Disposing closes any handle just created, so a name obtained here is released
            // immediately rather than held.
            we.Dispose();
        }



        public bool WaitOnOthers(long timeOut = -1)
        {
            var startTime = DateTime.Now;
            _eventCreated = false;
            do
            {
                // createdNew is true only when no open handle with this name exists; an existing
                // event is closed right away so this instance does not keep it alive.
                _eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, _waitEventName, out _eventCreated);
                if (_eventCreated)
                {
                    break;
                }
                _eventWaitHandle.Close();
                _eventWaitHandle = null;
                var elapsedTime = new TimeSpan(DateTime.Now.Ticks - startTime.Ticks);
                // With the default -1, any elapsed time of zero or more exceeds the timeout, so a
                // failed first attempt ends the loop.
                if (elapsedTime.TotalMilliseconds > timeOut)
                    break;
            } while (true);
            return _eventCreated;
            // This thread-like can be closed by end of execution as a normal instance
            // But the event must be closed manually before application closing
        }
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_eventWaitHandle != null)
                    {
                        _eventWaitHandle.Close();
                    }
                    _eventWaitHandle = null;
                    _waitEventName = "";
                    _eventCreated = false;
                }
            }
            // Because the flag is set after the first call, repeated Dispose calls do nothing.
            _disposed = true;
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
