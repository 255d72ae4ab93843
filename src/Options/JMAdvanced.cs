/*
 * Options page for the advanced job settings; it hands an AdvancedJMOptionsDer to the base page
 * and resets it to defaults when the default button is updated.
 */
using System.Windows.Forms;
using Quest.JobManagement.UI.OptionPages;
using Quest.JobManagement.UI.Plugin.Properties;

namespace Quest.JobManagement.UI.Plugin.Options
{
    class JMAdvanced : ConfigControlBase
    {
        private Quest.JobManagement.UI.OptionPages.AdvancedJMOptionsDer m_Advanced;

        public JMAdvanced()
        {
            m_Advanced = new AdvancedJMOptionsDer();
            // Must be assigned here, before the base OnLoad adds it to the page.
            m_optCtrl = m_Advanced;
        }

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            base.OnHelpRequested(hevent);
        }

        protected override void UpdateDefaultButton()
        {
            m_Advanced.ResetToDefault();
            base.UpdateDefaultButton();
        }
    }
}
