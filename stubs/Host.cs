// Stand-in for the host application that loads the plug-in: a plain MDI main window with the
// document base, option pages, help, confirmation box, licensing and scheduling-service types that
// the plug-in uses. It is not the real host; it only lets the plug-in's code run.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Quest.Toad.Db;
using Quest.Toad.Gui;
using Quest.Toad.Trl;

namespace Quest.Toad.Trl
{
    public interface ITrl { }
    public delegate void TrlHandler(object sender, ITrl[] trls);
}

namespace Quest.Toad.Notification
{
    public class ConnectionEventArgs : EventArgs { }
}

namespace Quest.Toad.Db
{
    public interface IConnection { string Name { get; } }

    public class Connection : IConnection
    {
        public Connection(string name) { Name = name; }
        public string Name { get; }
    }
}

namespace Quest.Toad.Util
{
    public static class Global
    {
        public static MainForm MainForm;
        /// <summary>The stand-in host holds no licence; only a test sets this.</summary>
        public static string[] LicensedProviders = new string[0];
    }

    public static class Constants { }
}

namespace Quest.Toad.Map
{
    public static class MapValidation
    {
        /// <summary>False unless a test sets it.</summary>
        public static bool AnalystsApp;
        public static bool IsAnalystsApp() { return AnalystsApp; }
    }
}

namespace Quest.Toad.Analyst
{
    [Flags]
    public enum Platform { SqlServer = 1, Windows = 2 }

    public delegate void SchedulingServiceEvent(SchedulingServiceEventArgs e);

    public class SchedulingServiceEventArgs : EventArgs
    {
        public SchedulingServiceEventArgs(IWindowsTask task) { Task = task; }
        public IWindowsTask Task { get; }
    }

    public interface IWindowsTask
    {
        string Name { get; }
        string Application { get; }
        string Parameters { get; }
        string WorkingDirectory { get; }
        string Comment { get; }
        DateTime NextRunTime { get; }
        DateTime LastRunTime { get; }
        bool Enabled { get; }
        IList<string> Schedules { get; }
        string FileName { get; }
    }

    public interface ISchedulingService
    {
        IWindowsTask CreateTask(string maskName);
        IWindowsTask CreateTask(string maskName, string appName);
        IWindowsTask CreateTask(string maskName, string appName, string parameters);
        IWindowsTask CreateTask(string maskName, string appName, string parameters, string workDir);
        void EnablePlatforms(Platform platforms);
        IWindowsTask GetTask(string taskName);
        void SelectTask(IWindowsTask task);
        event SchedulingServiceEvent TaskCreated;
    }
}

namespace Quest.Toad.Plugin
{
    public static class Plugin
    {
        public static MainForm MainForm;
        public static IConnection CurrentConnection;
        public static string ApplicationDataDirectory = System.IO.Directory.CreateDirectory(
            System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "JobManager")).FullName;

        public static void ShowTopic(string topic, string helpFile, bool modal)
        {
            System.Console.WriteLine("Help: " + helpFile + " " + topic);
            if (MainForm != null) MainForm.Status("Help: " + helpFile + " " + topic);
        }

        public static void AddCommand(string caption, TrlHandler handler) { MainForm.AddCommand(caption, handler); }

        public static void AddOptionPage(string caption, Type page) { MainForm.OptionPages.Add(caption, page); }
    }
}

namespace Quest.Toad.Settings
{
    public class ConfigControl : UserControl
    {
        public HelpTopicProvider helpTopicProvider = new HelpTopicProvider();

        public virtual void SaveConfig() { }

        protected internal new virtual void UpdateDefaultButton() { }

        internal void RequestHelp() { OnHelpRequested(new HelpEventArgs(Point.Empty)); }

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            helpTopicProvider.Show(this);
            hevent.Handled = true;
        }
    }
}

namespace Quest.Toad.Gui.Confirmations
{
    public enum ConfirmationButtons { Ok, OkCancel }

    public static class ConfirmationForm
    {
        public static string LastText;
        /// <summary>Set only by a test: the box then answers this without showing.</summary>
        public static DialogResult? Answer;

        public static DialogResult Show(ConfirmationButtons buttons, string caption, string text)
        {
            LastText = text;
            return Answer ?? MessageBox.Show(text, caption,
                buttons == ConfirmationButtons.Ok ? MessageBoxButtons.OK : MessageBoxButtons.OKCancel);
        }
    }
}

namespace Quest.Toad.Gui
{
    public enum ActionItemTypeEnum { Button, Check }
    public enum ActionItemDisplayEnum { Default, OnlyText }

    public class ActionItem
    {
        public bool Enabled { get; set; }
        public ActionItemTypeEnum ItemType { get; set; }
        public object EditValue { get; set; }
        public string Caption { get; set; }
        public ActionItemDisplayEnum Display { get; set; }
    }

    public class HelpTopicProvider
    {
        readonly Dictionary<Control, string> files = new Dictionary<Control, string>();
        readonly Dictionary<Control, string> topics = new Dictionary<Control, string>();

        public void SetHelpFile(Control control, string file) { files[control] = file; }
        public void SetHelpTopic(Control control, string topic) { topics[control] = topic; }
        internal void Show(Control control) { Plugin.Plugin.ShowTopic(topics[control], files[control], true); }
    }

    public class DocumentForm : Form
    {
        public HelpTopicProvider helpTopicProvider = new HelpTopicProvider();
        public string Caption { get; set; }
        public bool CanSaveFile { get; set; }
        public bool CanSaveFileAs { get; set; }
        public virtual bool CanRefresh { get { return false; } }
        public virtual Db.IConnection Connection { get; set; }

        public virtual bool InvokeContextHelp()
        {
            helpTopicProvider.Show(this);
            return true;
        }

        public virtual void ConnectionCreatedHandler(object sender, Notification.ConnectionEventArgs args) { }
        public virtual bool CanHandle(Db.IConnection connection) { return false; }
        public virtual void DoRefresh() { }
        public virtual void DoFileOpen(string file) { }
    }

    /// <summary>
    /// The host's MDI window: File (Open, Options, Exit), the plug-in's commands, Refresh (F5),
    /// Help (F1), a toolbar of the active document's actions and a status bar.
    /// </summary>
    public class MainForm : Form
    {
        public readonly Dictionary<string, Type> OptionPages = new Dictionary<string, Type>();
        readonly ToolStripMenuItem commands = new ToolStripMenuItem("Commands");
        readonly ToolStripMenuItem view = new ToolStripMenuItem("View");
        readonly ToolStrip toolbar = new ToolStrip { LayoutStyle = ToolStripLayoutStyle.Flow };
        readonly ToolStripStatusLabel status = new ToolStripStatusLabel();

        public MainForm()
        {
            Plugin.Plugin.MainForm = Util.Global.MainForm = this;
            Text = "Host";
            IsMdiContainer = true;
            Size = new Size(1000, 700);
            var menu = new MenuStrip();
            var file = new ToolStripMenuItem("File");
            file.DropDownItems.Add("Open...", null, delegate { OpenFile(); });
            file.DropDownItems.Add("Options...", null, delegate { ShowOptions(); });
            file.DropDownItems.Add("Exit", null, delegate { Close(); });
            view.DropDownItems.Add(new ToolStripMenuItem("Refresh", null, delegate { Run(d => { if (d.CanRefresh) d.DoRefresh(); }); }) { ShortcutKeys = Keys.F5 });
            view.DropDownItems.Add(new ToolStripMenuItem("Help", null, delegate { Run(d => d.InvokeContextHelp()); }) { ShortcutKeys = Keys.F1 });
            menu.Items.AddRange(new ToolStripItem[] { file, commands, view });
            var statusBar = new StatusStrip();
            statusBar.Items.Add(status);
            Controls.AddRange(new Control[] { toolbar, menu, statusBar });
            MainMenuStrip = menu;
            MdiChildActivate += delegate { BuildToolbar(); };
            Application.Idle += UpdateToolbar;
        }

        public Form[] Documents { get { return MdiChildren; } }

        public DocumentForm ActiveDocument
        {
            get { return ActiveMdiChild as DocumentForm; }
            set { value.Activate(); }
        }

        public void AddDocument(DocumentForm document)
        {
            document.Text = document.Caption ?? document.Text;
            document.MdiParent = this;
            document.WindowState = FormWindowState.Maximized;
            document.Show();
        }

        internal void AddCommand(string caption, TrlHandler handler)
        {
            commands.DropDownItems.Add(caption, null, delegate { handler(this, new ITrl[0]); });
        }

        internal void Status(string text) { status.Text = text; }

        void Run(Action<DocumentForm> action)
        {
            try
            {
                if (ActiveDocument != null) action(ActiveDocument);
            }
            catch (Exception e)
            {
                Status((e.InnerException ?? e).Message);
            }
        }

        void OpenFile()
        {
            using (var dialog = new OpenFileDialog())
            {
                if (ActiveDocument != null && dialog.ShowDialog(this) == DialogResult.OK)
                    Run(d => d.DoFileOpen(dialog.FileName));
            }
        }

        void ShowOptions()
        {
            using (var dialog = new Form { Text = "Options", Size = new Size(520, 420) })
            {
                var tabs = new TabControl { Dock = DockStyle.Fill };
                foreach (var page in OptionPages)
                {
                    var tab = new TabPage(page.Key);
                    var control = (Settings.ConfigControl)Activator.CreateInstance(page.Value, true);
                    control.Dock = DockStyle.Fill;
                    tab.Controls.Add(control);
                    tabs.TabPages.Add(tab);
                }
                var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
                Func<string, EventHandler, Button> add = (text, click) =>
                {
                    var b = new Button { Text = text };
                    b.Click += click;
                    buttons.Controls.Add(b);
                    return b;
                };
                Func<Settings.ConfigControl> current = () => (Settings.ConfigControl)tabs.SelectedTab.Controls[0];
                add("Help", delegate { current().RequestHelp(); });
                add("Defaults", delegate { current().UpdateDefaultButton(); });
                dialog.CancelButton = add("Cancel", delegate { dialog.Close(); });
                dialog.AcceptButton = add("OK", delegate
                {
                    foreach (TabPage tab in tabs.TabPages) ((Settings.ConfigControl)tab.Controls[0]).SaveConfig();
                    dialog.Close();
                });
                dialog.Controls.Add(tabs);
                dialog.Controls.Add(buttons);
                dialog.ShowDialog(this);
            }
        }

        /// <summary>
        /// A button for each public, parameterless, void instance method that the document's own
        /// class declares, other than accessors and overrides.
        /// </summary>
        void BuildToolbar()
        {
            toolbar.Items.Clear();
            if (ActiveDocument == null) return;
            foreach (MethodInfo method in ActiveDocument.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                if (method.IsSpecialName || method.ReturnType != typeof(void) || method.GetParameters().Length > 0
                    || method.GetBaseDefinition().DeclaringType != method.DeclaringType) continue;
                MethodInfo action = method;
                var button = new ToolStripButton(method.Name) { Tag = method.DeclaringType.GetMethod("Idle" + method.Name, new[] { typeof(ActionItem) }) };
                button.Click += delegate { Run(d => action.Invoke(d, null)); };
                toolbar.Items.Add(button);
            }
        }

        void UpdateToolbar(object sender, EventArgs e)
        {
            foreach (ToolStripButton button in toolbar.Items)
            {
                var idle = button.Tag as MethodInfo;
                if (idle == null || ActiveDocument == null) continue;
                var item = new ActionItem { Caption = button.Text };
                idle.Invoke(ActiveDocument, new object[] { item });
                button.Enabled = item.Enabled;
                button.Text = item.Caption;
                button.Checked = item.ItemType == ActionItemTypeEnum.Check && Equals(item.EditValue, true);
                button.DisplayStyle = item.Display == ActionItemDisplayEnum.OnlyText ? ToolStripItemDisplayStyle.Text : ToolStripItemDisplayStyle.ImageAndText;
            }
        }

        /// <summary>Mono's menu strip does not act on shortcut keys, so the window runs View's itself.</summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            foreach (ToolStripMenuItem item in view.DropDownItems)
            {
                if (item.ShortcutKeys != keyData) continue;
                item.PerformClick();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Application.Idle -= UpdateToolbar;
            base.OnFormClosed(e);
        }
    }
}
