// Stand-in for the job-management library the plug-in builds on: the options file, the option
// pages and the task store. Tasks are key=value files in the folder Tasks beside the options file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Quest.JobManagement
{
    public static class Common
    {
        /// <summary>The options file; the library's other files live beside it.</summary>
        public static string ConfigFile;

        internal static string Beside(string name)
        {
            return Path.Combine(Path.GetDirectoryName(ConfigFile.Replace('\\', Path.DirectorySeparatorChar)), name);
        }

        internal static Dictionary<string, string> Read(string file)
        {
            file = file.Replace('\\', Path.DirectorySeparatorChar);
            return !File.Exists(file) ? new Dictionary<string, string>() : File.ReadAllLines(file)
                .Where(l => l.Contains("=")).ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1));
        }

        internal static void Write(string file, Dictionary<string, string> values)
        {
            File.WriteAllLines(file.Replace('\\', Path.DirectorySeparatorChar), values.Select(v => v.Key + "=" + v.Value));
        }
    }

    public interface IOptionControl
    {
        Control Ctrl { get; }
        void Save();
    }

    public interface ISchedule
    {
        string Description { get; }
    }

    public interface ISTJob
    {
        string Name { get; }
        string AppName { get; }
        string Parameters { get; }
        string WorkDir { get; }
        string Description { get; }
        DateTime NextRunDate { get; }
        DateTime LastRunDate { get; }
        bool Enabled { get; }
        IEnumerable<ISchedule> Schedules { get; }
        string FileName { get; }
    }

    /// <summary>A task file, run every day at the time of Start; it is its own single schedule.</summary>
    public class STJob : ISTJob, ISchedule
    {
        readonly string path;

        public STJob(string path)
        {
            this.path = path;
            var v = Common.Read(path);
            Func<string, string> get = key => v.ContainsKey(key) ? v[key] : "";
            AppName = get("application");
            Parameters = get("parameters");
            WorkDir = get("working directory");
            Description = get("comment");
            Enabled = get("enabled") != "False";
            DateTime date;
            Start = DateTime.TryParse(get("start"), CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date : DateTime.Today;
            LastRunDate = DateTime.TryParse(get("last run"), CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date : DateTime.MinValue;
        }

        public static string Folder { get { return Common.Beside("Tasks"); } }

        public string Name { get { return Path.GetFileNameWithoutExtension(path); } }
        public string FileName { get { return Path.GetFileName(path); } }
        public string AppName { get; set; }
        public string Parameters { get; set; }
        public string WorkDir { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; }
        public DateTime Start { get; set; }
        public DateTime LastRunDate { get; private set; }

        /// <summary>The first run from now: Start, or a later day at Start's time.</summary>
        public DateTime NextRunDate
        {
            get
            {
                DateTime next = Start;
                if (next < DateTime.Now) next = DateTime.Today + Start.TimeOfDay;
                return next < DateTime.Now ? next.AddDays(1) : next;
            }
        }

        public IEnumerable<ISchedule> Schedules { get { return new ISchedule[] { this }; } }

        string ISchedule.Description { get { return "Every day at " + Start.ToShortTimeString(); } }

        public void Save()
        {
            Directory.CreateDirectory(Folder);
            Common.Write(path, new Dictionary<string, string>
            {
                { "application", AppName }, { "parameters", Parameters }, { "working directory", WorkDir },
                { "comment", Description }, { "enabled", Enabled.ToString() },
                { "start", Start.ToString("s") }, { "last run", LastRunDate.ToString("s") },
            });
        }
    }
}

namespace Quest.JobManagement.ConnectionManager
{
    public static class Connection
    {
        /// <summary>Names the file &lt;ApplicationName&gt;.servers that keeps the registered SQL servers.</summary>
        public static string ApplicationName;
    }
}

namespace Quest.JobManagement.UI
{
    public static class Common
    {
        /// <summary>The caption of the library's windows.</summary>
        public static string ApplicationName;
    }
}

namespace Quest.JobManagement.UI.OptionPages
{
    public abstract class HelpFile
    {
        public static HelpFile m_HelpFile;
        public abstract void ShowHelp(string strTopic);
    }

    /// <summary>
    /// An options page of check boxes and numbers kept in the options file under their keys.
    /// </summary>
    public abstract class OptionPage : UserControl, IOptionControl
    {
        readonly Dictionary<string, Control> fields = new Dictionary<string, Control>();
        readonly Dictionary<string, string> defaults = new Dictionary<string, string>();
        readonly FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };

        protected OptionPage(string helpTopic)
        {
            var help = new Button { Text = "Help" };
            help.Click += delegate { HelpFile.m_HelpFile.ShowHelp(helpTopic); };
            panel.Controls.Add(help);
            Controls.Add(panel);
        }

        public Control Ctrl { get { return this; } }

        protected GroupBox AddGroup(string text)
        {
            var group = new GroupBox { Text = text, Width = 400, Height = 80 };
            panel.Controls.Add(group);
            panel.Controls.SetChildIndex(group, panel.Controls.Count - 2);
            return group;
        }

        protected void AddOption(GroupBox group, string key, Control field, string defaultValue)
        {
            field.Top = 20 + 26 * group.Controls.Count;
            field.Left = 10;
            field.Width = 380;
            group.Controls.Add(field);
            fields[key] = field;
            defaults[key] = defaultValue;
            var saved = JobManagement.Common.Read(JobManagement.Common.ConfigFile);
            SetValue(field, saved.ContainsKey(key) ? saved[key] : defaultValue);
        }

        public void Save()
        {
            var values = JobManagement.Common.Read(JobManagement.Common.ConfigFile);
            foreach (var field in fields)
            {
                values[field.Key] = field.Value is CheckBox ? ((CheckBox)field.Value).Checked.ToString()
                    : ((NumericUpDown)field.Value).Value.ToString(CultureInfo.InvariantCulture);
            }
            JobManagement.Common.Write(JobManagement.Common.ConfigFile, values);
        }

        public void ResetToDefault()
        {
            foreach (var field in fields) SetValue(field.Value, defaults[field.Key]);
        }

        static void SetValue(Control field, string value)
        {
            if (field is CheckBox) ((CheckBox)field).Checked = value == bool.TrueString;
            else ((NumericUpDown)field).Value = decimal.Parse(value, CultureInfo.InvariantCulture);
        }
    }

    public class GeneralDer : OptionPage
    {
        readonly GroupBox sql;

        public GeneralDer() : base("Jobs/Job_Options_General.htm")
        {
            AddOption(AddGroup("General"), "ConfirmDelete", new CheckBox { Text = "Confirm before a job is deleted" }, bool.TrueString);
            sql = AddGroup("SQL Server");
            AddOption(sql, "ShowSystemJobs", new CheckBox { Text = "Show SQL Server Agent system jobs" }, bool.FalseString);
        }

        public void HideSQLOptions() { sql.Visible = false; }
    }

    public class AdvancedJMOptionsDer : OptionPage
    {
        public AdvancedJMOptionsDer() : base("Jobs/Job_Options_Advanced.htm")
        {
            AddOption(AddGroup("Advanced"), "HistoryRows", new NumericUpDown { Maximum = 10000 }, "100");
        }
    }
}
