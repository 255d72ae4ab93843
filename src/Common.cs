/*
 * Reads the application name from the embedded resource table and copies it into the connection
 * layer and the shared UI layer when SetApplication is called.
 */
using System.Windows.Forms;
using Quest.JobManagement.UI;
using Quest.Toad.Gui.Confirmations;
using Quest.JobManagement.UI.Plugin.Properties;
using Quest.Windows.UI.Shared;

namespace Quest.JobManagement.UI.Plugin
{
	public class Common
	{
        /// <summary>
        /// Set once when the class is first used; it is null if the resource table or the entry
        /// cannot be found.
        /// </summary>
        public static string ApplicationName = ResourceExtractor.GetStringFromResources("ApplicationName");

        public static void SetApplication()
        {
            Quest.JobManagement.ConnectionManager.Connection.ApplicationName = ApplicationName;
            Quest.JobManagement.UI.Common.ApplicationName = ApplicationName;
        }
	}
}
