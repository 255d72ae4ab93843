// The host's part: its main window, the current connection from the first argument, the
// plug-in's start.
using System;
using System.Windows.Forms;
using Quest.Toad.Gui;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        var mainForm = new MainForm();
        if (args.Length > 0) Quest.Toad.Plugin.Plugin.CurrentConnection = new Quest.Toad.Db.Connection(args[0]);
        Quest.JobManagement.UI.Plugin.JobManagementPlugin.Load();
        Application.Run(mainForm);
    }
}
