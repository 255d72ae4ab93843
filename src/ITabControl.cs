using System.Windows.Forms;

namespace Quest.JobManagement.UI.Plugin
{
    public delegate void PageClickEventHandler(object sender, PageEventArgs e);

    /// <summary>
    /// A tab strip of named pages. PageClick is raised before the switch, with the page being
    /// switched to.
    /// </summary>
    public interface ITabControl
    {
        event PageClickEventHandler PageClick;
        IPage AddTab(string strName);
        void RemoveTab(string strName);
        Control Ctrl { get; }
        IPage SelectedPage { get; }
        void SelectPage(string PageName);
    }

    public interface IPage
    {
        string Name { get; set; }
        Control.ControlCollection Controls { get; }
    }
}
