/*
 * Builds a Product from the options' name and function and the version of the assembly holding
 * this class. It then lists every assembly that this assembly references, with its name and
 * version, whether or not that assembly has been loaded.
 */
using System.Reflection;

namespace Welririx.Core.IsaDataCollector
{
    /// <summary>Collects a product's information from the running application.</summary>
    public class IsaDataCollector
    {
        private readonly CollectorOptions m_Options;

        public IsaDataCollector(CollectorOptions options)
        {
            m_Options = options;
        }

        public Product GetProduct()
        {
            Assembly app = typeof(IsaDataCollector).Assembly;
            Product product = new Product
            {
                Name = m_Options.ProductName,
                Function = m_Options.AppFunction,
                Version = app.GetName().Version.ToString()
            };
            foreach (AssemblyName a in app.GetReferencedAssemblies())
                product.Assemblies.Add(new ProductAssembly { Name = a.Name, Version = a.Version.ToString() });
            return product;
        }
    }
}
