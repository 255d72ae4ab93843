/*
 * Makes the shared resource reader and its static lookups available in this plugin's namespace.
 */
using Quest.Windows.UI.Shared;

namespace Quest.JobManagement.UI.Plugin
{
    class ResourceExtractor : Quest.Windows.UI.Shared.ResourceExtractor
    {
        public ResourceExtractor()
        {
        }
    }
}
