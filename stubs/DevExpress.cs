// Stand-in for the DevExpress user control and tab control: a small working replacement built on
// the Windows Forms UserControl and TabControl, with the members the plug-in calls.
using System;
using System.Collections;
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    /// <summary>
    /// In this stub the class adds nothing to UserControl. DevExpress's XtraUserControl also
    /// carries look-and-feel and skin settings.
    /// </summary>
    public class XtraUserControl : UserControl { }
}

namespace DevExpress.XtraTab
{
    public delegate void TabPageCancelEventHandler(object sender, TabPageCancelEventArgs e);

    public class TabPageCancelEventArgs : System.ComponentModel.CancelEventArgs
    {
        public TabPageCancelEventArgs(XtraTabPage page) { Page = page; }
        public XtraTabPage Page { get; }
    }

    public class XtraTabPage : TabPage
    {
    }

    public class XtraTabControl : TabControl
    {
        public XtraTabControl() { TabPages = new XtraTabPageCollection(base.TabPages); }

        public new XtraTabPageCollection TabPages { get; }

        public XtraTabPage SelectedTabPage
        {
            get { return SelectedTab as XtraTabPage; }
            set { SelectedTab = value; }
        }

        public int SelectedTabPageIndex
        {
            get { return SelectedIndex; }
            set { SelectedIndex = value; }
        }

        /// <summary>Raised before the switch, with the page being switched to.</summary>
        public new event TabPageCancelEventHandler Selecting;

        protected override void OnSelecting(TabControlCancelEventArgs e)
        {
            var args = new TabPageCancelEventArgs(e.TabPage as XtraTabPage);
            if (Selecting != null) Selecting(this, args);
            e.Cancel = args.Cancel;
            base.OnSelecting(e);
        }
    }

    public class XtraTabPageCollection : IEnumerable
    {
        readonly TabControl.TabPageCollection pages;

        internal XtraTabPageCollection(TabControl.TabPageCollection pages) { this.pages = pages; }

        public int Count { get { return pages.Count; } }
        public XtraTabPage this[int index] { get { return (XtraTabPage)pages[index]; } }
        public void Add(XtraTabPage page) { pages.Add(page); }
        public void Remove(XtraTabPage page) { pages.Remove(page); }
        public IEnumerator GetEnumerator() { return pages.GetEnumerator(); }
    }
}
