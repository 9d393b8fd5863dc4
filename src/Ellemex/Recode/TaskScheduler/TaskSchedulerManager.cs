/*
 * Runs registered actions whose names appear on the process command line, and builds argument text
 * for creating a one-time scheduled task in the form used by the Windows schtasks command. The
 * TASKSCHEDULERS table links argument names to RunnerFunc delegates. CheckForRunningTaskArg looks
 * up every command-line argument in that table and combines the results of the actions it runs.
 */
using System;

namespace Ellemex.Recode.TaskScheduler
{
    public enum TS_ERROR
    {
        NON_INIT = 0,
        TOO_LATE = 1,
        NO_ERROR = 2
    }

    public sealed class TASKSCHEDULERS
    {
        public static readonly string TestTaskSchedulerFunc = "TestTaskSchedulerFunc";
      

        /// <summary>
        /// The table has one entry; GetFuncByArg searches it in order.
        /// </summary>
        static TaskSchedulerItem[] _AllFuncToRun = {
                                          new TaskSchedulerItem(
                                                                    TestTaskSchedulerFunc, 
                                                                    new RunnerFunc(TASKSCHEDULERACTIONS.TestTaskSchedulerFunc)
                                                               )
                                      };

        /// <summary>
        /// Matching is exact and case-sensitive. The first match with a non-null delegate is
        /// returned, and null is returned when nothing matches.
        /// </summary>
        public static RunnerFunc GetFuncByArg(string argName)
        {
            for (int i = 0; i < _AllFuncToRun.Length; i++)
			{
            TaskSchedulerItem oItem = _AllFuncToRun[i];
                if(oItem.ArgName == argName && oItem.FuncToRun != null)
                {
                    return oItem.FuncToRun;
                }
			}

            return null;
        }
    }

    public struct TaskSchedulerItem
    {
        public string ArgName;
        public RunnerFunc FuncToRun;
        public TaskSchedulerItem(string argName, RunnerFunc funcToRun)
        {
            ArgName = argName;
            FuncToRun = funcToRun;
        }
    }

    public delegate bool RunnerFunc(string commandArg);

    public sealed class TASKSCHEDULERACTIONS
    {
        public static bool TestTaskSchedulerFunc(string commandArg)
        {

            return true;
        }
    }

    public class TaskSchedulerManager
    {
        /// <summary>
        /// Arguments include the executable path. The &amp;= operator does not short-circuit, so
        /// every matched action runs. The result is true only if all of them returned true, and it
        /// is also true when nothing matched.
        /// </summary>
        public static bool CheckForRunningTaskArg()
        {
            bool bRet = true;
            string[] ssArgItems = Environment.GetCommandLineArgs();

            foreach(string strArgName in ssArgItems)
            {
                RunnerFunc func = TASKSCHEDULERS.GetFuncByArg(strArgName);
                if (null != func)
                {
                    bRet &= func(strArgName);
                }
            }
            return bRet;
        }

        private TaskSchedulerManager()
        { }
        
        public static string CreateTaskParameters(
            string taskName,
            string strExePath,
            string strXmlFilePath,
            int nHours,
            int nMinutes
            )
        {
            strExePath = strExePath.Replace("\\\\", "\\");
            strExePath = strExePath.Replace("\\\\", "/");

            // Both paths are wrapped in single quotes because the whole /tr value is itself
            // enclosed in double quotes.
            strExePath = "'" + strExePath + "'";


            strXmlFilePath = strXmlFilePath.Replace("\\", "/");

            strXmlFilePath = "'" + strXmlFilePath + "'";

            string strCreateParam = " /create /tn ";
            strCreateParam += taskName;
            strCreateParam += " /f /tr ";
            strCreateParam += "\"";
            strCreateParam += strExePath;
            strCreateParam += " XMLFILEPATH=";
            strCreateParam += strXmlFilePath;
            // The task name is passed again as an argument, so the scheduled program's command
            // line contains it and GetFuncByArg can match it.
            strCreateParam = strCreateParam + " " + taskName + " ";
            strCreateParam += "\"";
            strCreateParam += " /ru BUILTIN\\Users";
            strCreateParam += " /sc once /st ";
            // Hours and minutes are written without zero padding. For example, 9 and 5 produce "
            // /st 9:5", not "09:05".
            strCreateParam += nHours.ToString();
            strCreateParam += ":";
            strCreateParam += nMinutes.ToString();
            return strCreateParam;
        }
    }
}
