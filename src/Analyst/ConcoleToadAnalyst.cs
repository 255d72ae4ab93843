namespace Quest.JobManagement.UI.Plugin.Analyst
{
    /// <summary>
    /// The console of analyst builds, which schedule their work as Windows tasks: it starts on the
    /// Windows page.
    /// </summary>
    public class ConcoleToadAnalyst : ConcoleToad
    {
        public ConcoleToadAnalyst()
        {
            ActivateWinTab();
        }
    }
}
