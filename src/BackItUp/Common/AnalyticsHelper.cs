/*
 * Collects analytics hits from UI code and sends them to a Tracker on one background thread.
 * StartAnalyticsTrack configures the Tracker, creates the shared queue and starts the worker. The
 * Track methods then enqueue TrackItem objects under a lock on that queue, and the worker dequeues
 * and sends them. The queue field is null before start, when tracking is disabled, and after the
 * worker ends, and in those states every Track call returns without queuing. StopAnalyticsTrack
 * aborts the worker, whose finally block discards the queue, and the nested classes hold the
 * category, screen, event and label strings passed to these calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using GoogleAnalytics;
using Utilities.Common;

namespace BackItUp.Common
{
    public static class AnalyticsHelper
    {
        #region Analytics Data
        /// <summary>
        /// Category strings passed as the first argument of TrackEvent and TrackErrorEvent. The
        /// worker sends them as the event category.
        /// </summary>
        public static class Categories
        {
            public const string Application = "Application";
            public const string FileBackup = "FileBackupJob";
            public const string Sync = "SyncJob";
            public const string Restore = "RestoreJob";
            public const string Account = "Account";
            public const string Level2 = "Level 2";
        }

        /// <summary>
        /// One queued hit. For screens, Title is the page title and Url the path. For events, the
        /// Track methods store the category in Title and the action in Url, and the worker sends
        /// them in those roles.
        /// </summary>
        public class TrackItem
        {
            public TrackItemType Type { get; private set; }
            public string Title { get; private set; }
            public string Url { get; private set; }
            public int ErrCode { get; private set; }
            /// <summary>
            /// The constructor assigns Lable after this initializer, so it holds null unless a
            /// label is passed.
            /// </summary>
            public string Lable { get; private set; } = string.Empty;
            public int Value { get; private set; }

            /// <summary>
            /// Type defaults to Sceen, so a two-argument call such as those in Screens builds a
            /// page-view item.
            /// </summary>
            public TrackItem(
                string title,
                string url,
                TrackItemType type = TrackItemType.Sceen,
                int errCode = 0,
                string lable = null,
                int value = 0)
            {
                Title = title;
                Url = url;
                Type = type;
                ErrCode = errCode;
                Lable = lable;
                Value = value;
            }

            /// <summary>
            /// Chooses which Tracker call the worker makes for the item.
            /// </summary>
            public enum TrackItemType
            {
                Sceen,
                Event,
                ErrorEvent
            }
        }

        /// <summary>
        /// Label strings for the four-argument TrackEvent overload.
        /// </summary>
        public class Lable
        {
            public const string EllemexKnowHow = "EllemexKnowHow";
            public const string BackItUpPC = "Backitup-PC";
        }

        /// <summary>
        /// Shared page-view items that TrackPageView queues as these same instances. They cannot
        /// change after construction because every property setter is private. Some share a Url,
        /// such as the two source-selection screens, and differ only by Title.
        /// </summary>
        public static class Screens
        {
            public static TrackItem Home = new TrackItem("Home%20screen", "/Home");
            public static TrackItem SignIn = new TrackItem("Sign%20in%20screen", "/SignIn");

            public static TrackItem BackupTaskSelection = new TrackItem("Select%20Backup%20task%20screen", "/Backup/TaskSelection");

            public static TrackItem FileBackupSourceSelection = new TrackItem("Source%20selection%20screen", "/FileBackup/SourceSelection");
            public static TrackItem FileBackupSourceCustomizeSelection = new TrackItem("Source%20Customize%20Selection%20screen", "/FileBackup/SourceSelection");
            public static TrackItem FileBackupTargetSelection = new TrackItem("Target%20selection%20screen", "/FileBackup/TargetSelection");
            public static TrackItem FileBackupSchedule = new TrackItem("Schedule%20screen", "/FileBackup/Schedule");
            public static TrackItem FileBackupOptions = new TrackItem("Compression%20and%20encryption%20options", "/FileBackup/Options");

            public static TrackItem SyncFolderSelection = new TrackItem("Select%20sync%20folders%20screen", "/Sync/FolderSelection");
            public static TrackItem SyncSchedule = new TrackItem("Select%20sync%20options%20screen", "/Sync/Schedule");

            public static TrackItem MobileBackup = new TrackItem("Mobile%20Backup%20screen", "/MobileBackup");
            public static TrackItem MobileBackupInstallation = new TrackItem("Install%20Android%20App%20screen", "/MobileBackup/Installation");

            public static TrackItem Restore = new TrackItem("Restore%20screen", "/Restore");
            public static TrackItem RestoreOptions = new TrackItem("Select%20restore%20options%20screen", "/Restore/Options");

            public static TrackItem FileBackupList = new TrackItem("File%20Backup%20Jobs%20screen", "/FileBackup/JobList");
            public static TrackItem SyncList = new TrackItem("Sync%20Jobs%20screen", "/Sync/JobList");

            public static TrackItem Options = new TrackItem("Options%20screen", "/Options");

            public static TrackItem EraseDisc = new TrackItem("Erase%20Disc%20Dialog", "/EraseDisc");
            public static TrackItem DiscInfo = new TrackItem("Disc%20Info%20Dialog", "/DiscInfo");

            public static TrackItem WebUpgrade = new TrackItem("WebUpgrade%20screen", "/Options");

            public static TrackItem OnlineStorageSignIn = new TrackItem("Online%20Storage%20sign%20in%20screen", "/FileBackup/OnlineCopy/SignIn");
            public static TrackItem OnlineStorageSelection = new TrackItem("Online%20Storage%20selection%20screen", "/FileBackup/OnlineCopy/StorageSelection");
            public static TrackItem OnlineStorageHelp = new TrackItem("Online%20Storage%20help%20screen", "/FileBackup/OnlineCopy/Help");
        }
        /// <summary>
        /// Action strings for TrackEvent, mostly with spaces already written as %20.
        /// </summary>
        public static class Events
        {
            /// <summary>
            /// Format template in which {0} is replaced by the storage name.
            /// </summary>
            public const string SelectOnlineStorageCopyJobTemplate = "Select%20{0}%20Copy%20Job";

            /// <summary>
            /// Fills the template without encoding the name, so "My Drive" gives "Select%20My
            /// Drive%20Copy%20Job" with the inner space left as is.
            /// </summary>
            public static string GetSelectOnlineStorageCopyJob(string onlineStorageName)
            {
                return string.Format(SelectOnlineStorageCopyJobTemplate, onlineStorageName);
            }

            public const string ErrorDisplay = "Error%20Displayed";

            public const string StartUp = "start%20of%20the%20PC%20application";
            public const string StartUp1st = "First%20start%20of%20the%20PC%20application";
            public const string Exit = "exit%20PC%20application";

            public const string JobStarted = "backup%20jobs%20started";
            public const string JobCanceled = "backup%20jobs%20canceled";
            public const string JobAborted = "backup%20jobs%20aborted";
            public const string JobSuccess = "backup%20jobs%20success";

            public const string SelectInternalHDD = "Target%20selection%20screen%20internal%20HDD";
            public const string SelectExternalHDD = "Target%20selection%20screen%20external%20HDD";
            public const string SelectODD = "Target%20selection%20screen%20ODD";
            public const string SelectNAS = "Target%20selection%20screen%20NAS";
            public const string SelectCloud = "Target%20selection%20screen%20Online%20Storage";

            public const string ScheduledManual = "Manual";
            public const string ScheduledNonManual = "NonManual";

            public const string Compression = "Compression";
            public const string Encryption = "Encryption";

            public const string Sync1_1 = "Sync%20folder%201:1";
            public const string SyncL_R = "Sync%20folder%20left%20to%20right";

            public const string ToOriginal = "Restore%20to%20original%20path";
            public const string ToNewPath = "Restore%20to%20a%20new%20path";

            public const string ConflictReplaceAll = "Always%20replace%20existing%20files";
            public const string ConflictRename = "Rename%20to%20keep%20both%20files";
            public const string ConflictNoReplace = "Don't%20replace%20existing%20files";
            public const string ConflictAskMe = "Ask%20me%20what%20to%20do";

            public const string RestoreBrowse = "Browse%20button%20clicked";
            public const string RestoreFileDrop = "File%20Dropped";
            public const string RestoreOldBackup = "Restore%20Old%20Backup";
            public const string RestoreOldTAPEBackup = "Restore%20Old%20TAPE%20Backup";

            public const string SignedIn = "successful%20logins";
            public const string Upgrade = "Upgrade";
            public const string UpgradeViaTools = "Upgrade%20via%20Tools";
            public const string UpgradeViaStorage = "Upgrade%20via%20not%20enough%20storage%20popup";
            public const string UpgradeViaBurning = "Upgrade%20via%20burning";
            public const string UpgradeViaNAS = "Upgrade%20via%20NAS";
            public const string UpgradeViaCompression = "Upgrade%20via%20compression";
            public const string UpgradeViaEncryption = "Upgrade%20via%20encryption";
            public const string UpgradeViaSchedule = "Upgrade%20via%20schedule";

            public const string ManageAccount = "Manage%20account";
            public const string ForgotPassword = "Forgot%20password";

            public const string ClickEllemexKnowhow = "Click Ellemex KnowHow";
            public const string ClickEllemexKnowHowPlus = "Click Ellemex KnowHow PLUS";
        }
        #endregion


        /// <summary>
        /// A non-null _thread marks that StartAnalyticsTrack has already passed its guards.
        /// _trackItemQueue is shared by UI callers and the worker, and each side locks the queue
        /// object itself.
        /// </summary>
        private static Thread _thread = null;
        private static bool _isEnabled = true;
        private static Queue<TrackItem> _trackItemQueue = null;

        public static bool bTrackFirstLaunch { get; set; }

        /// <summary>
        /// Sets up tracking once, until StopAnalyticsTrack clears _thread. The enabled flag is
        /// stored before any check, so it is updated even when id is empty and nothing starts.
        /// Exceptions while building the Tracker are only traced.
        /// </summary>
        public static void StartAnalyticsTrack(string id, string domain, string cid, string language, int oemid, bool isEnabled, string productType)
        {
            _isEnabled = isEnabled;

            if (string.IsNullOrEmpty(id))
            {
                return;
            }

            try
            {
                if (_thread != null)
                {
                    // A second call returns here, including when the first call left the thread
                    // unstarted because tracking was disabled.
                    return;
                }

                // The queue is dropped again below when tracking is disabled, since no thread
                // would drain it; Track calls then queue nothing.
                _trackItemQueue = new Queue<TrackItem>();
                _thread = new Thread(new ParameterizedThreadStart(AnalyticsTrackThread));
                // Background, so the endless worker loop does not keep the process alive at exit.
                _thread.IsBackground = true;

                // The executing assembly version is passed to the Tracker and reused in the user
                // agent below.
                Tracker tracker = new Tracker(id, domain, Assembly.GetExecutingAssembly().GetName().Version.ToString(), false)
                {
                    CId = cid
                };
                tracker.Language = language;
                Rectangle r = Screen.PrimaryScreen.Bounds;
                // Primary screen size as width x height, for example 1920x1080.
                tracker.Resolution = string.Format("{0}x{1}", r.Width, r.Height);
                tracker.SN = Utility.GetFakeSerialNumberFromRegistry();
                tracker.UseSsl = true;
                // Produces "BackItUp/<assembly version> (<platform enum name, e.g. Win32NT>; <OS
                // version>; <OS version string>)".
                tracker.UserAgent = string.Format(
                    "BackItUp/{0} ({1}; {2}; {3})",
                    Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                    Environment.OSVersion.Platform,
                    Environment.OSVersion.Version,
                    Environment.OSVersion.VersionString);

                tracker.AffID = Utility.GetAffiliationIDFromRigister(); //affiliated id

                //https://developers.google.com/analytics/devguides/collection/protocol/v1/parameters?hl=zh-cn#vid
                tracker.Variant = Utility.GetVariant().ToString();

                tracker.OEMId = oemid.ToString();
                tracker.ProductType =  productType;

                if (_isEnabled)
                {
                    // The Tracker is handed to the worker as its thread argument, and only the
                    // worker uses it afterwards.
                    _thread.Start(tracker);
                    Trace.WriteLine(string.Format("AnalyticsHelper.StartAnalyticsTrack({0}, {1}, {2}.", id, domain, cid));
                }
                else
                {
                    // The Thread object is kept, so later calls return at the _thread check and
                    // tracking stays off until StopAnalyticsTrack clears it.
                    _trackItemQueue = null;
                    Trace.WriteLine(string.Format("Can not AnalyticsHelper.StartAnalyticsTrack because is volume license"));
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("AnalyticsHelper.StartAnalyticsTrack, EX" + ex.Message);
            }
        }

        /// <summary>
        /// Abort raises ThreadAbortException in the worker, which ends its loop and runs its
        /// finally block, discarding the queue. Clearing _thread lets StartAnalyticsTrack build a
        /// new worker and queue.
        /// </summary>
        public static void StopAnalyticsTrack()
        {
            if (_thread != null)
            {
                _thread.Abort();
                _thread = null;
            }
        }

        /// <summary>
        /// Takes at most one item per pass and then sleeps 500 ms, so it sends about two hits per
        /// second and later items wait behind any backlog. The lock covers only the dequeue, so
        /// Tracker calls never block callers that enqueue.
        /// </summary>
        private static void AnalyticsTrackThread(object obj)
        {
            try
            {
                Tracker tracker = obj as Tracker;
                while (true)
                {
                    TrackItem item = null;
                    lock (_trackItemQueue)
                    {
                        if (_trackItemQueue.Count > 0)
                        {
                            item = _trackItemQueue.Dequeue();
                        }
                    }

                    if (item != null)
                    {
                        // A failure on one item is swallowed so the loop keeps running, and that
                        // item is not retried.
                        try
                        {
                            // Page views send Title for both Tracker arguments.
                            if (item.Type == TrackItem.TrackItemType.Sceen)
                            {
                                tracker.TrackPageView(item.Title, item.Title);
                            }
                            else if (item.Type == TrackItem.TrackItemType.Event)
                            {
                                // Events send category, action, label and value. Error events
                                // below send the error code in the value slot with no label.
                                tracker.TrackEvent(item.Title, item.Url, item.Lable, item.Value);
                            }
                            else if (item.Type == TrackItem.TrackItemType.ErrorEvent)
                            {
                                tracker.TrackEvent(item.Title, item.Url, null, item.ErrCode);
                            }
                        }
                        catch
                        {

                        }
                        item = null;
                    }
                    Thread.Sleep(500);
                }
            }
            catch
            {
                // Reached when StopAnalyticsTrack aborts the thread. The finally block still runs
                // before the thread ends.
                return;
            }
            finally
            {
                // The queue is cleared and set to null. After that, the Track methods return early
                // and stop queuing.
                if (_trackItemQueue != null)
                {
                    lock (_trackItemQueue)
                    {
                        _trackItemQueue.Clear();
                        _trackItemQueue = null;
                    }
                }
            }
        }

        /// <summary>
        /// Queues an event with no label and value 0. The send happens later on the worker, so this
        /// returns before anything is transmitted.
        /// </summary>
        public static void TrackEvent(string category, string action)
        {
            // Returns without queuing before StartAnalyticsTrack has created the queue, or after
            // the thread has discarded it. Copied to a local, since the thread may set the field
            // to null at any time.
            Queue<TrackItem> queue = _trackItemQueue;
            if (queue == null)
            {
                return;
            }

            lock (queue)
            {
                queue.Enqueue(new TrackItem(category, action, TrackItem.TrackItemType.Event));
            }

            // The debug line is written only after the item was queued, not when tracking is off.
            NLogger.LogHelper.UILogger.DebugFormat("AnalyticsHelper.TrackEvent({0}, {1})", category, action);
        }

        /// <summary>
        /// Same pattern as the two-argument overload, but also carries label and value to the
        /// worker.
        /// </summary>
        public static void TrackEvent(string category, string action, string lable, int value)
        {
            Queue<TrackItem> queue = _trackItemQueue;
            if (queue == null)
            {
                return;
            }

            lock (queue)
            {
                queue.Enqueue(new TrackItem(category, action, TrackItem.TrackItemType.Event, lable: lable, value: value));
            }

            NLogger.LogHelper.UILogger.DebugFormat("AnalyticsHelper.TrackEvent(category:{0}, action:{1}, lable:{2}, value:{3})", category, action, lable, value);
        }

        /// <summary>
        /// Queues an ErrorEvent whose errCode becomes the event value when the worker sends it.
        /// </summary>
        public static void TrackErrorEvent(string category, string action, int errCode)
        {
            Queue<TrackItem> queue = _trackItemQueue;
            if (queue == null)
            {
                return;
            }

            lock (queue)
            {
                queue.Enqueue(new TrackItem(category, action, TrackItem.TrackItemType.ErrorEvent, errCode));
            }

            NLogger.LogHelper.UILogger.DebugFormat("AnalyticsHelper.TrackErrorEvent({0}, {1}, {2})", category, action, errCode);
        }

        /// <summary>
        /// Queues the given reference itself, so the shared Screens instances can be queued many
        /// times. The worker sends any item by its Type, so an Event item passed here goes out as
        /// an event.
        /// </summary>
        public static void TrackPageView(TrackItem screen)
        {
            Queue<TrackItem> queue = _trackItemQueue;
            if (queue == null)
            {
                return;
            }

            lock (queue)
            {
                queue.Enqueue(screen);
            }
            NLogger.LogHelper.UILogger.DebugFormat("AnalyticsHelper.TrackPageView({0}, {1})", screen.Title, screen.Url);
        }

    }
}
