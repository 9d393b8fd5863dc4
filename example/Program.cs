/*
 * Takes a named single-instance lock, runs the scheduled-task action that the command line
 * selects, then shows a tray balloon. It then pumps Windows Forms messages until a four-second
 * timer ends the loop. CheckForRunningTaskArg is given no arguments, so args here only feed the
 * printed line. PlatformTests compares every printed line, so their text and order matter.
 */
using System;
using System.Windows.Forms;
using Ellemex.Recode;
using Ellemex.Recode.TaskScheduler;
using Ellemex.Recode.Utilities;

namespace Example
{
    /// <summary>
    /// Single instance, the scheduled-task action named on the command line, then a tray balloon
    /// that hides itself; exits after a few seconds.
    /// </summary>
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            // When the name is already held, this returns 1 before any tray work. The end-to-end
            // test expects exit code 0.
            if (!WaitEventManager.LockForever("Ellemex.Recode.Example"))
            {
                Console.WriteLine("Another instance holds the lock");
                return 1;
            }
            Console.WriteLine("Single-instance lock taken");
            Console.WriteLine("Task actions for [" + string.Join(" ", args) + "] ran: " + TaskSchedulerManager.CheckForRunningTaskArg());

            using (RecodeSysTrayNotifier notifier = new RecodeSysTrayNotifier())
            {
                notifier.Tooltip = "Ellemex Recode example";
                notifier.AddClickEvent((sender, e) => Console.WriteLine("Notifier clicked"));
                bool shown = notifier.ShowBalloonTip("Ellemex Recode", "Your job has finished.", 2000, closeWoMouseKeyboard: true);
                Console.WriteLine("Balloon shown: " + shown);

                // This is a Windows Forms timer, so Tick runs on the message loop that
                // Application.Run starts. Without it Run would never return, and the using block
                // would never dispose the notifier.
                Timer exitTimer = new Timer { Interval = 4000 };
                exitTimer.Tick += (sender, e) => Application.Exit();
                exitTimer.Start();
                Application.Run();
            }
            Console.WriteLine("Done");
            return 0;
        }
    }
}
