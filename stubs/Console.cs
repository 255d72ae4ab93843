// Stand-in for the job-management library's console panels: a server's jobs in a list or a
// calendar, the SQL Server and Windows server panels, and the task window.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Quest.JobManagement.UI.Console
{
    /// <summary>One server's jobs, on the pages "List" and "Calendar".</summary>
    public class ServerJobs : UserControl
    {
        enum CalendarView { Day, WorkWeek, Week, Month }

        static readonly int[] Scales = { 60, 30, 15, 10, 5 };
        readonly TabControl m_Views = new TabControl { Dock = DockStyle.Fill };
        readonly DataGridView m_Grid = NewGrid(), m_Calendar = NewGrid();
        List<STJob> m_Jobs = new List<STJob>();
        CalendarView m_View = CalendarView.Day;
        int m_Scale;
        DateTime m_Date = DateTime.Today;

        public ServerJobs(string name)
        {
            Name = name;
            foreach (string column in new[] { "Name", "Next run", "Last run", "Enabled", "Schedule" }) m_Grid.Columns.Add(column, column);
            if (File.Exists(LayoutFile))
            {
                string[] widths = File.ReadAllText(LayoutFile).Split(',');
                for (int i = 0; i < widths.Length && i < m_Grid.Columns.Count; i++) m_Grid.Columns[i].Width = int.Parse(widths[i]);
            }
            m_Grid.DoubleClick += m_Grid_DoubleClick;
            m_Calendar.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
            m_Calendar.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            m_Views.TabPages.Add("List");
            m_Views.TabPages.Add("Calendar");
            m_Views.TabPages[0].Controls.Add(m_Grid);
            m_Views.TabPages[1].Controls.Add(m_Calendar);
            Controls.Add(m_Views);
            FillCalendar();
        }

        static DataGridView NewGrid()
        {
            return new DataGridView
            {
                Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, RowHeadersWidth = 90,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false,
            };
        }

        string LayoutFile { get { return JobManagement.Common.Beside(Name + ".layout"); } }

        public bool IsListView { get { return m_Views.SelectedIndex == 0; } }
        public bool IsCalendarView { get { return m_Views.SelectedIndex == 1; } }
        bool IsTimeline { get { return IsCalendarView && (m_View == CalendarView.Day || m_View == CalendarView.WorkWeek); } }

        public bool ViewButtonsEnabled { get { return IsCalendarView; } }
        public bool ZoomInEnabled { get { return IsTimeline && m_Scale < Scales.Length - 1; } }
        public bool ZoomOutEnabled { get { return IsTimeline && m_Scale > 0; } }
        public bool ZoomToFullDayEnabled { get { return ZoomOutEnabled; } }
        public bool PageEnabled { get { return IsCalendarView; } }
        public bool ExportEnabled { get { return m_Grid.Rows.Count > 0; } }

        public void DayView() { SetView(CalendarView.Day); }
        public void WorkWeekView() { SetView(CalendarView.WorkWeek); }
        public void WeekView() { SetView(CalendarView.Week); }
        public void MonthView() { SetView(CalendarView.Month); }
        public void ZoomIn() { if (ZoomInEnabled) SetScale(m_Scale + 1); }
        public void ZoomOut() { if (ZoomOutEnabled) SetScale(m_Scale - 1); }
        public void ZoomToFullDay() { if (ZoomToFullDayEnabled) SetScale(0); }
        public void PageUp() { Page(-1); }
        public void PageDown() { Page(1); }

        void SetView(CalendarView view) { m_View = view; FillCalendar(); }
        void SetScale(int scale) { m_Scale = scale; FillCalendar(); }

        /// <summary>Moves one view back or on: a day, a week or a month.</summary>
        void Page(int step)
        {
            m_Date = m_View == CalendarView.Month ? m_Date.AddMonths(step) : m_Date.AddDays(step * (m_View == CalendarView.Day ? 1 : 7));
            FillCalendar();
        }

        public void SetJobs(IEnumerable<STJob> jobs)
        {
            m_Jobs = jobs.ToList();
            Fill();
        }

        internal void Fill()
        {
            m_Grid.Rows.Clear();
            foreach (STJob job in m_Jobs)
            {
                string lastRun = job.LastRunDate == DateTime.MinValue ? "" : job.LastRunDate.ToString("g");
                int row = m_Grid.Rows.Add(job.Name, job.NextRunDate.ToString("g"), lastRun, job.Enabled, ((ISchedule)job).Description);
                m_Grid.Rows[row].Tag = job;
            }
            m_Grid.ClearSelection();
            FillCalendar();
        }

        /// <summary>
        /// Columns are days (the days of the week in Month view); rows are time slots of the scale
        /// in Day and Work Week, one row in Week and a week a row in Month. A cell lists the jobs
        /// whose next run falls in it.
        /// </summary>
        void FillCalendar()
        {
            bool month = m_View == CalendarView.Month, timeline = m_View <= CalendarView.WorkWeek;
            int minutes = Scales[m_Scale];
            DateTime first = month ? m_Date.AddDays(1 - m_Date.Day) : m_Date;
            if (m_View != CalendarView.Day) first = first.AddDays(-(((int)first.DayOfWeek + 6) % 7));
            int columns = m_View == CalendarView.Day ? 1 : m_View == CalendarView.WorkWeek ? 5 : 7;
            int rows = month ? 6 : timeline ? 1440 / minutes : 1;
            m_Calendar.Columns.Clear();
            for (int c = 0; c < columns; c++) m_Calendar.Columns.Add("c" + c, first.AddDays(c).ToString(month ? "dddd" : "ddd d MMM"));
            for (int r = 0; r < rows; r++)
            {
                int row = m_Calendar.Rows.Add();
                m_Calendar.Rows[row].HeaderCell.Value = month ? first.AddDays(7 * r).ToString("d MMM") : timeline ? first.AddMinutes(r * minutes).ToString("HH:mm") : "";
                for (int c = 0; c < columns; c++)
                {
                    DateTime start = first.AddDays(month ? 7 * r + c : c).AddMinutes(timeline ? r * minutes : 0);
                    DateTime end = timeline ? start.AddMinutes(minutes) : start.AddDays(1);
                    m_Calendar.Rows[row].Cells[c].Value = string.Join(", ", m_Jobs.Where(j => j.NextRunDate >= start && j.NextRunDate < end).Select(j => j.Name));
                }
            }
        }

        internal void SelectJob(string fileName)
        {
            m_Grid.ClearSelection();
            foreach (DataGridViewRow row in m_Grid.Rows)
            {
                if (((STJob)row.Tag).FileName == fileName) row.Selected = true;
            }
        }

        /// <summary>Opens the selected task in the task window.</summary>
        public void m_Grid_DoubleClick(object sender, EventArgs e)
        {
            if (m_Grid.SelectedRows.Count > 0) new TaskForm((STJob)m_Grid.SelectedRows[0].Tag, this).Show();
        }

        public void Export()
        {
            using (var dialog = new SaveFileDialog { Filter = "CSV (*.csv)|*.csv", FileName = Name + ".csv" })
            {
                if (dialog.ShowDialog() != DialogResult.OK) return;
                var lines = new List<string> { string.Join(",", m_Grid.Columns.Cast<DataGridViewColumn>().Select(c => Quote(c.HeaderText))) };
                foreach (DataGridViewRow row in m_Grid.Rows)
                    lines.Add(string.Join(",", row.Cells.Cast<DataGridViewCell>().Select(c => Quote(Convert.ToString(c.Value)))));
                File.WriteAllLines(dialog.FileName, lines);
            }
        }

        static string Quote(string value) { return "\"" + value.Replace("\"", "\"\"") + "\""; }

        public void SaveLayout()
        {
            // A disposed grid has no columns left to save.
            if (!IsDisposed) File.WriteAllText(LayoutFile, string.Join(",", m_Grid.Columns.Cast<DataGridViewColumn>().Select(c => c.Width)));
        }
    }

    /// <summary>A server list beside the selected server's jobs.</summary>
    public abstract class ServerPanel : UserControl
    {
        readonly ListBox m_Servers = new ListBox { Dock = DockStyle.Left, Width = 160, IntegralHeight = false };

        protected ServerPanel(string name)
        {
            TaskList = new ServerJobs(name) { Dock = DockStyle.Fill };
            Controls.Add(TaskList);
            Controls.Add(m_Servers);
            m_Servers.SelectedIndexChanged += delegate { LoadJobs(); };
        }

        public ServerJobs TaskList { get; }
        public int CountServers { get { return m_Servers.Items.Count; } }

        protected abstract IEnumerable<string> ServerNames();
        protected abstract IEnumerable<STJob> Jobs();

        /// <summary>Lists the servers again, keeping the selected one, and reloads its jobs.</summary>
        public void LoadServers()
        {
            object selected = m_Servers.SelectedItem;
            m_Servers.Items.Clear();
            m_Servers.Items.AddRange(ServerNames().ToArray<object>());
            // Selecting the server again loads its jobs.
            if (selected == null || !SelectServer((string)selected)) LoadJobs();
        }

        public void LoadJobs() { TaskList.SetJobs(m_Servers.SelectedItem == null ? new STJob[0] : Jobs()); }

        public bool SelectServer(string name)
        {
            int index = m_Servers.Items.IndexOf(name);
            if (index >= 0) m_Servers.SelectedIndex = index;
            return index >= 0;
        }

        public bool IsSelectedServer(string name) { return Equals(m_Servers.SelectedItem, name); }
        public void ShowServerList(bool show) { m_Servers.Visible = show; }
    }

    /// <summary>The registered SQL servers. No SQL Server Agent runs here, so none has jobs.</summary>
    public class SQLServers : ServerPanel
    {
        public SQLServers() : base("SQLServers") { }

        static string ServersFile { get { return JobManagement.Common.Beside(ConnectionManager.Connection.ApplicationName + ".servers"); } }

        protected override IEnumerable<string> ServerNames() { return File.Exists(ServersFile) ? File.ReadAllLines(ServersFile) : new string[0]; }
        protected override IEnumerable<STJob> Jobs() { return new STJob[0]; }

        /// <summary>Registers the server if it is new, then selects it.</summary>
        public void ConnectTo(string name)
        {
            if (!ServerNames().Contains(name))
            {
                File.AppendAllLines(ServersFile, new[] { name });
                LoadServers();
            }
            SelectServer(name);
        }
    }

    /// <summary>This machine and its tasks.</summary>
    public class ConsoleTask : ServerPanel
    {
        public ConsoleTask() : base("ConsoleTask") { }

        protected override IEnumerable<string> ServerNames() { return new[] { Environment.MachineName }; }

        protected override IEnumerable<STJob> Jobs()
        {
            return Directory.Exists(STJob.Folder) ? Directory.GetFiles(STJob.Folder, "*.job").OrderBy(f => f).Select(f => new STJob(f)) : new STJob[0];
        }

        /// <summary>Selects the task of that file name; none is selected when nothing matches.</summary>
        public void SelectTask(string file) { TaskList.SelectJob(file == null ? null : Path.GetFileName(file)); }

        public void EditTask(string fileName)
        {
            SelectTask(fileName);
            TaskList.m_Grid_DoubleClick(this, EventArgs.Empty);
        }

        /// <summary>Saves a new task named by the mask, else the mask followed by 1, 2, ...</summary>
        protected ISTJob AddTask(string mask, string appName, string parameters, string workDir, DateTime start)
        {
            string name = mask;
            for (int i = 1; File.Exists(Path.Combine(STJob.Folder, name + ".job")); i++) name = mask + i;
            var job = new STJob(Path.Combine(STJob.Folder, name + ".job")) { AppName = appName, Parameters = parameters, WorkDir = workDir, Start = start };
            job.Save();
            SelectServer(Environment.MachineName);
            LoadJobs();
            return job;
        }

        protected ISTJob FindTask(string name) { return Jobs().FirstOrDefault(j => j.Name == name); }
    }

    /// <summary>The task window: a property grid over the task; OK saves it and refreshes the list.</summary>
    class TaskForm : Form
    {
        public TaskForm(STJob job, ServerJobs list)
        {
            Text = Common.ApplicationName + " - " + job.Name;
            Size = new Size(420, 460);
            var ok = new Button { Text = "OK", Dock = DockStyle.Bottom };
            ok.Click += delegate { job.Save(); list.Fill(); Close(); };
            Controls.Add(new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = job });
            Controls.Add(ok);
            AcceptButton = ok;
        }
    }
}
