/*
 * Hosts two server panels, one for SQL Server and one for Windows tasks, each on its own page of a
 * tab control. The host's calendar, zoom, paging, export and view commands go to the panel of
 * whichever page is selected. The constructor builds both panels, adds both pages and loads each
 * panel's servers, so both panels exist for the control's whole life even when a page is removed.
 * A page click reloads the jobs of the page being entered. Server selection acts only on the
 * Windows panel, and server counting and loading only on the SQL Server panel.
 */
using System.Windows.Forms;
using Quest.JobManagement.UI.Console;
using Quest.Toad.Analyst;

namespace Quest.JobManagement.UI.Plugin
{
    /// <summary>
    /// The console: the SQL Server and Windows panels on a tab control. The calendar and list
    /// members act on the panel of the selected page.
    /// </summary>
    public class ConcoleToad : DevExpress.XtraEditors.XtraUserControl
    {
        /// <summary>
        /// PanelOf, SelectPage and RemoveTab all find pages by these names, so changing a name here
        /// changes both the page's caption and how commands reach its panel.
        /// </summary>
        protected const string SQLPageName = "SQL Server";
        protected const string WinPageName = "Windows";

        /// <summary>
        /// Created once in the constructor and never replaced; pages are removed from it and added
        /// back, but the two panels stay in the fields.
        /// </summary>
        private TabCtrl tabCtrl;
        public SQLServers sqlServersDer1;
        private ConsoleTaskDer consoleTaskDer;
        /// <summary>
        /// Holds the last value passed to SetFullView; it is false until the first call.
        /// </summary>
        private bool m_FullView = false;

        public ConcoleToad()
        {
            tabCtrl = new TabCtrl();
            tabCtrl.Dock = DockStyle.Fill;
            sqlServersDer1 = new SQLServers();
            consoleTaskDer = new ConsoleTaskDer();
            Controls.Add(tabCtrl);
            tabCtrl.PageClick += new PageClickEventHandler(tabCtrl_PageClick);
            // Both flags are set, so a new console shows both pages until EnablePlatforms is
            // called with fewer.
            EnablePlatforms(Platform.SqlServer | Platform.Windows);
            // Loads the server lists of both panels, including one whose page may later be
            // removed.
            RefreshAll();
        }

        /// <summary>
        /// Reloads the jobs of the page being switched to.
        /// </summary>
        void tabCtrl_PageClick(object sender, PageEventArgs e)
        {
            // Without this check, PanelOf would read the Name of a null page.
            if (e.m_page != null)
            {
                PanelOf(e.m_page).LoadJobs();
            }
        }

        /// <summary>
        /// Matches by page name: the Windows page gives the Windows panel, and any other name, the
        /// SQL Server page included, gives the SQL Server panel.
        /// </summary>
        private ServerPanel PanelOf(IPage page)
        {
            if (page.Name == WinPageName)
            {
                return consoleTaskDer;
            }
            return sqlServersDer1;
        }

        /// <summary>
        /// The jobs of the selected page's panel; null when no page is shown.
        /// </summary>
        private ServerJobs Jobs
        {
            // Read again on every call, so after a tab switch the commands below act on the new
            // page's jobs.
            get { return tabCtrl.SelectedPage == null ? null : PanelOf(tabCtrl.SelectedPage).TaskList; }
        }

        public ConsoleTaskDer ConsoleTaskDer
        {
            get { return consoleTaskDer; }
        }

        public bool IsActiveViewCalendar
        {
            // Both view flags are false when no page is selected, instead of reading a null Jobs.
            get { return Jobs != null && Jobs.IsCalendarView; }
        }

        public bool IsActiveViewList
        {
            get { return Jobs != null && Jobs.IsListView; }
        }

        public int CountServers
        {
            // Counts the SQL Server panel's servers only, whichever page is shown.
            get { return sqlServersDer1.CountServers; }
        }

        public void LoadServers()
        {
            sqlServersDer1.LoadServers();
        }

        public bool SelectServer(string name)
        {
            // SelectServer and IsSelectedServer act on the Windows panel only, whichever page is
            // shown.
            return consoleTaskDer.SelectServer(name);
        }

        public bool IsSelectedServer(string name)
        {
            return consoleTaskDer.IsSelectedServer(name);
        }

        public void ActivateSQLTab()
        {
            tabCtrl.SelectPage(SQLPageName);
        }

        public void ActivateWinTab()
        {
            tabCtrl.SelectPage(WinPageName);
        }

        /// <summary>
        /// Removes both pages and adds back those named.
        /// </summary>
        public void EnablePlatforms(Platform platforms)
        {
            // Both pages are removed first, so the pages left after the call depend only on the
            // argument. For example, Platform.Windows (2) masked with SqlServer (1) gives 0, so
            // only the Windows page is added back.
            tabCtrl.RemoveTab(SQLPageName);
            tabCtrl.RemoveTab(WinPageName);
            if ((platforms & Platform.SqlServer) != 0)
            {
                AddPage(SQLPageName, sqlServersDer1);
            }
            if ((platforms & Platform.Windows) != 0)
            {
                AddPage(WinPageName, consoleTaskDer);
            }
        }

        private void AddPage(string name, Control panel)
        {
            // The panel is docked before it is added, so it fills its page.
            panel.Dock = DockStyle.Fill;
            tabCtrl.AddTab(name).Controls.Add(panel);
        }

        /// <summary>
        /// In full view both panels hide their server lists.
        /// </summary>
        public void DoFullView()
        {
            SetFullView(true);
        }

        public void FullView()
        {
            // Toggles: from false, the first call hides the server lists and a second call shows
            // them again.
            SetFullView(!m_FullView);
        }

        public bool IsFullView()
        {
            return m_FullView;
        }

        private void SetFullView(bool fullView)
        {
            // The flag and both panels are set together, so IsFullView matches what both panels
            // show, including the panel whose page is hidden.
            m_FullView = fullView;
            sqlServersDer1.ShowServerList(!fullView);
            consoleTaskDer.ShowServerList(!fullView);
        }

        public void RefreshAll()
        {
            sqlServersDer1.LoadServers();
            consoleTaskDer.LoadServers();
        }

        public bool RefreshEnabled
        {
            // Refresh is offered at all times, even when no page is shown.
            get { return true; }
        }

        public void SaveGrids()
        {
            // Saves the grid layouts of both panels, not only the selected page's.
            sqlServersDer1.TaskList.SaveLayout();
            consoleTaskDer.TaskList.SaveLayout();
        }

        public void DoExportToExcel()
        {
            // ExportToExcelEnabled is false when no page is shown, which is when Jobs is null.
            Jobs.Export();
        }

        public bool ExportToExcelEnabled
        {
            get { return Jobs != null && Jobs.ExportEnabled; }
        }

        public void ZoomIn()
        {
            Jobs.ZoomIn();
        }

        public bool ZoomInEnabled
        {
            get { return Jobs.ZoomInEnabled; }
        }

        public void ZoomOut()
        {
            Jobs.ZoomOut();
        }

        public bool ZoomOutEnabled
        {
            get { return Jobs.ZoomOutEnabled; }
        }

        public void ZoomFullDay()
        {
            Jobs.ZoomToFullDay();
        }

        public bool ZoomToFullDayEnabled
        {
            get { return Jobs.ZoomToFullDayEnabled; }
        }

        public void PageUp()
        {
            Jobs.PageUp();
        }

        public bool PageUpEnabled
        {
            // Paging up and paging down use the same flag, so both are enabled or disabled
            // together.
            get { return Jobs.PageEnabled; }
        }

        public void PageDown()
        {
            Jobs.PageDown();
        }

        public bool PageDownEnabled
        {
            get { return Jobs.PageEnabled; }
        }

        public void DayView()
        {
            Jobs.DayView();
        }

        public void WorkWeekView()
        {
            Jobs.WorkWeekView();
        }

        public void WeekView()
        {
            Jobs.WeekView();
        }

        public void MonthView()
        {
            Jobs.MonthView();
        }

        public bool ViewButtonsEnabled
        {
            get { return Jobs.ViewButtonsEnabled; }
        }
    }
}
