// Stand-in for the Windows task scheduler (package TaskScheduler, namespace
// Microsoft.Win32.TaskScheduler), which this machine lacks: only the members TaskShedullerProvider
// uses. Its root folder holds no task.
using System;
using System.Collections.Generic;

namespace Microsoft.Win32.TaskScheduler
{
    public class TaskService
    {
        public static TaskService Instance { get; } = new TaskService();

        public TaskFolder RootFolder { get; } = new TaskFolder();
    }

    public class TaskFolder
    {
        public IEnumerable<Task> Tasks { get; } = new List<Task>();

        public IEnumerable<TaskFolder> SubFolders { get; } = new List<TaskFolder>();
    }

    public class Task
    {
        public string Name { get; set; }

        public bool Enabled { get; set; }

        public DateTime LastRunTime { get; set; }

        public int LastTaskResult { get; set; }
    }
}
