using System;
using Quest.JobManagement.UI.Console;
using Quest.Toad.Analyst;

namespace Quest.JobManagement.UI.Plugin
{
    /// <summary>
    /// The Windows panel as the scheduling service sees it: creates, finds and selects tasks as
    /// IWindowsTask.
    /// </summary>
    public class ConsoleTaskDer : ConsoleTask
    {
        public event SchedulingServiceEvent TaskCreated;

        /// <summary>
        /// Creates the task, selects it and raises TaskCreated with it.
        /// </summary>
        public IWindowsTask CreateTask(string maskName, string appName, string parameters, string workDir, DateTime start)
        {
            ISTJob task = AddTask(maskName, appName, parameters, workDir, start);
            SelectTask(task.FileName);
            WindowsTaskWrap wrap = new WindowsTaskWrap(task);
            if (TaskCreated != null)
            {
                TaskCreated(new SchedulingServiceEventArgs(wrap));
            }
            return wrap;
        }

        /// <summary>
        /// Null when no task has that name.
        /// </summary>
        public IWindowsTask GetTask(string taskName)
        {
            ISTJob task = FindTask(taskName);
            return task == null ? null : new WindowsTaskWrap(task);
        }

        /// <summary>
        /// Selects the task by its file name; null selects nothing.
        /// </summary>
        public void SelectTask(IWindowsTask task)
        {
            SelectTask(task == null ? null : task.FileName);
        }
    }
}
