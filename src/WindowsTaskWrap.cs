/*
 * Read-only adapter that presents an ISTJob as an IWindowsTask. Each property reads the wrapped
 * job when it is called, mapping names such as AppName to Application, WorkDir to WorkingDirectory
 * and Description to Comment.
 */
using System;
using System.Collections.Generic;
using Quest.Toad.Analyst;
using Quest.JobManagement;

namespace Quest.JobManagement.UI.Plugin
{
    public class WindowsTaskWrap : IWindowsTask
    {
        /// <summary>
        /// Every property dereferences this field, so the constructor argument must not be null.
        /// </summary>
        ISTJob m_task;

        public WindowsTaskWrap(ISTJob task)
        {
            m_task = task;
        }

        #region IWindowsTask Members

        public string Name
        {
            get { return m_task.Name; }
        }

        public string Application
        {
            get { return m_task.AppName; }
        }

        public string Parameters
        {
            get { return m_task.Parameters; }
        }

        public string WorkingDirectory
        {
            get { return m_task.WorkDir; }
        }

        public string Comment
        {
            get { return m_task.Description; }
        }

        public System.DateTime NextRunTime
        {
            get { return m_task.NextRunDate; }
        }

        public System.DateTime LastRunTime
        {
            get { return m_task.LastRunDate; }
        }

        public bool Enabled
        {
            get { return m_task.Enabled; }
        }

        /// <summary>
        /// Builds a new list of schedule descriptions on each read. Changes to the returned list do
        /// not reach the job, and a job with no schedules gives an empty list.
        /// </summary>
        public IList<string> Schedules
        {
            get
            {
                List<string> list = new List<string>();
                foreach (ISchedule sch in m_task.Schedules)
                {
                    list.Add(sch.Description);
                }
                return list;
            }
        }

        public string FileName
        {
            get { return m_task.FileName; }
        }
        #endregion
    }
}
