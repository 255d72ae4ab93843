/*
 * Wraps a DevExpress XtraTabControl as an ITabControl. Tabs are added as Page objects whose name
 * and caption are the same text. Selecting a tab raises PageClick before the switch happens, and
 * pages can be removed or selected by name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using Quest.JobManagement.UI.Plugin;
using DevExpress.XtraEditors;
using DevExpress.XtraTab;

namespace Quest.JobManagement.UI.Plugin
{
    /// <summary>
    /// Summary description for TabCtrl.
    /// </summary>
    public class TabCtrl : DevExpress.XtraEditors.XtraUserControl, ITabControl
    {
 		private DevExpress.XtraTab.XtraTabControl tcMain;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public TabCtrl()
		{
            InitializeComponent();
            // Subscribed after InitializeComponent because tcMain is created there.
            tcMain.Selecting += new TabPageCancelEventHandler(tcMain_Selecting);
		}

        /// <summary>
        /// Selecting fires before the tab changes. If the target tab is not a Page, the as-cast
        /// yields null and PageClick carries a null page. PageEventArgs has no cancel flag, so
        /// handlers cannot stop the switch.
        /// </summary>
        void tcMain_Selecting(object sender, TabPageCancelEventArgs e)
        {
            if(e.Page != null)
            {
                OnPageClick(new PageEventArgs(e.Page as Page));
            }
        }

 		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.tcMain = new DevExpress.XtraTab.XtraTabControl();
            this.SuspendLayout();
            // 
            // tcMain
            // 
            this.tcMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tcMain.Location = new System.Drawing.Point(0, 0);
            this.tcMain.Name = "tcMain";
            this.tcMain.SelectedTabPageIndex = 0;
            this.tcMain.Size = new System.Drawing.Size(416, 256);
            this.tcMain.TabIndex = 1;
            // 
            // TabCtrl
            // 
            this.Controls.Add(this.tcMain);
            this.Name = "TabCtrl";
            this.Size = new System.Drawing.Size(416, 256);
            this.ResumeLayout(false);

		}
		#endregion

        #region ITabControl Members

        private event PageClickEventHandler PageClickEvent;
        public event PageClickEventHandler PageClick
        {
            add { PageClickEvent += value; }
            remove { PageClickEvent -= value; }
        }

        /// <summary>
        /// The null check skips raising the event when nothing is attached.
        /// </summary>
        protected void OnPageClick(PageEventArgs e)
        {
            if (PageClickEvent != null)
            {
                PageClickEvent(this, e);
            }
        }

        /// <summary>
        /// No duplicate check, so two tabs may share a caption.
        /// </summary>
        public IPage AddTab(string strName)
        {
            Page p = new Page(strName);
            tcMain.TabPages.Add(p);	
            return p;
        }

        /// <summary>
        /// Matches the visible caption case-sensitively and removes only the first match. Returning
        /// right after Remove also stops enumerating the collection that was just changed.
        /// </summary>
        public void RemoveTab(string strName)
        {
            foreach (XtraTabPage p in tcMain.TabPages)
            {
                if (string.Compare(p.Text, strName) == 0)
                {
                    tcMain.TabPages.Remove(p);
                    return;
                }
            }
        }

        #endregion

        #region IPage Members


        /// <summary>
        /// Returns the control itself, so a host can add it as a child.
        /// </summary>
        public System.Windows.Forms.Control Ctrl
        {
            get { return this; }
        }

        /// <summary>
        /// Null when no tab is selected or the selected tab is not a Page.
        /// </summary>
        public IPage SelectedPage
        {
            get { return tcMain.SelectedTabPage as Page; }
        }

        /// <summary>
        /// Compares the Name of each XtraTabPage. The loop does not stop at the first match; the
        /// last matching page ends up selected.
        /// </summary>
        public void SelectPage(string PageName)
        {
            for (int i = 0; i < tcMain.TabPages.Count; i++)
            {
                // TabPages[i] is typed as XtraTabPage, so this compares the base Name set in the
                // Page constructor, not the caption that Page.Name returns.
                if (tcMain.TabPages[i].Name == PageName)
                {
                    tcMain.SelectedTabPage = tcMain.TabPages[i];
                }
            }
        }

        #endregion
    }

    #region Tabbing support

    public class PageEventArgs : EventArgs
    {
        /// <summary>
        /// Public readonly field holding the page the user is switching to; it can be null.
        /// </summary>
        public readonly IPage m_page;
        public PageEventArgs(IPage page)
        {
            m_page = page;
        }
    }

    /// <summary>
    /// Tab page whose base control Name and caption both start as the constructor text. The new
    /// Name property maps to Text, so Name read through a Page gives the caption, while code typed
    /// as XtraTabPage sees the base Name.
    /// </summary>
    public class Page : XtraTabPage, IPage
    {
        public Page(string text)
        {
            base.Name = text;
            Name = text;
            Text = text;
        }
        #region IPage Members

        public new string Name
        {
            get
            {
                return Text;
            }
            set
            {
                Text = value;
            }
        }

        /// <summary>
        /// Explicit IPage implementation that returns the tab page's own child controls.
        /// </summary>
        System.Windows.Forms.Control.ControlCollection IPage.Controls
        {
            get
            {
                return base.Controls;
            }
        }
        #endregion
    }
    #endregion
}
