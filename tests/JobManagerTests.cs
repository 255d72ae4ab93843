/*
 * Drives the Job Manager plug-in the way the host does and checks the results in menus, documents,
 * grids, tabs, files and console output. Each test gets a fresh temporary application data folder
 * and a new shown MainForm, and the plug-in is loaded last so it starts from that state. The
 * helpers find commands, the single document, and the list (tab 0) and calendar (tab 1) grids of a
 * panel. They read action state by calling the form's Idle* handlers through reflection. Parallel
 * runs are turned off for the assembly because tests change static host state such as
 * ApplicationDataDirectory, CurrentConnection, ConfirmationForm fields, licences and the console
 * writer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using Quest.JobManagement.UI.Console;
using Quest.JobManagement.UI.Plugin;
using Quest.JobManagement.UI.Plugin.Analyst;
using Quest.Toad.Analyst;
using Quest.Toad.Gui;
using Quest.Toad.Gui.Confirmations;
using Quest.Toad.Settings;
using Xunit;
using Host = Quest.Toad.Plugin.Plugin;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the plug-in as the host does, in a temporary application data folder.
/// </summary>
public class JobManagerTests : IDisposable
{
    /// <summary>
    /// A random name under the temp path gives each test instance its own data folder, created at
    /// once so the plug-in's files can be written there.
    /// </summary>
    readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
    readonly MainForm main;

    /// <summary>
    /// The host statics are set before MainForm is built and the plug-in is loaded, so loading sees
    /// the new folder and no connection. Clearing LastText lets a test tell whether a confirmation
    /// text was shown during that test.
    /// </summary>
    public JobManagerTests()
    {
        Host.ApplicationDataDirectory = dir;
        Host.CurrentConnection = null;
        ConfirmationForm.Answer = DialogResult.OK;
        ConfirmationForm.LastText = null;
        main = new MainForm();
        main.Show();
        JobManagementPlugin.Load();
    }

    public void Dispose()
    {
        // The open forms are copied to a list first, because closing a form removes it from
        // Application.OpenForms while it is being enumerated.
        foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) form.Close();
        main.Dispose();
        // The folder is deleted recursively only after every form is closed and main is disposed.
        Directory.Delete(dir, true);
    }

    IEnumerable<ToolStripItem> Commands()
    {
        // Single fails the test unless the main menu has exactly one "Commands" item.
        return main.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Commands").DropDownItems.Cast<ToolStripItem>();
    }

    void Command(string caption)
    {
        // Single fails the test if the caption is missing or appears twice.
        Commands().Single(i => i.Text == caption).PerformClick();
    }

    PluginForm Open()
    {
        Command("Job Manager");
        // Opening must leave exactly one document in main.Documents, whether it was created now or
        // reused.
        return (PluginForm)main.Documents.Single();
    }

    static string Resource(string name)
    {
        // Expected texts come from the plug-in assembly's own resource table, so the assertions
        // follow whatever text the plug-in ships.
        return new ResourceManager("Quest.JobManagement.UI.Plugin.Resources.Resource", typeof(PluginForm).Assembly).GetString(name);
    }

    static IEnumerable<Control> All(Control parent)
    {
        // Yields every descendant depth first: each child, then all of that child's descendants.
        return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
    }

    /// <summary>
    /// A panel counts as shown when its parent TabPage is the selected tab of the TabControl two
    /// levels up; the cast throws if the panel is not placed like that.
    /// </summary>
    static bool Shown(Control panel) { return ((TabControl)panel.Parent.Parent).SelectedTab == panel.Parent; }
    static TabControl Views(ServerPanel panel) { return (TabControl)panel.TaskList.Controls[0]; }
    /// <summary>
    /// Each view tab holds its grid as its first control: view 0 is the task list and view 1 is the
    /// calendar.
    /// </summary>
    static DataGridView Grid(ServerPanel panel, int view) { return (DataGridView)Views(panel).TabPages[view].Controls[0]; }

    static IEnumerable<string> Cells(DataGridView grid)
    {
        // Flattens all rows into their cell values; the string cast throws for a cell that holds
        // any other non-null type.
        return grid.Rows.Cast<DataGridViewRow>().SelectMany(r => r.Cells.Cast<DataGridViewCell>()).Select(c => (string)c.Value);
    }

    static ActionItem Idle(PluginForm form, string action)
    {
        var item = new ActionItem();
        // The handler name is "Idle" plus the action, so "FullView" calls IdleFullView, which
        // fills the blank ActionItem. A misspelt action gives a null method and the Invoke call
        // throws.
        typeof(PluginForm).GetMethod("Idle" + action).Invoke(form, new object[] { item });
        return item;
    }

    static bool[] Enabled(PluginForm form, params string[] actions) { return actions.Select(a => Idle(form, a).Enabled).ToArray(); }

    static string Output(Action action)
    {
        var output = new StringWriter();
        System.Console.SetOut(output);
        action();
        // After the action, standard output is restored as a new auto-flushing writer on the
        // process output stream.
        System.Console.SetOut(new StreamWriter(System.Console.OpenStandardOutput()) { AutoFlush = true });
        return output.ToString();
    }

    static IEnumerable<Form> TaskWindows(int waitMilliseconds)
    {
        // Pumps the message loop in 20 ms steps until the wait has passed, so timers can fire.
        // With 0 the loop body never runs and the forms are only counted.
        for (DateTime until = DateTime.Now.AddMilliseconds(waitMilliseconds); DateTime.Now < until; Thread.Sleep(20)) Application.DoEvents();
        return Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "TaskForm").ToList();
    }

    [Fact]
    public void Start_AddsCommandsAndOptionPages()
    {
        // Loading adds exactly these two commands in this order and two option pages, and gives
        // the resource ApplicationName to both library statics.
        Assert.Equal(new[] { "Job Manager", "Job Manager for Current Connection" }, Commands().Select(i => i.Text));
        Assert.Equal(new[] { "JMGeneral", "JMAdvanced" }, main.OptionPages.Values.Select(t => t.Name));
        Assert.Equal(Resource("ApplicationName"), Quest.JobManagement.UI.Common.ApplicationName);
        Assert.Equal(Resource("ApplicationName"), Quest.JobManagement.ConnectionManager.Connection.ApplicationName);
    }

    [Fact]
    public void JobManager_OpensOneDocumentAndWarnsWithoutServers()
    {
        PluginForm form = Open();
        Assert.Equal(Resource("documentWindowName"), form.Caption);
        Assert.Equal(Resource("wrnThereIsSQLServers"), ConfirmationForm.LastText);
        // A second "Job Manager" command reuses and activates the existing document instead of
        // opening another one.
        Command("Job Manager");
        Assert.Same(form, main.Documents.Single());
        Assert.Same(form, main.ActiveDocument);

        form.Close();
        ConfirmationForm.LastText = null;
        // One line in the servers file registers one server, so the next open does not warn.
        File.WriteAllText(Path.Combine(dir, "Job Manager.servers"), "SRV\n");
        Assert.Equal(1, Open().ConcoleToad.CountServers);
        Assert.Null(ConfirmationForm.LastText);
    }

    [Fact]
    public void CurrentConnection_RegistersAndSelectsServerInFullView()
    {
        Host.CurrentConnection = new Quest.Toad.Db.Connection("SRV1");
        PluginForm form = Open();
        // The Windows tab is activated first, so the command itself has to switch back to the SQL
        // servers panel.
        form.ConcoleToad.ActivateWinTab();
        Command("Job Manager for Current Connection");
        // The command runs twice, and the servers file still lists SRV1 only once.
        Command("Job Manager for Current Connection");
        Assert.True(form.ConcoleToad.IsFullView());
        Assert.True(form.ConcoleToad.sqlServersDer1.IsSelectedServer("SRV1"));
        Assert.True(Shown(form.ConcoleToad.sqlServersDer1));
        Assert.Equal(new[] { "SRV1" }, File.ReadAllLines(Path.Combine(dir, "Job Manager.servers")));
    }

    [Fact]
    public void CurrentConnection_WithoutConnectionOnlyOpens()
    {
        Command("Job Manager for Current Connection");
        PluginForm form = (PluginForm)main.Documents.Single();
        Assert.False(form.ConcoleToad.IsFullView());
        Assert.Equal(0, form.ConcoleToad.CountServers);
        Assert.True(Shown(form.ConcoleToad.sqlServersDer1));
    }

    [Fact]
    public void ScheduleWindowsTask_SelectsThisMachineOnWindowsPage()
    {
        // The static entry point opens a document without the menu command and selects the local
        // machine's Windows task page.
        PluginForm.ScheduleWindowsTask();
        PluginForm form = (PluginForm)main.Documents.Single();
        Assert.True(form.ConcoleToad.IsSelectedServer(Environment.MachineName));
        Assert.True(Shown(form.ConsoleTaskDer));
    }

    [Fact]
    public void Calendar_ZoomAndPaging()
    {
        PluginForm form = Open();
        form.TestDown();
        // While the list view is active, zoom and paging report disabled.
        Assert.Equal(new[] { false, false, false }, Enabled(form, "SchedulerZoomIn", "SchedulerPageUp", "SchedulerPageDown"));
        Views(form.ConsoleTaskDer).SelectedIndex = 1;
        DataGridView calendar = Grid(form.ConsoleTaskDer, 1);
        string[] zoom = { "SchedulerZoomIn", "SchedulerZoomOut", "SchedulerZoomFullDay", "SchedulerPageUp", "SchedulerPageDown" };
        Assert.Equal(new[] { true, false, false, true, true }, Enabled(form, zoom));
        // Four zoom-ins give 288 rows, or 12 per hour. Zoom-in is then disabled, zoom-out halves
        // to 144 rows, and full day gives one row per hour (24).
        for (int i = 0; i < 4; i++) form.SchedulerZoomIn();
        Assert.Equal(288, calendar.Rows.Count);
        Assert.Equal(new[] { false, true, true, true, true }, Enabled(form, zoom));
        form.SchedulerZoomOut();
        Assert.Equal(144, calendar.Rows.Count);
        form.SchedulerZoomFullDay();
        Assert.Equal(24, calendar.Rows.Count);
        form.SchedulerPageDown();
        // Paging moves the first column by one day, shown with a "ddd d MMM" header.
        Assert.Equal(DateTime.Today.AddDays(1).ToString("ddd d MMM"), calendar.Columns[0].HeaderText);
        form.SchedulerPageUp();
        Assert.Equal(DateTime.Today.ToString("ddd d MMM"), calendar.Columns[0].HeaderText);

        // Goes to the 15th of this month, then one month on, at 10:00. On 3 March: AddDays(12)
        // gives 15 March, then 15 April 10:00. The month view of the current month leaves it out,
        // and one page down shows it.
        form.ConsoleTaskDer.CreateTask("Later", "", "", "", DateTime.Today.AddDays(15 - DateTime.Today.Day).AddMonths(1).AddHours(10));
        form.MonthView();
        // In month view the zoom actions are disabled but paging stays enabled.
        Assert.Equal(new[] { false, false, false, true, true }, Enabled(form, zoom));
        Assert.DoesNotContain("Later", Cells(calendar));
        form.SchedulerPageDown();
        Assert.Contains("Later", Cells(calendar));
    }

    [Fact]
    public void CalendarViews_CaptionsLayoutAndDisabledInList()
    {
        PluginForm form = Open();
        string[] views = { "DayView", "WorkWeekView", "WeekView", "MonthView" };
        // The view switches are disabled while the SQL panel shows its list tab, and enabled as
        // text-only buttons with resource captions once its calendar tab is selected.
        Assert.All(views, v => Assert.False(Idle(form, v).Enabled));
        Views(form.ConcoleToad.sqlServersDer1).SelectedIndex = 1;
        Assert.Equal(new[] { "btnDay", "btnWorkWeek", "btnWeek", "btnMonth" }.Select(Resource), views.Select(v => Idle(form, v).Caption));
        Assert.All(views, v => Assert.True(Idle(form, v).Enabled && Idle(form, v).Display == ActionItemDisplayEnum.OnlyText));

        form.CreateTask("Soon");
        Views(form.ConsoleTaskDer).SelectedIndex = 1;
        DataGridView calendar = Grid(form.ConsoleTaskDer, 1);
        var layouts = new List<int[]>();
        foreach (string view in views)
        {
            typeof(PluginForm).GetMethod(view).Invoke(form, null);
            layouts.Add(new[] { calendar.Columns.Count, calendar.Rows.Count });
        }
        // Columns by rows: day 1×24, work week 5×24, week 7×1, month 7×6. The loop ends in month
        // view, where "Soon" must appear exactly once.
        Assert.Equal(new[] { new[] { 1, 24 }, new[] { 5, 24 }, new[] { 7, 1 }, new[] { 7, 6 } }, layouts);
        Assert.Single(Cells(calendar), c => c == "Soon");
    }

    [Fact]
    public void FullView_TogglesAndShowsCheckState()
    {
        PluginForm form = Open();
        form.FullView();
        ActionItem item = Idle(form, "FullView");
        // FullView is a check item whose EditValue follows each toggle: true after the first call,
        // false after the second.
        Assert.Equal(ActionItemTypeEnum.Check, item.ItemType);
        Assert.Equal(true, item.EditValue);
        form.FullView();
        Assert.Equal(false, Idle(form, "FullView").EditValue);
    }

    [Fact]
    public void Export_EnabledOnlyWithRows()
    {
        PluginForm form = Open();
        // Export is disabled while the grid is empty, and enabled after TaskDown.
        Assert.False(Idle(form, "ExportToExcel").Enabled);
        form.TaskDown();
        Assert.True(Idle(form, "ExportToExcel").Enabled);
    }

    [Fact]
    public void Refresh_ListsTaskFilesAddedOnDisk()
    {
        PluginForm form = Open();
        form.TestDown();
        Directory.CreateDirectory(Path.Combine(dir, "Tasks"));
        // A task file written straight into the Tasks folder, in key=value form.
        File.WriteAllText(Path.Combine(dir, "Tasks", "Disk.job"), "application=disk.exe\n");
        // The grid does not see the new file until RefreshDown, which lists it under its name
        // without ".job" and selects the local machine.
        Assert.Equal(0, Grid(form.ConsoleTaskDer, 0).Rows.Count);
        form.RefreshDown();
        Assert.Equal("Disk", Grid(form.ConsoleTaskDer, 0).Rows[0].Cells[0].Value);
        Assert.True(form.ConcoleToad.IsSelectedServer(Environment.MachineName));
    }

    [Fact]
    public void SchedulingService_CreatesFindsSelectsAndEnablesPlatforms()
    {
        PluginForm form = Open();
        ISchedulingService service = form;
        IWindowsTask created = null;
        service.TaskCreated += e => created = e.Task;
        // Reusing a name appends a counter: "New Task", then "New Task1", then "New Task2".
        // TaskCreated reports the last one with its ".job" file name.
        Assert.Equal(new[] { "New Task", "New Task1", "New Task2" }, Enumerable.Range(0, 3).Select(i => service.CreateTask("New Task").Name).ToList());
        Assert.Equal("New Task2.job", created.FileName);
        Assert.Null(service.GetTask("Missing"));
        DataGridView list = Grid(form.ConsoleTaskDer, 0);
        service.SelectTask(service.GetTask("New Task1"));
        Assert.Equal("New Task1", list.SelectedRows.Cast<DataGridViewRow>().Single().Cells[0].Value);
        service.SelectTask(null);
        // Selecting null clears the list selection rather than keeping the previous row.
        Assert.Empty(list.SelectedRows);
        form.SelectTaskDown();
        Assert.Equal("New Task2", list.SelectedRows.Cast<DataGridViewRow>().Single().Cells[0].Value);
        form.EditTaskDown();
        // EditTaskDown opens the task window at once, with no message pumping, titled with the
        // task name at the end.
        Assert.EndsWith("New Task2", TaskWindows(0).Single().Text);

        IWindowsTask task = service.CreateTask("Wrap", "app.exe", "/p");
        // Fields not given default to empty strings, enabled, and a last run of DateTime.MinValue;
        // the task has a single daily schedule, so its next run falls within a day.
        Assert.Equal(new object[] { "app.exe", "/p", "", "", true, DateTime.MinValue }, new object[] { task.Application, task.Parameters, task.WorkingDirectory, task.Comment, task.Enabled, task.LastRunTime });
        Assert.InRange(task.NextRunTime, DateTime.Now, DateTime.Now.AddDays(1));
        Assert.StartsWith("Every day at", task.Schedules.Single());

        service.EnablePlatforms(Platform.Windows);
        // Enabling only Windows detaches the SQL servers panel from its tab control and shows the
        // Windows page.
        Assert.Null(form.ConcoleToad.sqlServersDer1.Parent.Parent);
        Assert.True(Shown(form.ConsoleTaskDer));
    }

    [Fact]
    public void FileOpen_OpensTheTaskWindowAfterTheTimer()
    {
        PluginForm form = Open();
        IWindowsTask task = form.CreateTask("Opened");
        string file = Path.Combine(Path.Combine(dir, "Tasks"), task.FileName);
        form.DoFileOpen(file);
        // The window opens from a timer: nothing is open right away, and one window appears after
        // pumping for 1.5 s.
        Assert.Empty(TaskWindows(0));
        Assert.EndsWith("Opened", TaskWindows(1500).Single().Text);
        TaskWindows(0).Single().Close();
        form.DoFileOpen(file);
        // Opening the same file twice before the timer still yields a single window.
        form.DoFileOpen(file);
        TaskWindows(1500).Single().Close();
        form.DoFileOpen(Path.Combine(Path.Combine(dir, "Tasks"), "Unknown.job"));
        // A file with no matching task opens no window.
        Assert.Empty(TaskWindows(1500));
    }

    [Fact]
    public void ContextHelp_FollowsTheActiveView()
    {
        PluginForm form = Open();
        // Help is written to the console: the list tab topic, the calendar tab topic, then the
        // general topic once no platform is enabled.
        Assert.Contains("TS20.chm Jobs/Manage_Jobs_List_Tab.htm", Output(() => form.InvokeContextHelp()));
        Views(form.ConcoleToad.sqlServersDer1).SelectedIndex = 1;
        Assert.Contains("Jobs/Manage_Jobs_Calendar_Tab.htm", Output(() => form.InvokeContextHelp()));
        form.EnablePlatforms(0);
        Assert.Contains("Jobs/Manage_Jobs.htm", Output(() => form.InvokeContextHelp()));

        Control page = ShowOptionPage("General");
        Button help = All(page).OfType<Button>().Single(b => b.Text == "Help");
        // An options page's own Help button goes through the help file set for option pages.
        Assert.Contains("Help: JobScheduler.chm", Output(help.PerformClick));
    }

    ConfigControl ShowOptionPage(string caption)
    {
        // OptionPages maps a caption to a page type; CreateInstance with true also accepts a
        // non-public constructor, and the page is added to main so its controls are created.
        var page = (ConfigControl)Activator.CreateInstance(main.OptionPages[caption], true);
        main.Controls.Add(page);
        return page;
    }

    static bool SqlOptionsShown(ConfigControl page)
    {
        // Exactly one "SQL Server" group must exist; only its visibility is checked.
        return All(page).OfType<GroupBox>().Single(g => g.Text == "SQL Server").Visible;
    }

    [Fact]
    public void Options_SqlGroupNeedsTheLicence_SaveAndDefaults()
    {
        Assert.False(SqlOptionsShown(ShowOptionPage("General")));
        try
        {
            Quest.Toad.Util.Global.LicensedProviders = new[] { "sqlserver" };
            // A lowercase "sqlserver" entry alone leaves the group hidden; the list with
            // "SqlServer" shows it.
            Assert.False(SqlOptionsShown(ShowOptionPage("General")));
            Quest.Toad.Util.Global.LicensedProviders = new[] { "Oracle", "SqlServer" };
            Assert.True(SqlOptionsShown(ShowOptionPage("General")));
        }
        finally
        {
            // The licence list is reset even when an assertion fails, so later tests start
            // unlicensed.
            Quest.Toad.Util.Global.LicensedProviders = new string[0];
        }

        ConfigControl general = ShowOptionPage("General");
        All(general).OfType<CheckBox>().First().Checked = false;
        general.SaveConfig();
        ConfigControl advanced = ShowOptionPage("Advanced");
        All(advanced).OfType<NumericUpDown>().Single().Value = 7;
        advanced.SaveConfig();
        // Both pages save into one options file: the general keys come first, in the order they
        // were added, then the advanced key.
        Assert.Equal(new[] { "ConfirmDelete=False", "ShowSystemJobs=False", "HistoryRows=7" }, File.ReadAllLines(Path.Combine(dir, "JobManagement20options.dat")));

        general = ShowOptionPage("General");
        CheckBox reloaded = All(general).OfType<CheckBox>().First();
        Assert.False(reloaded.Checked);
        // The non-public UpdateDefaultButton puts the defaults back, turning the saved False back
        // into the default True.
        typeof(ConfigControl).GetMethod("UpdateDefaultButton", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(general, null);
        Assert.True(reloaded.Checked);
    }

    [Fact]
    public void Close_SavesLayoutsAndNextCommandOpensNewDocument()
    {
        PluginForm form = Open();
        Grid(form.ConsoleTaskDer, 0).Columns[0].Width = 123;
        form.Close();
        // Closing writes the layout file, and the next Open builds a new document that restores
        // the saved column width of 123.
        Assert.True(File.Exists(Path.Combine(dir, "SQLServers.layout")));
        PluginForm next = Open();
        Assert.NotSame(form, next);
        Assert.Equal(123, Grid(next.ConsoleTaskDer, 0).Columns[0].Width);
    }

    [Fact]
    public void AnalystBuild_StartsOnTheWindowsPage()
    {
        // The static analyst flag makes the document use ConcoleToadAnalyst and start on the
        // Windows page; finally clears the flag for the other tests.
        Quest.Toad.Map.MapValidation.AnalystsApp = true;
        try
        {
            PluginForm form = Open();
            Assert.IsType<ConcoleToadAnalyst>(form.ConcoleToad);
            Assert.True(Shown(form.ConsoleTaskDer));
        }
        finally
        {
            Quest.Toad.Map.MapValidation.AnalystsApp = false;
        }
    }

    [Fact]
    public void TabCtrl_ReportsSwitchRemovesFirstMatchAndSelectsByName()
    {
        var tabs = new TabCtrl();
        main.Controls.Add(tabs);
        IPage first = tabs.AddTab("A");
        tabs.AddTab("B");
        // Duplicate tab names are allowed; only this second "A" gets a Label.
        tabs.AddTab("A").Controls.Add(new Label());
        var clicked = new List<string>();
        tabs.PageClick += (sender, e) => clicked.Add(e.m_page.Name);
        tabs.SelectPage("B");
        // SelectPage raises PageClick once, for the page it selects.
        Assert.Equal(new[] { "B" }, clicked);
        Assert.Equal("B", tabs.SelectedPage.Name);
        // RemoveTab removes only the first "A", so the "A" that remains is the one holding the
        // Label.
        tabs.RemoveTab("A");
        var pages = ((TabControl)tabs.Controls[0]).TabPages.Cast<TabPage>().ToList();
        Assert.Equal(new[] { "B", "A" }, pages.Select(p => p.Text));
        Assert.Single(pages[1].Controls);
    }
}
