namespace Welririx.Core.IsaDataCollector
{
    /// <summary>The kind of collector.</summary>
    public enum CollectorType
    {
        XSD
    }

    /// <summary>What to collect: the product's name and function, and the kind of collector.</summary>
    public class CollectorOptions
    {
        public CollectorOptions(string productName, string appFunction, CollectorType type)
        {
            ProductName = productName;
            AppFunction = appFunction;
        }

        public string ProductName { get; private set; }
        public string AppFunction { get; private set; }
    }
}
