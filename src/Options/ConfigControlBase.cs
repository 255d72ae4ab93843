/*
 * Options page that hosts one option control supplied by a derived class. The derived constructor
 * assigns m_optCtrl, loading docks that control to fill the page, and saving asks it to save
 * before the base save runs.
 */
using System;
using Quest.Toad.Settings;
using System.Windows.Forms;
using Quest.JobManagement.UI.Plugin.Properties;

namespace Quest.JobManagement.UI.Plugin.Options
{
    class ConfigControlBase : ConfigControl
    {
        protected Quest.JobManagement.IOptionControl m_optCtrl = null;

        public ConfigControlBase()
        {
            helpTopicProvider.SetHelpFile(this, "TS20.chm");
            helpTopicProvider.SetHelpTopic(this, "Jobs/Job_Options.htm");
        }

        public override void SaveConfig()
        {
            if (m_optCtrl != null)
            {
                m_optCtrl.Save();
            }
            base.SaveConfig();
        }

        protected override void OnLoad(EventArgs e)
        {
            // This runs at load and not in the constructor because derived constructors assign
            // m_optCtrl only after this base constructor has finished.
            AddControl(m_optCtrl);
            base.OnLoad(e);
        }

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            base.OnHelpRequested(hevent);
        }

        protected override void UpdateDefaultButton()
        {
            base.UpdateDefaultButton();
        }

        protected virtual void AddControl(IOptionControl optCtrl)
        {
            if (optCtrl == null)
            {
                return;
            }

            this.SuspendLayout();
            // Clearing first leaves this option control as the only child; a null control returns
            // early and leaves the existing children alone.
            this.Controls.Clear();
            optCtrl.Ctrl.Dock = DockStyle.Fill;
            this.Controls.Add(optCtrl.Ctrl);
            this.ResumeLayout();
        }
    }
}
