using System.Reflection;

namespace Welririx.Core.IsaDataCollector.CollectorSources
{
    /// <summary>Facts about the application that the collector reports.</summary>
    public static class IsaUtility
    {
        public static string ApplicationProduct()
        {
            return typeof(IsaUtility).Assembly.GetCustomAttribute<AssemblyProductAttribute>().Product;
        }
    }
}
