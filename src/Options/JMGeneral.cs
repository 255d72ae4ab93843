/*
 * Options page for the general job settings; it hides the SQL Server options unless the host lists
 * a licensed provider named SqlServer.
 */
using System.Windows.Forms;
using Quest.JobManagement.UI.OptionPages;
using Quest.JobManagement.UI.Plugin.Properties;

namespace Quest.JobManagement.UI.Plugin.Options
{
    class JMGeneral : ConfigControlBase
    {
        private GeneralDer m_GeneralDer;

        public JMGeneral()
        {
            m_GeneralDer = new GeneralDer();
            bool bRet = false;
            foreach (string strLicensedProvider in Quest.Toad.Util.Global.LicensedProviders)
            {
                // string.Compare is case-sensitive here, so only an exact "SqlServer" entry
                // counts; any one match among the providers keeps the SQL options visible.
                if (string.Compare("SqlServer", strLicensedProvider) == 0)
                    bRet = true;
            }
            if (bRet == false)
                m_GeneralDer.HideSQLOptions();
            m_optCtrl = m_GeneralDer;
        }

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            base.OnHelpRequested(hevent);
        }

        protected override void UpdateDefaultButton()
        {
            m_GeneralDer.ResetToDefault();
            base.UpdateDefaultButton();
        }
    }
}
