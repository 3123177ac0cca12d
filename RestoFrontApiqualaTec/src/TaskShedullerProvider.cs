/*
 * Looks up a Windows Task Scheduler task by exact name, searching the root folder and then its
 * subfolders depth first. It reports the task's enabled state, last run time and last result.
 * getExecutionInfoByTask returns null when no task matches.
 */
using Microsoft.Win32.TaskScheduler;
using System;

namespace Resto.Front.Api.qualaTec
{
    /// <summary>
    /// Copy of the task's values taken at lookup time; its get-only properties do not follow later
    /// changes to the task.
    /// </summary>
    public class FindTaskInfo
    {
        public string TaskName { get; }
        public bool IsEnabled { get; }
        public DateTime LastRunTime { get; }
        public int LastTaskResult { get; }

        public FindTaskInfo(string taskName, bool isEnabled, DateTime lastRunTime, int lastTaskResult)
        {
            TaskName = taskName;
            IsEnabled = isEnabled;
            LastRunTime = lastRunTime;
            LastTaskResult = lastTaskResult;
        }
    }

    public class TaskShedullerProvider
    {
        public const string UPDATE_PLUGIN_TASK_NAME = "iiko-monobank-client-on-start-task";

        public static FindTaskInfo getExecutionInfoByTask(string taskName)
        {
            var task = getTask(taskName);

            if (task is null)
                return null;

            return new FindTaskInfo(task.Name, task.Enabled, task.LastRunTime, task.LastTaskResult);
        }

        public static Task getTask(string taskName)
        {
            return findTaskInFolder(TaskService.Instance.RootFolder, taskName);
        }

        /// <summary>
        /// Checks this folder's own tasks before descending into subfolders, so a match in the root
        /// wins over one deeper down. The comparison is ordinal and case-sensitive, and the first
        /// match in enumeration order is returned.
        /// </summary>
        private static Task findTaskInFolder(TaskFolder fld, string taskName)
        {
            foreach (var task in fld.Tasks)
            {
                if (taskName.Equals(task.Name))
                {
                    return task;
                }
            }

            foreach (TaskFolder subFld in fld.SubFolders)
            {
                Task taskInner = findTaskInFolder(subFld, taskName);

                if (taskInner != null)
                    return taskInner;
            }

            return null;
        }
    }
}
