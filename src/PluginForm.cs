/*
 * Document window that hosts the job console (ConcoleToad, or its analyst subtype in analyst
 * hosts). Toolbar actions forward to the console, and the paired Idle* handlers set each item's
 * enabled, caption or check state. Static entry points either create a window or activate an open
 * one, using the shared m_Running flag, which is set when the console is created and cleared when
 * the window closes. ISchedulingService calls switch to the Windows tab and forward to the
 * console's task view. File opens are deferred by a 500 ms timer and then queued with BeginInvoke.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Quest.JobManagement;
using Quest.JobManagement.UI;
using Quest.JobManagement.UI.Console;
using Quest.JobManagement.UI.Plugin.Analyst;
using Quest.Toad.Gui;
using Quest.Toad.Analyst;
using Quest.Toad.Trl;
using Quest.Toad.Gui.Confirmations;
using Quest.Toad.Plugin;
using Quest.JobManagement.UI.Plugin.Properties;
using Quest.Windows.UI.Shared;

namespace Quest.JobManagement.UI.Plugin
{
    public class PluginForm : DocumentForm, ISchedulingService
    {
        /// <summary>
        /// Shared by all instances. The static entry points read it to choose between creating a
        /// window and searching the host's documents for one.
        /// </summary>
        private static bool m_Running = false;
        /// <summary>
        /// Created by CreateMainControl during construction; every member that reads it depends on
        /// the constructor having finished.
        /// </summary>
        protected ConcoleToad concole;
        public ConcoleToad ConcoleToad
        {
            get
            {
                return concole;
            }
        }
        public ConsoleTaskDer ConsoleTaskDer
        {
            get
            {
                return concole.ConsoleTaskDer;
            }
        }
        #region Member variables

        private System.ComponentModel.IContainer components;

        #endregion

        #region Initializing
        // Runs when the document is created
		public PluginForm()
		{
            // initConfigFile runs first, so the option file path in Quest.JobManagement.Common is
            // set before the console is created in StartAll.
            helpTopicProvider.SetHelpFile(this, "TS20.chm");
            helpTopicProvider.SetHelpTopic(this, "Jobs/Manage_Jobs.htm");
            initConfigFile();
			InitializeComponent();
            StartAll();
		}

        private void StartAll()
        {
            // The console must exist before the TaskCreated subscription below, which reaches it
            // through ConsoleTaskDer.
            CreateMainControl();
            CanSaveFileAs = false;
            CanSaveFile = false;
            // Task-creation events from the console's task view are raised again through this
            // form's own TaskCreated event.
            ConsoleTaskDer.TaskCreated += new SchedulingServiceEvent(ConsoleTaskDer_TaskCreated);

            Activated += new EventHandler(PluginForm_Activated);
            Closed += new EventHandler(PluginForm_Closed);
        }

        internal static void initConfigFile()
        {
            // Joins the host's application data directory and a fixed file name with a literal
            // backslash.
            Quest.JobManagement.Common.ConfigFile = Quest.Toad.Plugin.Plugin.ApplicationDataDirectory + @"\JobManagement20options.dat";
        }

        /// <summary>
        /// Virtual, so a derived form can supply a different console; StartAll reads concole right
        /// after this call, so an override must assign it.
        /// </summary>
        protected virtual void CreateMainControl()
        {
            if (Quest.Toad.Map.MapValidation.IsAnalystsApp())
            {
                concole = new ConcoleToadAnalyst(); 
            }
            else
            {
                concole = new ConcoleToad(); 
            }
            concole.Dock = System.Windows.Forms.DockStyle.Fill;
            concole.Location = new System.Drawing.Point(0, 0);
            concole.Name = "concole";
            concole.Size = new System.Drawing.Size(635, 424);
            concole.TabIndex = 0;
            this.Controls.Add(this.concole);
            // Later entry-point calls take the search branch from here on; PluginForm_Closed
            // resets the flag.
            m_Running = true;
        }
        #endregion

        #region Initializing
        /// <summary>
        /// Chooses the help topic from the console's active view before the base call shows help:
        /// calendar first, then list, otherwise the general jobs page.
        /// </summary>
        public override bool InvokeContextHelp()
        {
            if (concole.IsActiveViewCalendar)
            {
                helpTopicProvider.SetHelpTopic(this, "Jobs/Manage_Jobs_Calendar_Tab.htm");
            }
            else if (concole.IsActiveViewList)
            {
                helpTopicProvider.SetHelpTopic(this, "Jobs/Manage_Jobs_List_Tab.htm");
            }
            else
            {
                helpTopicProvider.SetHelpTopic(this, "Jobs/Manage_Jobs.htm");
            }
            return base.InvokeContextHelp();

        }

        /// <summary>
        /// Empty override, so new host connections cause no action in this window.
        /// </summary>
        public override void ConnectionCreatedHandler(object sender, Quest.Toad.Notification.ConnectionEventArgs args)
        {
        }

        private void PluginForm_Load(object sender, EventArgs e)
        {
            // Runs on the Load event wired in InitializeComponent and warns when the console
            // reports zero servers.
            if (0 == concole.CountServers)
            {
                ConfirmationForm.Show(ConfirmationButtons.Ok, this.Text, ResourceExtractor.GetStringFromResources("wrnThereIsSQLServers"));
            }
        }
        #endregion

        #region Operations
        // Action to perform when menu/toolbar handler is executed
        public void SchedulerZoomFullDay()
        {
            concole.ZoomFullDay();
        }

        /// <summary>
        /// Idle handlers copy an enable flag from the console onto the toolbar item. Any exception
        /// from the console disables the item instead of propagating, and the other guarded Idle*
        /// methods follow the same pattern.
        /// </summary>
        public void IdleSchedulerZoomFullDay(ActionItem item)
        {
            try
            {
                item.Enabled = concole.ZoomToFullDayEnabled;
            }
            catch
            {
                item.Enabled = false;
            }
        }

        public void SchedulerZoomIn()
        {
            concole.ZoomIn();
        }

        public void IdleSchedulerZoomIn(ActionItem item)
        {
            try
            {
                item.Enabled = concole.ZoomInEnabled;
            }
            catch
            {
                item.Enabled = false;
            }
        }

        public void SchedulerZoomOut()
        {
            concole.ZoomOut();
        }

        public void IdleSchedulerZoomOut(ActionItem item)
        {
            try
            {
                item.Enabled = concole.ZoomOutEnabled;
            }
            catch
            {
                item.Enabled = false;
            }
        }

        public void SchedulerPageUp()
        {
            concole.PageUp();
        }

        public void IdleSchedulerPageUp(ActionItem item)
        {
            try
            {
                item.Enabled = concole.PageUpEnabled;
            }
            catch
            {
                item.Enabled = false;
            }
        }

        public void SchedulerPageDown()
        {
            concole.PageDown();
        }

        public void IdleSchedulerPageDown(ActionItem item)
        {
            try
            {
                item.Enabled = concole.PageDownEnabled;
            }
            catch
            {
                item.Enabled = false;
            }
        }

        /// <summary>
        /// Because this is true, DoRefresh reloads the console through RefreshDown.
        /// </summary>
        public override bool CanRefresh
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Returns false for every connection passed in.
        /// </summary>
        public override bool CanHandle(Quest.Toad.Db.IConnection connection)
        {
            return false;
        }

        public void ExportToExcel()
        {
            concole.DoExportToExcel();
        }

        public void RefreshDown()
        {
            concole.RefreshAll();
        }

        public void IdleRefreshDown(ActionItem item)
        {
            try
            {
                item.Enabled = concole.RefreshEnabled;
            }
            catch
            {
                item.Enabled = false;
            }
        }

        /// <summary>
        /// Uses the static ScheduleWindowsTask, which activates the first PluginForm among the
        /// host's documents and opens its Windows tab.
        /// </summary>
        public void TestDown()
        {
            ScheduleWindowsTask();
        }

        public void IdleTestDown(ActionItem item)
        {
            item.Enabled = true;
        }

        /// <summary>
        /// Calls the four-argument CreateTask with a fixed name, program, argument and working
        /// directory.
        /// </summary>
        public void TaskDown()
        {
            CreateTask("MyTask", @"c:\temp\test.exe", "/par1", @"c:\temp");
        }

        public void IdleTaskDown(ActionItem item)
        {
            item.Enabled = true;
        }

        /// <summary>
        /// GetTask and SelectTask each switch to the Windows tab before they act.
        /// </summary>
        public void SelectTaskDown()
        {
            SelectTask(GetTask("New Task2"));
        }

        /// <summary>
        /// This call passes the name with a .job suffix, while SelectTaskDown passes the bare name.
        /// </summary>
        public void EditTaskDown()
        {
            ConsoleTaskDer.EditTask("New Task2.job");
        }

        public void FullView()
        {
            concole.FullView();
        }

        /// <summary>
        /// Reads as false whatever is assigned; the setter discards the value.
        /// </summary>
        public bool SupportsFiles
        {
            get { return false; }
            set { }
        }

        /// <summary>
        /// Turns the item into a check item that mirrors concole.IsFullView. This handler has no
        /// try/catch, so an exception from the console propagates.
        /// </summary>
        public void IdleFullView(ActionItem item)
        {
            item.Enabled = true;
            item.ItemType = ActionItemTypeEnum.Check;
            if (concole.IsFullView())
            {
                item.EditValue = true;
            }
            else
            {
                item.EditValue = false;
            }
        }

        /// <summary>
        /// The item ends up enabled exactly when concole.ExportToExcelEnabled is true.
        /// </summary>
        public void IdleExportToExcel(ActionItem item)
        {
            item.Enabled = true;
            if (concole.ExportToExcelEnabled)
            {
                item.Enabled = true;
            }
            else
            {
                item.Enabled = false;
            }
        }

        public void DayView()
        {
            concole.DayView();
        }

        /// <summary>
        /// All four view buttons share ViewButtonsEnabled. Each idle pass reloads the caption from
        /// resources and shows it as text only.
        /// </summary>
        public void IdleDayView(ActionItem item)
        {
            try
            {
                item.Enabled = concole.ViewButtonsEnabled;
                item.Caption = ResourceExtractor.GetStringFromResources("btnDay");
                item.Display = ActionItemDisplayEnum.OnlyText;
            }
            catch
            {
                item.Enabled = false;
            }
        }

        public void WorkWeekView()
        {
            concole.WorkWeekView();
        }

        public void IdleWorkWeekView(ActionItem item)
        {
            try
            {
                item.Enabled = concole.ViewButtonsEnabled;
                item.Caption = ResourceExtractor.GetStringFromResources("btnWorkWeek");
                item.Display = ActionItemDisplayEnum.OnlyText;
            }
            catch
            {
                item.Enabled = false;
            }
        }

        public void WeekView()
        {
            concole.WeekView();
        }

        public void IdleWeekView(ActionItem item)
        {
            try
            {
                item.Enabled = concole.ViewButtonsEnabled;
                item.Caption = ResourceExtractor.GetStringFromResources("btnWeek");
                item.Display = ActionItemDisplayEnum.OnlyText;
            }
            catch
            {
                item.Enabled = false;
            }
        }

        public void MonthView()
        {
            concole.MonthView();
        }

        public void IdleMonthView(ActionItem item)
        {
            try
            {
                item.Enabled = concole.ViewButtonsEnabled;
                item.Caption = ResourceExtractor.GetStringFromResources("btnMonth");
                item.Display = ActionItemDisplayEnum.OnlyText;
            }
            catch
            {
                item.Enabled = false;
            }
        }
        #endregion

        #region WithConnectingToActiveSQLServer
        /// <summary>
        /// Creates the window if none is running, otherwise activates the first PluginForm among
        /// the host's documents. If the host has a current connection, the console then switches to
        /// full view, connects its SQL servers view by that connection's name, and shows the SQL
        /// tab.
        /// </summary>
        public static void WithConnectingToActiveSQLServer(object sender, ITrl[] trls)
        {
            PluginForm form = null;
            if (!m_Running)
            {
                // The constructor sets m_Running through CreateMainControl, so later calls take
                // the search branch.
                form = new PluginForm();
                form.Name = "ShowJobManagementPluginControl";
                Quest.Toad.Util.Global.MainForm.AddDocument(form);
            }
            else
            {
                // Takes the first PluginForm in the host's document order and makes it the active
                // document.
                foreach (DocumentForm doc in Quest.Toad.Plugin.Plugin.MainForm.Documents)
                {
                    if (doc is PluginForm)
                    {
                        form = (PluginForm)doc;
                        Quest.Toad.Plugin.Plugin.MainForm.ActiveDocument = form;
                        break;
                    }
                }
            }
            if (Quest.Toad.Plugin.Plugin.CurrentConnection != null)
            {
                form.concole.DoFullView();
                form.concole.sqlServersDer1.ConnectTo(Quest.Toad.Plugin.Plugin.CurrentConnection.Name);
                form.concole.ActivateSQLTab();
            }
        }
        #endregion

        #region Operations
        /// <summary>
        /// Same create-or-activate step as above without connecting; a newly created window returns
        /// at once.
        /// </summary>
        public static void JustShow(object sender, ITrl[] trls)
        {
            PluginForm form = null;
            if (!m_Running)
            {
                form = new PluginForm();
                form.Name = "ShowJobManagementPluginControl";
                Quest.Toad.Util.Global.MainForm.AddDocument(form);
                return;
            }
            foreach (DocumentForm doc in Quest.Toad.Plugin.Plugin.MainForm.Documents)
            {
                if (doc is PluginForm)
                {
                    form = (PluginForm)doc;
                    Quest.Toad.Plugin.Plugin.MainForm.ActiveDocument = form;
                    break;
                }
            }
        }

        /// <summary>
        /// Create-or-activate, then selects the server named after the local machine and opens the
        /// Windows tasks tab. A window created here does not get the Name set by the other two
        /// entry points.
        /// </summary>
        public static void ScheduleWindowsTask()
        {
            PluginForm form = null;
            if (!m_Running)
            {
                form = new PluginForm();
                Quest.Toad.Util.Global.MainForm.AddDocument(form);
            }
            else
            {
                foreach (DocumentForm doc in Quest.Toad.Plugin.Plugin.MainForm.Documents)
                {
                    if (doc is PluginForm)
                    {
                        form = (PluginForm)doc;
                        Quest.Toad.Plugin.Plugin.MainForm.ActiveDocument = form;
                        break;
                    }
                }
            }
            form.ConcoleToad.SelectServer(Environment.MachineName);
            form.concole.ActivateWinTab();
        }

        #endregion


        /// <summary>
        /// Pending delay started by DoFileOpen; null once the tick has run.
        /// </summary>
        Timer m_newconnecttimer = null;
        /// <summary>
        /// Signature used to queue PluginForm_ActivatedAndReady through BeginInvoke with the task
        /// name.
        /// </summary>
        delegate void ShowTaskForm(string FullNameOfTask);
        /// <summary>
        /// Name of the task waiting to be opened; an empty string means nothing is pending.
        /// </summary>
        string m_file = string.Empty;
        /// <summary>
        /// Reloads the console before the base refresh runs.
        /// </summary>
        public override void DoRefresh()
        {
            RefreshDown();
            base.DoRefresh();
        }

        #region Connection property
        public override Quest.Toad.Db.IConnection Connection
        {
            get
            {
                return null;
            }
            set
            {
            }
        }
        #endregion

        /// <summary>
        /// Goes ahead only when the local machine's server can be selected or is already selected;
        /// otherwise m_file is cleared and the request is dropped. The task is opened later, from
        /// the timer tick.
        /// </summary>
        public override void DoFileOpen(string file)
        {
            m_file = file;
            bool bSelected = false;
            // SelectServer is tried first; because || short-circuits, IsSelectedServer is asked
            // only when SelectServer returns false.
            if (ConcoleToad.SelectServer(Environment.MachineName) || ConcoleToad.IsSelectedServer(Environment.MachineName))
            {
                bSelected = true;
            }

            if (!bSelected)
            {
                m_file = string.Empty;
                return;
            }

            // m_file is read when the timer fires, not when this method runs. A timer still waiting
            // from an earlier call is released, so only the latest one fires.
            if (m_newconnecttimer != null)
            {
                m_newconnecttimer.Dispose();
            }
            m_newconnecttimer = new Timer();
            // A Windows Forms Timer raises Tick on the UI thread, here after 500 ms.
            m_newconnecttimer.Interval = 500;
            m_newconnecttimer.Enabled = true;
            m_newconnecttimer.Tick += new EventHandler(m_newconnecttimer_Tick);
        }

        /// <summary>
        /// The Enabled check followed by Stop lets this body run only once per timer. BeginInvoke
        /// queues the open so it runs after the current message is handled.
        /// </summary>
        void m_newconnecttimer_Tick(object sender, EventArgs e)
        {
            if (m_newconnecttimer.Enabled)
            {
                m_newconnecttimer.Stop();
                m_newconnecttimer.Enabled = false;
                BeginInvoke(new ShowTaskForm(PluginForm_ActivatedAndReady), new object[] { m_file });
                m_newconnecttimer = null;
            }
        }

        /// <summary>
        /// For a non-empty name, switches to the Windows tab, selects the task and invokes the
        /// grid's double-click handler with a null sender. The finally block clears m_file even if
        /// a step throws, and the exception still propagates.
        /// </summary>
        private void PluginForm_ActivatedAndReady(string TaskName)
        {
            if (TaskName != string.Empty)
            {
                try
                {
                    ConcoleToad.ActivateWinTab();
                    ConsoleTaskDer.SelectTask(TaskName);
                    ConsoleTaskDer.TaskList.m_Grid_DoubleClick(null, new EventArgs());
                }
                finally
                {
                    m_file = string.Empty;
                }
            }
        }

        /// <summary>
        /// Static, so one pending notice is shared by all windows; the activation handler reads it
        /// and clears it.
        /// </summary>
        private static bool m_ConnectionManagerChangesDetected = false;
        /// <summary>
        /// If the flag is set, asks the user and reloads the servers only on OK. The flag is
        /// cleared either way, so the prompt appears once per notice.
        /// </summary>
        private void PluginForm_Activated(object sender, EventArgs e)
        {
            if (m_ConnectionManagerChangesDetected)
            {
                if (DialogResult.OK == ConfirmationForm.Show(ConfirmationButtons.OkCancel,
                    this.Text, "Job Manager has datected changes in connection manager. Would you like to re-load the information now?"))
                    concole.LoadServers();
                m_ConnectionManagerChangesDetected = false;
            }
        }

        private void PluginForm_Closed(object sender, EventArgs e)
        {
            // Lets the next entry-point call create a fresh window.
            m_Running = false;
        }

        /// <summary>
        /// Each overload fills the next missing argument with an empty string and ends in the
        /// four-argument form, which passes DateTime.Now to the task view. ActivateWinTab runs once
        /// per step, so CreateTask(name) calls it four times.
        /// </summary>
        public IWindowsTask CreateTask(string maskName)
        {
            ConcoleToad.ActivateWinTab();
            return CreateTask(maskName, string.Empty);
        }

        public IWindowsTask CreateTask(string maskName, string appName)
        {
            ConcoleToad.ActivateWinTab();
            return CreateTask(maskName, appName, string.Empty);
        }

        public IWindowsTask CreateTask(string maskName, string appName, string parameters)
        {
            ConcoleToad.ActivateWinTab();
            return CreateTask(maskName, appName, parameters, string.Empty);
        }

        public IWindowsTask CreateTask(string maskName, string appName, string parameters, string workDir)
        {
            ConcoleToad.ActivateWinTab();
            return ConsoleTaskDer.CreateTask(maskName, appName, parameters, workDir, DateTime.Now);
        }

        /// <summary>
        /// Forwarded to the console without switching tabs.
        /// </summary>
        public void EnablePlatforms(Platform platforms)
        {
            ConcoleToad.EnablePlatforms(platforms);
        }

        public IWindowsTask GetTask(string taskName)
        {
            ConcoleToad.ActivateWinTab();
            return ConsoleTaskDer.GetTask(taskName);
        }

        public void SelectTask(IWindowsTask task)
        {
            ConcoleToad.ActivateWinTab();
            ConsoleTaskDer.SelectTask(task);
        }

        /// <summary>
        /// Backing delegate for TaskCreated; the explicit add and remove keep it private, so only
        /// ConsoleTaskDer_TaskCreated raises it.
        /// </summary>
        private event SchedulingServiceEvent TaskCreatedEvent;

        public event SchedulingServiceEvent TaskCreated
        {
            add { TaskCreatedEvent += value; }
            remove { TaskCreatedEvent -= value; }
        }

        /// <summary>
        /// Forwards the console's arguments unchanged; the null check skips the call when no
        /// handler is attached.
        /// </summary>
        void ConsoleTaskDer_TaskCreated(SchedulingServiceEventArgs e)
        {
            if (TaskCreatedEvent != null)
            {
                TaskCreatedEvent(e);
            }
        }

        /// <summary>
        /// Grid layouts are saved whatever the value of disposing, and before base.Dispose disposes
        /// the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (concole != null)
            {
                concole.SaveGrids();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // PluginForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            Caption = Quest.JobManagement.UI.Plugin.Resources.Resource.documentWindowName;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(635, 424);
            this.Name = "PluginForm";
            this.Text = "PluginForm";
            this.Load += new System.EventHandler(this.PluginForm_Load);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
