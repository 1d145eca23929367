using System.Reflection;

namespace Welririx.Core
{
    /// <summary>The descriptive attributes of an assembly.</summary>
    public class AssemblyReflector
    {
        private readonly Assembly m_Assembly;

        public AssemblyReflector(Assembly assembly)
        {
            m_Assembly = assembly;
        }

        /// <summary>
        /// Wraps the assembly that contains this class.
        /// </summary>
        public static AssemblyReflector GetExecutingAssemblyReflector()
        {
            return new AssemblyReflector(Assembly.GetExecutingAssembly());
        }

        public string Copyright
        {
            get
            {
                var attr = m_Assembly.GetCustomAttribute<AssemblyCopyrightAttribute>();
                return attr == null ? string.Empty : attr.Copyright;
            }
        }
    }
}
