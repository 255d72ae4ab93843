/*
 * Sets up the plug-in's shared application settings, help and configuration file. It then
 * registers two menu commands and two option pages with the host, and both of those registrations
 * go through the host's main window.
 */
using Quest.JobManagement.UI.Plugin.Options;
using Quest.Toad.Trl;

namespace Quest.JobManagement.UI.Plugin
{
    /// <summary>
    /// The plug-in's start, called by the host once it has its main window.
    /// </summary>
    public class JobManagementPlugin
    {
        public static void Load()
        {
            Common.SetApplication();
            HelpFileToad.SetInstance();
            PluginForm.initConfigFile();
            Quest.Toad.Plugin.Plugin.AddCommand("Job Manager", new TrlHandler(PluginForm.JustShow));
            Quest.Toad.Plugin.Plugin.AddCommand("Job Manager for Current Connection", new TrlHandler(PluginForm.WithConnectingToActiveSQLServer));
            Quest.Toad.Plugin.Plugin.AddOptionPage("General", typeof(JMGeneral));
            Quest.Toad.Plugin.Plugin.AddOptionPage("Advanced", typeof(JMAdvanced));
        }
    }
}
