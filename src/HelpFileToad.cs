/*
 * Replaces the shared help handler with one that opens topics from JobScheduler.chm through the
 * host plugin's ShowTopic call.
 */
using System;
using Quest.Toad.Util;
using Quest.Toad.Map;
using Quest.Toad.Gui;
using Quest.Toad.Plugin;
using Quest.JobManagement.UI.Plugin.Properties;
using Constants = Quest.Toad.Util.Constants;

namespace Quest.JobManagement.UI.Plugin
{
    public class HelpFileToad : Quest.JobManagement.UI.OptionPages.HelpFile
    {
        public static void SetInstance()
        {
            // Stores a new instance in the base class's static field, so help requests routed
            // through that field reach ShowHelp here.
            Quest.JobManagement.UI.OptionPages.HelpFile.m_HelpFile = new HelpFileToad();
        }

        public override void ShowHelp(String strTopic)
        {
            Quest.Toad.Plugin.Plugin.ShowTopic(strTopic, "JobScheduler.chm", true);
        }
    }
}
