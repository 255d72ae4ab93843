/*
 * Loads one embedded resource table on first use and serves strings, images and icons from it by
 * name. Each lookup returns null when the table or the entry is missing, or when the entry has a
 * different type.
 */
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;

namespace Quest.Windows.UI.Shared
{
    class ResourceExtractor
    {
        /// <summary>
        /// These fields are static, so every instance and subclass shares them. The assembly
        /// constructor changes which assembly is read only if it runs before the first successful
        /// lookup.
        /// </summary>
        private static Assembly m_Assembly;
        private static ResourceSet m_resSet;
        private static Stream m_stream;

        public ResourceExtractor(Assembly _Assembly)
        {
            m_Assembly = _Assembly;
        }

        public ResourceExtractor()
        {
        }

        public static Image GetImageFromResources(string _sResourceName)
        {
            Image image = null;
            if (Init())
            {
                image = m_resSet.GetObject(_sResourceName) as Image;
            }
            return image;
        }

        public static Icon GetIconFromResources(string _sResourceName)
        {
            Icon icon = null;
            if (Init())
            {
                icon = m_resSet.GetObject(_sResourceName) as Icon;
            }
            return icon;
        }

        /// <summary>
        /// Returns at once after the set has been built. Otherwise it reads the stream
        /// "&lt;assembly simple name&gt;.Resources.Resource.resources", from the executing assembly
        /// by default; for an assembly named Foo that is Foo.Resources.Resource.resources. A
        /// missing stream leaves the set null, so each later call tries again and returns false.
        /// </summary>
        protected static bool Init()
        {
            if (m_resSet != null)
            {
                return true;
            }
            if (m_Assembly == null)
            {
                m_Assembly = Assembly.GetExecutingAssembly();
            }
            string resourceName = m_Assembly.GetName().Name + ".Resources.Resource.resources";
            if (m_stream == null)
            {
                m_stream = m_Assembly.GetManifestResourceStream(resourceName);
            }
            if (m_resSet == null && m_stream != null)
            {
                m_resSet = new ResourceSet(m_stream);
            }
            return m_resSet != null;
        }

        public static string GetStringFromResources(string _sResourceName)
        {
            string text = null;
            if (Init())
            {
                text = m_resSet.GetObject(_sResourceName) as string;
            }
            return text;
        }
    }
}
